/*
 * Starts the launcher process by fixing the thread culture, asking for the high-performance GPU,
 * reading command-line and crash-marker state into static fields, and turning unhandled dispatcher
 * exceptions into one error dialog. GetFilePath resolves paths against the executable's folder,
 * and IsWindowsStoreBuild picks which game executable GameExecutablePath names. SafeMode and
 * LaunchArgs are filled during Startup and read later when the game is started.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static initializers run in text order, so IsWindowsStoreBuild is set before
        /// GameExecutablePath reads it.
        /// </summary>
        public static readonly bool IsWindowsStoreBuild = File.Exists(GetFilePath("riftbreaker_winstore_release.exe"));
        public static readonly string GameExecutablePath = GetFilePath(IsWindowsStoreBuild ? "riftbreaker_winstore_release.exe" : "riftbreaker_win_release.exe");
        public static SafeModeSource SafeMode = SafeModeSource.None;
        public static string LaunchArgs = string.Empty;

        private bool m_exceptionInProgress = false;

        public static string GetFilePath(string path)
        {
            // Removing the executable's file name from the entry assembly path leaves its folder,
            // so for a location of dir\Launcher.exe, "x.cfg" becomes the full path dir\x.cfg.
            return Path.GetFullPath(Path.Combine(Assembly.GetEntryAssembly().Location.Replace("Launcher.exe", ""), path));
        }

        public App()
        {
            // The invariant culture keeps culture-sensitive formatting and parsing independent of
            // the user's locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

            // Ask Windows to prefer the high-performance graphics adapter for this executable.
            try
            {
                // Any failure here, such as a denied registry write, is ignored so that startup
                // continues.
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\DirectX\UserGpuPreferences", Assembly.GetExecutingAssembly().Location, @"GpuPreference=2;", RegistryValueKind.String);
            }
            catch (Exception)
            {
            }
            // Sets the driver exports that ask for the discrete GPU.
            RuntimeHelpers.RunClassConstructor(typeof(HighPerformanceExporter).TypeHandle);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Once an argument containing "/safe" is seen, it and every argument after it are
            // appended with a trailing space. For the arguments a /safe b, LaunchArgs becomes
            // "/safe b ".
            foreach (var arg in e.Args)
            {
                if (arg.Contains("/safe"))
                {
                    SafeMode = SafeModeSource.Game;
                }
                if (SafeMode == SafeModeSource.Game)
                {
                    LaunchArgs += arg + " ";
                }
            }
            var crashFile = Environment.GetEnvironmentVariable("TEMP") + "\\" + Path.GetFileName(GameExecutablePath) + ".crash";
            if(File.Exists(crashFile))
            {
                // A /safe argument keeps Game as the source; otherwise a leftover marker switches
                // to Launcher safe mode.
                if (SafeMode == SafeModeSource.None)
                {
                    SafeMode = SafeModeSource.Launcher;
                }
                
            }
            // Deleting the marker limits one leftover marker to one start in safe mode.
            // File.Delete does nothing when the file is absent.
            File.Delete(crashFile);
            // Subscribed last, so exceptions thrown earlier in Startup don't reach this handler.
            Current.DispatcherUnhandledException += AppDispatcherUnhandledException;
        }

        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowUnhandledException(e);
        }

        private static string GetExceptionMessage(Exception e, int depth)
        {
            string error = String.Empty;
            if (e.InnerException != null)
            {
                // Recursing first puts the innermost exception first in the text. An exception
                // with one inner exception yields the Depth: 1 block, then the Depth: 0 block.
                error += GetExceptionMessage(e.InnerException, depth + 1);
            }
            error += String.Format("Depth: {0}\nError: {1}\nStackTrace:\n{2}\n", depth, e.Message, e.StackTrace);
            return error;
        }

        private void ShowUnhandledException(DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running instead of ending the
            // process at once.
            e.Handled = true;
            // MessageBox.Show pumps messages, so a second exception can arrive while the box is
            // open. That exception is marked handled and dropped rather than opening another
            // dialog.
            if (m_exceptionInProgress)
            {
                return;
            }
            m_exceptionInProgress = true;
            if (MessageBox.Show(GetExceptionMessage(e.Exception, 0), 
                "Application Error", 
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Hand)
                == System.Windows.MessageBoxResult.OK)
            {
                Application.Current.Shutdown();
            }
            m_exceptionInProgress = false;
        }
    }
}
