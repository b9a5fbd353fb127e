/*
 * Checks Riftbreaker.OverrideConfigVariables, which fills adapter, monitor, mode and renderer
 * variables from a machine description. Describe writes that description to a temp file and puts
 * its path in LAUNCHER_MACHINE through libc setenv. Start then loads the shipped
 * launcher_config.xml from the working directory, applies the overrides and only then calls
 * UpdateDependencies. The Machine collection keeps these tests from running in parallel with each
 * other while they share that process variable.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Launcher;
using Xunit;

/// <summary>
/// Describes the machine that the stand-in of the native library reports. The native library
/// reads the process environment, which Environment.SetEnvironmentVariable does not change here.
/// </summary>
[Collection("Machine")]
public class RiftbreakerTests
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Each adapter line is followed by its display and that display's mode lines. The same two
    /// adapters are listed once for dx11 and once for dx12, which gives four adapter options.
    /// </summary>
    private const string TwoAdapters = @"app;Gäme
windows;10;0;19045
adapter;dx11;Adapter One;ONE;1;0;0
display;Display One;DISPLAY1;1;1920;1080
mode;1280;720
mode;1920;1080
adapter;dx11;Adapter Two;TWO;0;0;0
display;Display Two;DISPLAY2;0;1280;720
mode;1280;720
adapter;dx12;Adapter One;ONE;1;0;0
display;Display One;DISPLAY1;1;1920;1080
mode;1280;720
mode;1920;1080
adapter;dx12;Adapter Two;TWO;0;1;1
display;Display Two;DISPLAY2;0;1280;720
mode;1280;720
";

    private static void Describe(string machine)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, machine);
        // The last argument 1 overwrites the path an earlier test set.
        setenv("LAUNCHER_MACHINE", path, 1);
    }

    private static Config Start(string machine)
    {
        Describe(machine);
        Config config;
        using (var stream = File.OpenRead("launcher_config.xml"))
            config = new Config(stream, false);
        Riftbreaker.OverrideConfigVariables(config);
        config.UpdateDependencies();
        return config;
    }

    [Fact]
    public void BuildsAdapterMonitorAndModeSettingsFromTheHardware()
    {
        var config = Start(TwoAdapters);

        // The non-ASCII app name must come back intact through UTF-8 decoding.
        Assert.Equal("Gäme", Riftbreaker.PtrToStringUtf8(Riftbreaker.GetAppName()));
        var adapter = config.GetVariable("video_adapter");
        var monitor = config.GetVariable("monitor");
        var videoMode = config.GetVariable("video_mode");
        Assert.Equal(new[] { "ONE", "TWO", "ONE", "TWO" }, adapter.Options.Select(o => o.Value));
        Assert.Equal("Adapter Two", adapter.Options[1].Localization);
        Assert.Same(adapter.Options[2], adapter.Default);
        // Options 0 and 1 are the dx11 copies and are disabled; the dx12 copies at 2 and 3 are
        // enabled.
        Assert.Equal(new[] { false, false, true, true }, adapter.Options.Select(o => o.IsEnabled));
        // The label joins display name and id, while the stored value is the name alone.
        Assert.Equal(new[] { "Display One - DISPLAY1", "Display Two - DISPLAY2" }, monitor.Options.Select(o => o.Localization));
        Assert.Equal("Display One", monitor.Value.Value);
        Assert.Equal(new[] { "1280x720:32", "1920x1080:32" }, videoMode.Options.Select(o => o.Value));
        Assert.Equal("1920x1080:32", videoMode.Default.Value);
        Assert.Equal("1", config.GetVariable("rb_d3d12").Value.Value);
        Assert.Equal("10+", config.GetVariable("windows_version").Value.Value);

        // The second dx12 adapter has only Display Two and the 1280x720 mode. Monitor and mode are
        // moved onto what it still offers.
        adapter.Value = adapter.Options[3];
        Assert.Equal(new[] { false, true }, monitor.Options.Select(o => o.IsEnabled));
        Assert.Equal("Display Two", monitor.Value.Value);
        Assert.Equal(new[] { true, false }, videoMode.Options.Select(o => o.IsEnabled));
        Assert.Equal("1280x720:32", videoMode.Value.Value);

        // With Windows major version 6 instead of 10, windows_version is empty rather than "10+".
        Assert.Equal("", Start(TwoAdapters.Replace("windows;10", "windows;6")).GetVariable("windows_version").Value.Value);
    }

    [Fact]
    public void ShippedSchemaOffersDx12AndRayTracingOnlyWhereTheHardwareHasThem()
    {
        // default.cfg and user.cfg are never created, so two of the loads run on files that do not
        // exist.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var local = Path.Combine(folder, "local.cfg");
        File.WriteAllText(local, "set video_adapter \"TWO\"\n");
        var config = Start(TwoAdapters);
        config.LoadFile(Path.Combine(folder, "default.cfg"), ConfigStorage.All);
        config.LoadFile(local, ConfigStorage.Local);
        config.LoadFile(Path.Combine(folder, "user.cfg"), ConfigStorage.User);

        Assert.Equal("dx12", config.GetVariable("render_system").Value.Value);
        var raytracing = config.GetVariable("raytracing");
        Assert.True(raytracing.Options[1].IsEnabled);
        raytracing.Value = raytracing.Options[1];
        config.WriteFile(local, ConfigStorage.Local);
        Assert.Equal(new[] { "set video_adapter \"TWO\"", "set monitor \"Display Two\"", "set video_mode \"1280x720:32\"", "set raytracing \"1\"" },
            File.ReadAllLines(local));

        var adapter = config.GetVariable("video_adapter");
        // Back on dx12 adapter ONE, raytracing's option 1 is disabled and its value falls to "0".
        adapter.Value = adapter.Options[2];
        Assert.False(raytracing.Options[1].IsEnabled);
        Assert.Equal("0", raytracing.Value.Value);

        // Cutting the description at the first dx12 adapter leaves a dx11-only machine. Like an
        // older Windows, it disables dx12 and leaves render_system at dx11.
        var dx11Only = string.Join("\n", TwoAdapters.Split('\n').TakeWhile(line => !line.StartsWith("adapter;dx12")));
        foreach (var machine in new[] { TwoAdapters.Replace("windows;10", "windows;6"), dx11Only })
        {
            var render = Start(machine).GetVariable("render_system");
            Assert.False(render.Options[1].IsEnabled);
            Assert.Equal("dx11", render.Value.Value);
        }
    }
}
