// Stand-in for UnityEngine.PlayerPrefs: string preferences in memory, loaded from and saved to PlayerPrefs.txt in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        /// <summary>
        /// Unity keeps preferences in platform storage, such as the registry on Windows or a plist
        /// on macOS. This stub keeps them in a single text file instead, with one escaped key, a
        /// tab and the escaped value on each line.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            foreach (string line in File.ReadAllLines(FilePath))
                            {
                                int tab = line.IndexOf('\t');
                                if (tab > 0)
                                {
                                    values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
                    }
                }
                return values;
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            if (values == null)
            {
                return;
            }
            try
            {
                var lines = new List<string>();
                foreach (var pair in values)
                {
                    lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
                }
                File.WriteAllLines(FilePath, lines);
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs could not be saved: " + e.Message);
            }
        }
    }
}
