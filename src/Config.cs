/*
 * Turns an XML schema of settings into observable variables, each with its allowed options, a
 * default and requirement rules, and keeps the enabled state of variables and options in step with
 * the current values. The constructor parses the schema, adds two computed variables and calls
 * SetVariables. SetVariables attaches CheckRequirements to every variable, so changing a value or
 * enabled flag reruns UpdateDependencies. LoadFile applies lines of the form set name "value" from
 * cfg files, and WriteFile writes them back for one storage kind while keeping the lines it does
 * not own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace Launcher
{
    /// <summary>
    /// One selectable value of a variable. A null localization falls back to the value itself, and
    /// IsEnabled is driven by Requirements through Config.UpdateDependencies.
    /// </summary>
    public class ConfigOption : ObservableObject
    {
        public ConfigOption(string name, string localization)
        {
            Value = name;
            Localization = localization ?? name;
        }

        public string Value { get; private set; }
        public string Localization { get; private set; }
        private bool m_isEnabled = true;
        public bool IsEnabled { get => m_isEnabled; set { SetAndNotify(ref m_isEnabled, value); } }
        public ConfigRequirement Requirements = new ConfigRequirement();
    }

    /// <summary>
    /// A named setting. Storage chooses which cfg file reads and writes it, and Value and Default
    /// are compared by reference when saving. Options may be empty, in which case LoadFile creates
    /// a free-form option for whatever text it reads.
    /// </summary>
    public class ConfigVariable : ObservableObject
    {
        public ConfigVariable(string name, string localization, ConfigStorage storage)
        {
            Name = name;
            Localization = localization;
            Storage = storage;
        }

        public string Name { get; private set; }
        public string Localization { get; private set; }
        public List<ConfigOption> Options { get; } = new List<ConfigOption>();
        public ConfigStorage Storage { get; private set; }
        public ConfigOption Default { get; set; }
        private ConfigOption m_value;
        public ConfigOption Value { get => m_value; set { SetAndNotify(ref m_value, value); } }
        public bool WasLoadedFromFile = false;
        /// <summary>
        /// When true, WriteFile skips the variable while Value is the same object as Default.
        /// </summary>
        public bool SaveOnlyWhenChanged = true;
        private bool m_isEnabled = true;
        public bool IsEnabled { get => m_isEnabled; set { SetAndNotify(ref m_isEnabled, value); } }
        public ConfigRequirement Requirements = new ConfigRequirement();
    }

    public class Config
    {
        public Config(Stream stream, bool skipUserStorage)
        {
            var document = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities.
            document.XmlResolver = null;
            document.Load(stream);

            var configVariables = new List<ConfigVariable>();

            // Only config_variable children of the root config element are read; other elements
            // are skipped.
            foreach (var child in document.SelectSingleNode("config").ChildNodes)
            {
                var childElement = child as XmlNode;
                if (childElement.Name.Equals("config_variable"))
                {
                    // A missing storage attribute means Local. Any value other than user, local or
                    // no_store throws and aborts loading.
                    var storage = ConfigStorage.Local;
                    var storageAttr = childElement.Attributes.GetNamedItem("storage")?.Value;
                    if (storageAttr != null)
                    {
                        if (storageAttr.Equals("user"))
                            storage = ConfigStorage.User;
                        else if (storageAttr.Equals("local"))
                            storage = ConfigStorage.Local;
                        else if (storageAttr.Equals("no_store"))
                            storage = ConfigStorage.NoStore;
                        else
                            throw new Exception("config_variable unsupported `storage` attr value: " + storageAttr);
                    }

                    // With skipUserStorage set, user-stored variables are left out of the list
                    // entirely.
                    if (storage == ConfigStorage.User && skipUserStorage)
                        continue;

                    var variable = new ConfigVariable(childElement.Attributes.GetNamedItem("name").Value
                        , childElement.Attributes.GetNamedItem("localization")?.Value, storage);
                    foreach (var valueChild in childElement.ChildNodes)
                    {
                        var valueChildElement = valueChild as XmlNode;
                        if (valueChildElement.Name.Equals("value"))
                        {
                            var option = new ConfigOption(valueChildElement.Attributes.GetNamedItem("name").Value
                            , valueChildElement.Attributes.GetNamedItem("localization")?.Value);
                            variable.Options.Add(option);
                            // Only default="true" is accepted. When several options carry it, the
                            // last one wins.
                            var defaultAttr = valueChildElement.Attributes.GetNamedItem("default")?.Value;
                            if (defaultAttr != null)
                            {
                                if (defaultAttr.Equals("true"))
                                {
                                    variable.Default = option;
                                }
                                else
                                {
                                    throw new Exception("config_variable unsupported `default` attr value: " + defaultAttr);
                                }
                            }

                            var requiresAttr = valueChildElement.Attributes.GetNamedItem("requires")?.Value;
                            if (requiresAttr != null)
                            {
                                // The requires text is a comma list of name=value pairs. Repeating
                                // a name adds alternatives, so
                                // "render_system=dx11,render_system=dx12" is met by either value.
                                foreach (var requirement in requiresAttr.Split(','))
                                {
                                    string[] kvp = requirement.Split('=');
                                    option.Requirements.AddRequirement(kvp[0], kvp[1]);
                                }
                            }
                        }
                    }
                    // Without an explicit default, the first option is used, or null when the
                    // variable has no options.
                    if (variable.Default == null)
                        variable.Default = variable.Options.FirstOrDefault();

                    // Values are assigned before SetVariables attaches any handler, so no
                    // requirement check runs while the list is incomplete.
                    variable.Value = variable.Default;
                    var variableRequiresAttr = childElement.Attributes.GetNamedItem("requires")?.Value;
                    if (variableRequiresAttr != null)
                    {
                        foreach (var requirement in variableRequiresAttr.Split(','))
                        {
                            string[] kvp = requirement.Split('=');
                            variable.Requirements.AddRequirement(kvp[0], kvp[1]);
                        }
                    }
                    configVariables.Add(variable);
                }
            }

            // Add app name postfix
            {
                var appNamePostfixVariable = new ConfigVariable("app_name_postfix", null, ConfigStorage.NoStore);
                // Both computed variables are inserted at index 0, so demo_mode ends up first and
                // app_name_postfix second. They have no options or value until a loaded file gives
                // them one.
                configVariables.Insert(0, appNamePostfixVariable);

                var demoModeVariable = new ConfigVariable("demo_mode", null, ConfigStorage.NoStore);
                configVariables.Insert(0, demoModeVariable);

                this.SetVariables(configVariables);
            }
        }

        /// <summary>
        /// Handlers move from the old list to the new one, so no replaced variable stays
        /// subscribed. Variables keeps a reference to the list passed in, not a copy.
        /// </summary>
        public void SetVariables(List<ConfigVariable> variables)
        {
            if(Variables != null)
            {
                foreach(var variable in Variables)
                {
                    variable.PropertyChanged -= this.CheckRequirements;
                }
            }
            foreach (var variable in variables)
            {
                variable.PropertyChanged += this.CheckRequirements;
            }
            this.Variables = variables;
        }

        /// <summary>
        /// Recomputes IsEnabled for each variable and option from its requirements, then replaces a
        /// null or disabled value. The replacement is the default if it is enabled, otherwise the
        /// first enabled option, or null when none is enabled. A pass that flips any enabled flag
        /// runs again, because one change can alter requirements checked earlier in the list;
        /// passes repeat until none flips a flag. Value changes alone don't mark the pass dirty.
        /// </summary>
        public void UpdateDependencies()
        {
            bool dirty = false;
            foreach (ConfigVariable variable in Variables)
            {
                bool reqMet = variable.Requirements.IsRequirementMet(this);
                if(variable.IsEnabled != reqMet)
                {
                    variable.IsEnabled = reqMet;
                    dirty = true;
                }
                if (variable.Options != null)
                {
                    foreach (var option in variable.Options)
                    {
                        bool optReqMet = option.Requirements.IsRequirementMet(this);
                        if (option.IsEnabled != optReqMet)
                        {
                            option.IsEnabled = optReqMet;
                            dirty = true;
                        }
                    }
                }
                if (variable.Value == null || variable.Value.IsEnabled == false)
                {
                    // For options A (the default, disabled) and B (enabled), the value becomes B.
                    // A variable without options whose value is null stays null.
                    variable.Value = (variable.Default != null && variable.Default.IsEnabled == true) ? variable.Default : variable.Options.FirstOrDefault(o => o.IsEnabled == true);
                }
            }
            if (dirty)
                UpdateDependencies();
        }

        /// <summary>
        /// Only Value and IsEnabled changes matter; a null args object always triggers an update.
        /// </summary>
        private void CheckRequirements(Object sender, PropertyChangedEventArgs args)
        {
            if (args != null)
            {
                if (!args.PropertyName.Equals("Value") && !args.PropertyName.Equals("IsEnabled"))
                    return;
            }
            UpdateDependencies();
        }

        /// <summary>
        /// Reads cfg lines of exactly three space-separated words: set, the name and the value. A
        /// quoted value containing a space therefore gives more words and is ignored. With storage
        /// All, any known variable is set and its Default may move to the loaded value. With any
        /// other storage, only variables of that storage are set, and they are flagged
        /// WasLoadedFromFile. Any exception ends loading silently, and lines applied before it stay
        /// applied.
        /// </summary>
        public void LoadFile(string path, ConfigStorage storage, bool canUpdateDefault = true)
        {
            try
            {
                using (var stream = File.OpenText(path))
                {
                    while (!stream.EndOfStream)
                    {
                        var line = stream.ReadLine();
                        var keyValue = line.Split(' ');
                        if (keyValue.Length != 3)
                            continue;
                        if (keyValue[0] != "set")
                            continue;
                        var variable = GetVariable(keyValue[1]);
                        if (variable == null)
                            continue;
                        if (storage != ConfigStorage.All && variable.Storage != storage)
                            continue;
                        // Quotes are removed, so set video_mode "1920x1080:32" gives the value
                        // 1920x1080:32.
                        var value = keyValue[2].Replace("\"", "").Trim();
                        if (variable.Options.Count == 0)
                        {
                            // A variable without options, such as the computed ones, takes any
                            // text as a new option.
                            variable.Value = new ConfigOption(value, null);
                        }
                        else
                        {
                            // An unknown value falls back to Default. Among options with the same
                            // value, an enabled one is taken first.
                            variable.Value = variable.Options.Where(o => o.Value.Equals(value)).OrderByDescending(o => o.IsEnabled).FirstOrDefault() ?? variable.Default;
                        }
                        if(storage == ConfigStorage.All)
                        {
                            if(canUpdateDefault)
                                variable.Default = variable.Value;
                        }
                        else
                        {
                            variable.WasLoadedFromFile = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        public ConfigVariable GetVariable(string key)
        {
            // Returns the first variable with exactly that name, or null.
            return Variables.Where(variable => variable.Name.Equals(key)).FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds the file. Every line that is not a set line for a known variable is kept in
        /// order. Then each enabled variable of the given storage is appended as set name "value".
        /// If reading stops on an error, the lines read so far are kept, and a missing file starts
        /// the output empty. The split keeps at most three pieces, so only the first two words
        /// decide whether a line is replaced.
        /// </summary>
        public void WriteFile(string path, ConfigStorage storage)
        {
            var stringBuilder = new System.Text.StringBuilder();
            try
            {
                using (var stream = File.OpenText(path))
                {
                    while (!stream.EndOfStream)
                    {
                        var line = stream.ReadLine();
                        var tokens = line.Split(new char[] { ' ' }, 3);

                        if (tokens.Length < 2 || tokens[0] != "set" || GetVariable(tokens[1]) == null)
                        {
                            stringBuilder.AppendLine(line);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            var list = Variables.ToList();
            // We need to recalculate the flag here.
            var monitorVariable = list.Find(v => v.Name.Equals("monitor")); 
            var videoModeVariable = list.Find(v => v.Name.Equals("video_mode"));

            // Both monitor and video_mode must exist. If the monitor differs from its default,
            // video_mode is saved even when it equals its own default, so a mode is always written
            // alongside a changed monitor.
            videoModeVariable.SaveOnlyWhenChanged = monitorVariable.Default == monitorVariable.Value;

            foreach (var variable in Variables)
            {
                // A disabled variable disappears from the file, because its old set line was
                // already dropped above.
                if (variable.Storage == storage && variable.IsEnabled)
                {
                    if (variable.SaveOnlyWhenChanged && variable.Value == variable.Default)
                    {
                        continue;
                    }
                    // The output matches what LoadFile parses: the variable name and the option's
                    // value in quotes.
                    stringBuilder.AppendLine("set " + variable.Name + " \"" + variable.Value.Value + "\"");
                }
            }
            File.WriteAllText(path, stringBuilder.ToString());
        }

        public IEnumerable<ConfigVariable> Variables { get; set; }
    }
}
