// Stand-in for the Unity engine's PlayerPrefs: kept in the file PlayerPrefs.txt under
// Application.persistentDataPath, rewritten on every change and read again when that path changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, whose PlayerPrefs also has float values, HasKey, DeleteAll and Save, this stub
    /// keeps only ints and strings.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> sValues = new Dictionary<string, object>();
        private static string sLoadedFile;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        // One line per key: escaped key, type letter (i int, s string), escaped value.
        private static void EnsureLoaded()
        {
            string file = FilePath;
            if (file == sLoadedFile)
            {
                return;
            }
            sLoadedFile = file;
            sValues.Clear();
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Uri.UnescapeDataString(parts[0]);
                string value = Uri.UnescapeDataString(parts[2]);
                if (parts[1] == "i")
                {
                    sValues[key] = int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    sValues[key] = value;
                }
            }
        }

        private static void Write()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in sValues)
            {
                string type = pair.Value is int ? "i" : "s";
                sb.Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(type).Append('\t').Append(Uri.EscapeDataString(Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture))).Append('\n');
            }
            File.WriteAllText(sLoadedFile, sb.ToString());
        }

        private static void Set(string key, object value)
        {
            EnsureLoaded();
            sValues[key] = value;
            Write();
        }

        private static T Get<T>(string key, T defaultValue)
        {
            EnsureLoaded();
            object value;
            return sValues.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            if (sValues.Remove(key))
            {
                Write();
            }
        }
    }
}
