using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Launcher
{
    /// <summary>
    /// Shows the settings that the schema and the hardware define, and starts the game with them.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Config m_config;

        public MainWindow()
        {
            InitializeComponent();

            // The native library must set up its runtime before any other call into it.
            Riftbreaker.InitializeCRT();
            using (var stream = File.OpenRead(App.GetFilePath("launcher_config.xml")))
            {
                m_config = new Config(stream, false);
            }
            Riftbreaker.OverrideConfigVariables(m_config);
            // Enables the options and applies the defaults before any file is loaded.
            m_config.UpdateDependencies();
            m_config.LoadFile(App.GetFilePath("default.cfg"), ConfigStorage.All);
            m_config.LoadFile(App.GetFilePath("local.cfg"), ConfigStorage.Local);
            m_config.LoadFile(App.GetFilePath("user.cfg"), ConfigStorage.User);

            Title = Riftbreaker.PtrToStringUtf8(Riftbreaker.GetAppName());
            var appNamePostfix = m_config.GetVariable("app_name_postfix").Value;
            if (appNamePostfix != null)
                Title += " " + appNamePostfix.Value;

            // Computed variables have no localization and are not shown.
            SettingsList.ItemsSource = m_config.Variables.Where(v => v.Localization != null).ToList();
            if (App.SafeMode != SafeModeSource.None)
                SafeModeText.Visibility = Visibility.Visible;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // On the Steam Deck there is no one to pick settings: play at once.
            if (Steam.IsRunningOnSteamDeck())
                Play_Click(sender, e);
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            m_config.WriteFile(App.GetFilePath("local.cfg"), ConfigStorage.Local);
            m_config.WriteFile(App.GetFilePath("user.cfg"), ConfigStorage.User);
            Process.Start(App.GameExecutablePath, App.LaunchArgs);
            Close();
        }
    }
}
