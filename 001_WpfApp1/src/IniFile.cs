using System;
using System.IO;
using System.Text;

namespace Ini
{
    /// <summary>
    /// Reads an INI file: "[section]" lines, then "key=value" lines. Names match without regard
    /// to case and surrounding spaces; the file is read in the system code page unless it starts
    /// with a BOM.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The value of key in section, or def when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string section, string key, string def)
        {
            if (!File.Exists(path))
                return def;
            string current = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.Default))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return def;
        }
    }
}
