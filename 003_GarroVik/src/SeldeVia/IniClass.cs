using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SeldeVia
{
    /// <summary>
    /// Reads and writes keys of an ini file ("[Section]" lines followed by "key=value" lines), such
    /// as Folder.ConfigIniFile. Section and key names match without regard to case.
    /// </summary>
    public static class IniClass
    {
        private static readonly object locker = new object();

        /// <summary>
        /// The value of the key in the section, or an empty string when the file, the section or
        /// the key is missing.
        /// </summary>
        public static string GetIniSectionKey(string section, string key, string iniFile)
        {
            lock (locker)
            {
                if (!File.Exists(iniFile))
                {
                    return string.Empty;
                }
                bool inSection = false;
                foreach (string line in File.ReadAllLines(iniFile, Encoding.UTF8))
                {
                    string text = line.Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        inSection = string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (inSection && IsKeyLine(text, key))
                    {
                        return text.Substring(text.IndexOf('=') + 1).Trim();
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets the key in the section, adding the section at the end of the file and the key at
        /// the end of its section when they are missing. Other lines stay as they are.
        /// </summary>
        public static void SetIniSectionKey(string section, string key, string value, string iniFile)
        {
            lock (locker)
            {
                var lines = new List<string>();
                if (File.Exists(iniFile))
                {
                    lines.AddRange(File.ReadAllLines(iniFile, Encoding.UTF8));
                }
                string keyLine = key + "=" + value;
                int sectionLine = -1;
                int endOfSection = lines.Count;
                for (int i = 0; i < lines.Count; i++)
                {
                    string text = lines[i].Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        if (sectionLine >= 0)
                        {
                            endOfSection = i;
                            break;
                        }
                        if (string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                        {
                            sectionLine = i;
                        }
                    }
                    else if (sectionLine >= 0 && IsKeyLine(text, key))
                    {
                        lines[i] = keyLine;
                        File.WriteAllLines(iniFile, lines.ToArray());
                        return;
                    }
                }
                if (sectionLine < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(keyLine);
                }
                else
                {
                    // The key goes after the section's last non-empty line.
                    while (endOfSection > sectionLine + 1 && lines[endOfSection - 1].Trim().Length == 0)
                    {
                        endOfSection--;
                    }
                    lines.Insert(endOfSection, keyLine);
                }
                string folder = Path.GetDirectoryName(iniFile);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllLines(iniFile, lines.ToArray());
            }
        }

        private static bool IsKeyLine(string text, string key)
        {
            int index = text.IndexOf('=');
            return index > 0 && string.Equals(text.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
