using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MultiMonitor
{
    /// <summary>
    /// Reads and writes profile files such as designEi.dat: "[Section]" lines followed by
    /// "key=value" entries. Sections and keys match without regard to case.
    /// </summary>
    public static class Common
    {
        /// <summary>Copies the key's value, or def when the key is absent, into retVal (at most
        /// size - 1 characters) and returns the number of characters copied.</summary>
        public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            string value = def;
            foreach (string entry in GetAllKeysInIniFileSection(section, filePath))
            {
                if (string.Compare(KeyOf(entry), key, true) == 0)
                {
                    int pos = entry.IndexOf('=');
                    value = (pos < 0) ? "" : entry.Substring(pos + 1).Trim();
                    break;
                }
            }
            if (value.Length > size - 1)
            {
                value = value.Substring(0, size - 1);
            }
            retVal.Length = 0;
            retVal.Append(value);
            return value.Length;
        }

        /// <summary>Sets the key's value; a null value deletes the key. A missing file or
        /// section is created.</summary>
        public static void WritePrivateProfileString(string section, string key, string value, string filePath)
        {
            List<string> lines = ReadLines(filePath);
            int header = FindSection(lines, section);
            if (header < 0)
            {
                if (value == null)
                {
                    return;
                }
                lines.Add("[" + section + "]");
                header = lines.Count - 1;
            }
            int end = SectionEnd(lines, header);
            int found = -1;
            for (int i = header + 1; i < end; i++)
            {
                if (string.Compare(KeyOf(lines[i]), key, true) == 0)
                {
                    found = i;
                    break;
                }
            }

            if (value == null)
            {
                if (found < 0)
                {
                    return;
                }
                lines.RemoveAt(found);
            }
            else if (found >= 0)
            {
                lines[found] = key + "=" + value;
            }
            else
            {
                // New keys go after the section's last entry, before any blank lines.
                while (end > header + 1 && lines[end - 1].Trim().Length == 0)
                {
                    end--;
                }
                lines.Insert(end, key + "=" + value);
            }
            File.WriteAllLines(filePath, lines.ToArray());
        }

        /// <summary>Returns the section's entries as "key=value" strings in file order; an empty
        /// array when the file or section is missing.</summary>
        public static string[] GetAllKeysInIniFileSection(string section, string filePath)
        {
            List<string> lines = ReadLines(filePath);
            List<string> entries = new List<string>();
            int header = FindSection(lines, section);
            if (header >= 0)
            {
                int end = SectionEnd(lines, header);
                for (int i = header + 1; i < end; i++)
                {
                    string line = lines[i].Trim();
                    if (line.Length > 0 && !line.StartsWith(";"))
                    {
                        entries.Add(line);
                    }
                }
            }
            return entries.ToArray();
        }

        private static List<string> ReadLines(string filePath)
        {
            return File.Exists(filePath) ? new List<string>(File.ReadAllLines(filePath)) : new List<string>();
        }

        /// <summary>The index of the section's header line, or -1.</summary>
        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]")
                    && string.Compare(line.Substring(1, line.Length - 2).Trim(), section, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The index of the next section's header, or the line count.</summary>
        private static int SectionEnd(List<string> lines, int header)
        {
            int i = header + 1;
            while (i < lines.Count && !lines[i].Trim().StartsWith("["))
            {
                i++;
            }
            return i;
        }

        private static string KeyOf(string entry)
        {
            int pos = entry.IndexOf('=');
            return ((pos < 0) ? entry : entry.Substring(0, pos)).Trim();
        }
    }
}
