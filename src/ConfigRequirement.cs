/*
 * Holds requirement rules as a map from variable name to allowed values. A rule set is met when,
 * for every name, that variable's current value is one of the allowed values. Values under one
 * name act as alternatives, while all names must hold, and an empty set is always met.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Launcher
{
    public class ConfigRequirement
    {
        private Dictionary<string, List<string>> m_requirements { get; set; } = new Dictionary<string, List<string>>();

        public void AddRequirement(string key, string value)
        {
            List<string> list;
            if (!m_requirements.TryGetValue(key, out list))
            {
                list = new List<string>();
                m_requirements.Add(key, list);
            }
            list.Add(value);
        }

        public bool IsRequirementMet(Config config)
        {
            if (m_requirements.Count == 0)
                return true;

            foreach (var kvp in m_requirements)
            {
                var list = config.Variables?.Where(v => v.Name.Equals(kvp.Key));
                if (list == null || list.Count() == 0)
                    return false;

                // When several variables share the name, the enabled one is checked; if none is
                // enabled, the requirement fails.
                ConfigVariable variable = (list.Count() == 1 ? list.First() : list.FirstOrDefault(v => v.IsEnabled == true));
                if (variable == null || variable.Value == null)
                    return false;

                if (kvp.Value.Contains(variable.Value.Value) == false)
                    return false;
            }
            return true;
        }
    }
}
