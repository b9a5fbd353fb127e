/*
 * Wraps calls into the native game library and builds the hardware-dependent config variables.
 * OverrideConfigVariables enumerates adapters for dx11 and dx12, then their displays and display
 * modes. These become options of the schema's video_adapter, monitor and video_mode variables and
 * of computed NoStore variables, and every option is tagged with requirements on render_system,
 * adapter and monitor. Config.UpdateDependencies later uses those tags to enable only the choices
 * that fit the current selection, so this must run before dependencies are updated and cfg files
 * are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Launcher
{
    public class Riftbreaker
    {
        public const string RIFTBREAKER_DLL_NAME = "riftbreaker_dll_win_release.dll";

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OSVERSIONINFOEX
        {
            // The OSVersionInfoSize field must be set to Marshal.SizeOf(typeof(OSVERSIONINFOEX))
            internal int OSVersionInfoSize;
            internal int MajorVersion;
            internal int MinorVersion;
            internal int BuildNumber;
            internal int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;
            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal short SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        [DllImport(RIFTBREAKER_DLL_NAME)]
        public static extern bool InitializeCRT();

        [DllImport(RIFTBREAKER_DLL_NAME, EntryPoint = "GetAppName")]
        public static extern IntPtr GetAppName();

        [DllImport("ntdll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SecurityCritical]
        internal static extern long RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        private static bool IsWindows10VersionOrGreater()
        {
            OSVERSIONINFOEX versionInfo = new OSVERSIONINFOEX();
            versionInfo.OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            long result = RtlGetVersion(ref versionInfo);
            // RtlGetVersion returns 0 on success. On any other status, the check assumes Windows
            // 10 or later.
            if (result == 0)
            {
                return versionInfo.MajorVersion >= 10;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads a NUL-terminated UTF-8 string from native memory by counting bytes up to the first
        /// zero, copying them and decoding them. A null pointer or an empty string gives "". The
        /// bytes are copied into a managed array, so the result does not depend on the native
        /// memory afterwards.
        /// </summary>
        public static string PtrToStringUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return "";
            int len = 0;
            while (Marshal.ReadByte(ptr, len) != 0) len++;
            if (len == 0)
                return "";
            byte[] buffer = new byte[len];
            Marshal.Copy(ptr, buffer, 0, len);
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Reuses an option with the same value, so an item found several times appears once. The
        /// localization passed on later calls is ignored, and requirements added by each caller
        /// accumulate on the shared option.
        /// </summary>
        private static ConfigOption GetOrCreateConfigOption(ConfigVariable variable, string name, string localization)
        {
            var value = variable.Options.FirstOrDefault(e => e.Value == name);
            if (value == null)
            {
                value = new ConfigOption(name, localization);
                variable.Options.Add(value);
            }
            return value;
        }

        /// <summary>
        /// The schema must define video_adapter, monitor and video_mode, which are looked up by
        /// name and written to without a null check.
        /// </summary>
        public static void OverrideConfigVariables(Config config)
        {
            var videoAdapterContext = VideoAdapters.CreateVideoAdapterContext();

            // This copy of the current variables collects the new computed variables and becomes
            // the config's list at the end.
            var list = config.Variables.ToList();
            // Detaches the change handlers until the list is complete, so that the values set
            // below are not checked against requirements on variables that don't exist yet.
            config.SetVariables(new List<ConfigVariable>());
            {
                var windowsVersionVariable = new ConfigVariable("windows_version", null, ConfigStorage.NoStore);
                // The value is "10+" or an empty string, for use as a requirement value; the
                // variable has no options.
                windowsVersionVariable.Default = new ConfigOption(IsWindows10VersionOrGreater() ? "10+" : "", null);
                windowsVersionVariable.Value = windowsVersionVariable.Default;
                list.Add(windowsVersionVariable);
            }
            var videoAdapterVariable = list.Find(v => v.Name.Equals("video_adapter"));
            var monitorVariable = list.Find(v => v.Name.Equals("monitor"));
            var videoModeVariable = list.Find(v => v.Name.Equals("video_mode"));

            var d3d12RaytracingSupport = new ConfigVariable("d3d12_raytracing_support", null, ConfigStorage.NoStore);
            d3d12RaytracingSupport.Options.Add(new ConfigOption("0", null));
            d3d12RaytracingSupport.Options.Add(new ConfigOption("1", null));
            // Support starts as "1" with no Default. A cfg loaded with storage All can change it,
            // and "0" disables every raytracing "1" option that requires it.
            d3d12RaytracingSupport.Value = d3d12RaytracingSupport.Options[1];
            list.Add(d3d12RaytracingSupport);

            var riftbreakerD3D12Variable = new ConfigVariable("rb_d3d12", null, ConfigStorage.NoStore);
            list.Add(riftbreakerD3D12Variable);
            var riftbreakerD3D12DxrVariable = new ConfigVariable("rb_d3d12_raytracing", null, ConfigStorage.NoStore);
            list.Add(riftbreakerD3D12DxrVariable);
            var riftbreakerD3D12XessVariable = new ConfigVariable("rb_d3d12_xess", null, ConfigStorage.NoStore);
            list.Add(riftbreakerD3D12XessVariable);

            var renderSystems = new string[] { "dx11", "dx12" };
            foreach (var renderSystem in renderSystems)
            {
                // Adapters are enumerated separately for each render system. An adapter present in
                // both therefore gets two options, each requiring its own render_system.
                var videoAdapters = VideoAdapters.GetVideoAdaptersForRenderSystem(videoAdapterContext, renderSystem);
                var videoAdaptersCount = VideoAdapters.GetVideoAdaptersCount(videoAdapters);
                if (renderSystem.Equals("dx12"))
                {
                    // rb_d3d12 is "1" when dx12 enumeration found at least one adapter and "0"
                    // otherwise; the option becomes both default and value.
                    var value = GetOrCreateConfigOption(riftbreakerD3D12Variable, videoAdaptersCount > 0 ? "1" : "0", null);
                    riftbreakerD3D12Variable.Default = riftbreakerD3D12Variable.Value = value;
                }

                for (int i = 0; i < videoAdaptersCount ; i++)
                {
                    var videoAdapter = VideoAdapters.GetVideoAdapter(videoAdapters, i);

                    var name = PtrToStringUtf8(VideoAdapter.GetVideoAdapterName(videoAdapter));
                    var encodedName = PtrToStringUtf8(VideoAdapter.GetVideoAdapterEncodedName(videoAdapter));

                    var adapterOption = new ConfigOption(encodedName, name);
                    adapterOption.Requirements.AddRequirement("render_system", renderSystem);
                    videoAdapterVariable.Options.Add(adapterOption);
                    // The primary adapter becomes default and value. Because dx12 is enumerated
                    // last, a primary adapter it reports replaces the dx11 one.
                    if (VideoAdapter.GetVideoAdapterPrimaryFlag(videoAdapter))
                    {
                        videoAdapterVariable.Default = videoAdapterVariable.Value = adapterOption;
                    }

                    bool hasDXRSupport = renderSystem.Equals("dx12") && VideoAdapter.GetVideoAdapterRaytracingFlag(videoAdapter);
                    // Like the adapter options, each adapter adds its own flag option, so that only
                    // the selected adapter's flag is enabled. A "1" also requires
                    // d3d12_raytracing_support=1.
                    var raytracingValue = new ConfigOption(hasDXRSupport ? "1" : "0", null);
                    riftbreakerD3D12DxrVariable.Options.Add(raytracingValue);
                    raytracingValue.Requirements.AddRequirement("render_system", renderSystem);
                    raytracingValue.Requirements.AddRequirement(videoAdapterVariable.Name, adapterOption.Value);
                    if (hasDXRSupport)
                    {
                        raytracingValue.Requirements.AddRequirement(d3d12RaytracingSupport.Name, "1");
                    }

                    bool hasXessSupport = renderSystem.Equals("dx12") && VideoAdapter.GetVideoAdapterXessFlag(videoAdapter);
                    var xessValue = new ConfigOption(hasXessSupport ? "1" : "0", null);
                    riftbreakerD3D12XessVariable.Options.Add(xessValue);
                    xessValue.Requirements.AddRequirement("render_system", renderSystem);
                    xessValue.Requirements.AddRequirement(videoAdapterVariable.Name, adapterOption.Value);

                    var displaysCount = VideoAdapter.GetVideoAdapterDisplaysCount(videoAdapter);
                    for (int j = 0; j < displaysCount; j++)
                    {
                        var display = VideoAdapter.GetVideoAdapterDisplay(videoAdapter, j);

                        var monitorName = PtrToStringUtf8(VideoDisplay.GetVideoDisplayName(display));
                        var gdiDeviceName = PtrToStringUtf8(VideoDisplay.GetVideoMonitorName(display));
                        // Monitors are shared by name across adapters and render systems. Each
                        // time a monitor appears, its render_system and video_adapter lists each
                        // gain an entry.
                        var monitorValue = GetOrCreateConfigOption(monitorVariable, monitorName, monitorName + " - " + gdiDeviceName);
                        monitorValue.Requirements.AddRequirement("render_system", renderSystem);
                        monitorValue.Requirements.AddRequirement(videoAdapterVariable.Name, encodedName);
                        
                        if (VideoDisplay.GetVideoDisplayPrimaryFlag(display))
                        {
                            // Only Default is set here. Value changes later only if it is null or
                            // disabled, or if a cfg file sets it.
                            monitorVariable.Default = monitorValue;
                        }

                        var modesCount = VideoDisplay.GetVideoDisplayModesCount(display);
                        for(int k = 0; k < modesCount; k++)
                        {
                            var videoMode = VideoDisplay.GetVideoDisplayMode(display, k);
                            var width = VideoDisplayMode.GetVideoModeWidth(videoMode);
                            var height = VideoDisplayMode.GetVideoModeHeight(videoMode);

                            // Modes are named as width x height with a :32 suffix, so 1920 by 1080
                            // gives 1920x1080:32. They are shared like monitors, and each is
                            // tagged with the render system, adapter and monitor that listed it.
                            var videoModeValue = GetOrCreateConfigOption(videoModeVariable
                                , $"{width}x{height}:32"
                                , null);

                            videoModeValue.Requirements.AddRequirement("render_system", renderSystem);
                            videoModeValue.Requirements.AddRequirement(videoAdapterVariable.Name, adapterOption.Value);
                            videoModeValue.Requirements.AddRequirement(monitorVariable.Name, monitorValue.Value);

                        }
                        var defaultVideoMode = VideoDisplay.GetVideoDisplayDefaultMode(display);
                        int defaultWidth = VideoDisplayMode.GetVideoModeWidth(defaultVideoMode);
                        int defaultHeight = VideoDisplayMode.GetVideoModeHeight(defaultVideoMode);
                        if (VideoDisplay.GetVideoDisplayPrimaryFlag(display))
                        {
                            // The primary display's default resolution is looked up among all
                            // video_mode options. If no option has that name, default and value
                            // both become null.
                            videoModeVariable.Default = videoModeVariable.Value  = videoModeVariable.Options.FirstOrDefault(o => o.Value.Equals($"{defaultWidth}x{defaultHeight}:32"));
                        }
                    }
                }
            }

            // The context is freed only after every name has been copied into managed strings.
            VideoAdapters.DestroyVideoAdapterContext(videoAdapterContext);

            // Reattaches change handlers to the full list. The values set above were never
            // checked, so UpdateDependencies still has to be called.
            config.SetVariables(list);
        }

    }
}
