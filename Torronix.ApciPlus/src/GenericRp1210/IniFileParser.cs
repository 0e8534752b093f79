/*
 * Reads an ini file once into sections of key and value pairs. Section and key names are looked up
 * without regard to case. Lines starting with ';' or '#' are comments.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torronix.ApciPlus.GenericRp1210
{
    internal class IniFileParser
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Throws when the file cannot be read.
        /// </summary>
        public IniFileParser(string path)
        {
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!this.sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        this.sections.Add(name, section);
                    }
                    continue;
                }

                int separator = line.IndexOf('=');
                if (section == null || separator <= 0)
                {
                    continue;
                }

                section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
        }

        /// <summary>
        /// Returns the value of the key in the section, or null when either is missing.
        /// </summary>
        public string GetSettingIgnoreCase(string sectionName, string key)
        {
            Dictionary<string, string> section;
            string value;
            if (this.sections.TryGetValue(sectionName, out section) && section.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
