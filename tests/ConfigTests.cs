/*
 * Tests Config against a small XML schema read from memory and against cfg text files of `set name
 * "value"` lines written to temp files. Load builds a Config from the schema and calls
 * UpdateDependencies before any assert, so enabled flags and replaced values are already worked
 * out when a test reads them. Pick selects an option by its value, and the dependency tests trace
 * how one pick disables or replaces values elsewhere. The file tests cover loading one storage or
 * all storages, and writing lines back out.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Launcher;
using Xunit;

public class ConfigTests
{
    /// <summary>
    /// `effects` as a whole requires `quality` to be medium or high, and its `on` option also needs
    /// dx12. `render_system`, `monitor` and `video_mode` have no storage attribute, which the first
    /// test shows reads as Local.
    /// </summary>
    private const string Schema = @"<config>
  <config_variable name=""render_system"" localization=""Renderer"">
    <value name=""dx11"" />
    <value name=""dx12"" localization=""DirectX 12"" default=""true"" />
  </config_variable>
  <config_variable name=""quality"" storage=""user"">
    <value name=""low"" />
    <value name=""medium"" default=""true"" />
    <value name=""high"" requires=""render_system=dx12"" />
  </config_variable>
  <config_variable name=""effects"" storage=""local"" requires=""quality=medium,quality=high"">
    <value name=""off"" />
    <value name=""on"" default=""true"" requires=""render_system=dx12"" />
  </config_variable>
  <config_variable name=""hud"" storage=""no_store""><value name=""on"" /></config_variable>
  <config_variable name=""monitor""><value name=""m1"" /><value name=""m2"" /></config_variable>
  <config_variable name=""video_mode""><value name=""640x480:32"" /><value name=""800x600:32"" /></config_variable>
</config>";

    private static Config Load(string schema = Schema, bool skipUserStorage = false)
    {
        var config = new Config(new MemoryStream(Encoding.UTF8.GetBytes(schema)), skipUserStorage);
        config.UpdateDependencies();
        return config;
    }

    private static string TempFile(string text)
    {
        // GetTempFileName creates the file, so each test starts from exactly the text it writes;
        // nothing deletes these files.
        var path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    private static void Pick(Config config, string name, string value)
    {
        var variable = config.GetVariable(name);
        // First throws when no option has that value, so a misspelt value fails the test instead
        // of being skipped.
        variable.Value = variable.Options.First(o => o.Value == value);
    }

    [Fact]
    public void ReadsVariablesOptionsDefaultsAndStorage()
    {
        var config = Load();

        // `demo_mode` and `app_name_postfix` are not in the schema, yet the expected list puts
        // them first, ahead of the schema's own variables.
        Assert.Equal(new[] { "demo_mode", "app_name_postfix", "render_system", "quality", "effects", "hud", "monitor", "video_mode" },
            config.Variables.Select(v => v.Name));
        var render = config.GetVariable("render_system");
        Assert.Equal("Renderer", render.Localization);
        Assert.Equal(new[] { "dx11", "dx12" }, render.Options.Select(o => o.Value));
        Assert.Equal(new[] { "dx11", "DirectX 12" }, render.Options.Select(o => o.Localization));
        // Default is the option marked `default="true"`. Monitor has no marked option, so its
        // value is its first option, m1.
        Assert.Same(render.Options[1], render.Default);
        Assert.Same(render.Default, render.Value);
        Assert.Equal("m1", config.GetVariable("monitor").Value.Value);
        Assert.Equal(new[] { ConfigStorage.Local, ConfigStorage.User, ConfigStorage.Local, ConfigStorage.NoStore },
            new[] { "render_system", "quality", "effects", "hud" }.Select(n => config.GetVariable(n).Storage));
    }

    [Fact]
    public void SchemaSkipsUserStorageAndRejectsUnknownStorage()
    {
        // `quality` has user storage and is dropped when skipUserStorage is set, while local
        // `effects` stays. An unknown storage name throws, and the message names it.
        Assert.Null(Load(skipUserStorage: true).GetVariable("quality"));
        Assert.NotNull(Load(skipUserStorage: true).GetVariable("effects"));
        var exception = Assert.Throws<Exception>(() => Load(Schema.Replace("no_store", "cloud")));
        Assert.Contains("cloud", exception.Message);
    }

    [Fact]
    public void RequirementsEnableOptionsAndVariablesAndReplaceDisabledValues()
    {
        var config = Load();
        var quality = config.GetVariable("quality");
        var effects = config.GetVariable("effects");
        // High is picked first so that dx11 can take it away. High needs dx12, so quality falls to
        // its default, medium. The default `on` of effects is disabled as well, so effects takes
        // `off` instead.
        Pick(config, "quality", "high");

        Pick(config, "render_system", "dx11");
        Assert.False(quality.Options[2].IsEnabled);
        Assert.Equal("medium", quality.Value.Value);
        Assert.False(effects.Options[1].IsEnabled);
        Assert.Equal("off", effects.Value.Value);

        // Low fails effects' requirement of medium or high, so the whole variable is disabled.
        // Going back to dx12 and high enables it and its `on` option again.
        Pick(config, "quality", "low");
        Assert.False(effects.IsEnabled);
        Pick(config, "render_system", "dx12");
        Pick(config, "quality", "high");
        Assert.True(effects.IsEnabled);
        Assert.True(effects.Options[1].IsEnabled);
    }

    [Fact]
    public void LoadsOnlySetLinesOfTheAskedStorage()
    {
        var config = Load();
        Pick(config, "monitor", "m2");
        // Only render_system's line counts. Quality is user storage and so is not read under
        // Local. m9 is no option, and monitor ends at m1 although m2 was picked. The line without
        // `set` and the line with a trailing token change nothing.
        var path = TempFile("set render_system \"dx11\"\nset quality \"low\"\nset hud \"on\"\nset monitor \"m9\"\nrender_system dx12\nset video_mode \"800x600:32\" x\n");

        config.LoadFile(path, ConfigStorage.Local);

        Assert.Equal("dx11", config.GetVariable("render_system").Value.Value);
        Assert.True(config.GetVariable("render_system").WasLoadedFromFile);
        Assert.Equal("medium", config.GetVariable("quality").Value.Value);
        Assert.Equal("m1", config.GetVariable("monitor").Value.Value);
        Assert.Equal("640x480:32", config.GetVariable("video_mode").Value.Value);
    }

    [Fact]
    public void LoadingAllMakesTheLoadedValuesDefaults()
    {
        var config = Load();
        var path = TempFile("set quality \"low\"\nset demo_mode \"1\"\n");

        // Under All, the loaded quality becomes its default. Writing User storage afterwards gives
        // an empty file, since quality no longer differs from its default. demo_mode takes "1"
        // although the schema never declares it.
        config.LoadFile(path, ConfigStorage.All);

        Assert.Equal("low", config.GetVariable("quality").Default.Value);
        Assert.Equal("1", config.GetVariable("demo_mode").Value.Value);
        var user = TempFile("");
        config.WriteFile(user, ConfigStorage.User);
        Assert.Empty(File.ReadAllLines(user));
    }

    [Fact]
    public void LoadingKeepsASavedAdapterOfTheSelectedRenderSystem()
    {
        // Each adapter value appears twice, told apart only by `requires`. The saved B must
        // survive once render_system is dx12, even though the dx12 default is A.
        var config = Load(@"<config>
  <config_variable name=""render_system""><value name=""dx11"" /><value name=""dx12"" default=""true"" /></config_variable>
  <config_variable name=""video_adapter"">
    <value name=""A"" requires=""render_system=dx11"" /><value name=""B"" requires=""render_system=dx11"" />
    <value name=""A"" default=""true"" requires=""render_system=dx12"" /><value name=""B"" requires=""render_system=dx12"" />
  </config_variable>
</config>");

        config.LoadFile(TempFile("set render_system \"dx12\"\nset video_adapter \"B\"\n"), ConfigStorage.Local);

        Assert.Equal("B", config.GetVariable("video_adapter").Value.Value);
    }

    [Fact]
    public void WritesChangedEnabledValuesAndKeepsOtherLines()
    {
        var config = Load();
        Pick(config, "render_system", "dx11");
        Pick(config, "quality", "low");
        Pick(config, "monitor", "m2");
        // The old render_system line is removed and the new one appended after the kept comment
        // and unknown `set other` line. Quality is user storage, so it is not written. While
        // monitor is m2 a video_mode line is written too; with monitor back at m1, both lines
        // disappear.
        var path = TempFile("// keep\nset render_system \"dx12\"\nset other \"x\"\n");

        config.WriteFile(path, ConfigStorage.Local);
        Assert.Equal(new[] { "// keep", "set other \"x\"", "set render_system \"dx11\"", "set monitor \"m2\"", "set video_mode \"640x480:32\"" },
            File.ReadAllLines(path));

        Pick(config, "monitor", "m1");
        config.WriteFile(path, ConfigStorage.Local);
        Assert.Equal(new[] { "// keep", "set other \"x\"", "set render_system \"dx11\"" }, File.ReadAllLines(path));
    }
}
