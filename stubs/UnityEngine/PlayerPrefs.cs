// Stand-in for Unity's PlayerPrefs: typed key-value preferences kept in a text file on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Preferences live in "PlayerPrefs.txt" in Application.persistentDataPath, read on first use
    /// and rewritten after every change. Each line is TYPE, KEY and VALUE separated by tabs, TYPE
    /// being i (int), f (float) or s (string); in KEY and VALUE a backslash, tab, newline and carriage
    /// return are written as \\, \t, \n and \r.
    /// </summary>
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.txt";

        private struct Entry
        {
            public char Type;
            public int IntValue;
            public float FloatValue;
            public string StringValue;
        }

        private static readonly object Lock = new object();
        private static Dictionary<string, Entry> _entries;
        private static string _filePath;

        /// <summary>
        /// Drops the values held in memory, so the next call reads the file again from
        /// Application.persistentDataPath as it is then (tests point PROGRAM_DATA_PATH elsewhere).
        /// </summary>
        public static void Reload()
        {
            lock (Lock)
            {
                _entries = null;
                _filePath = null;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, new Entry { Type = 'i', IntValue = value });
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        /// <summary>
        /// The stored int, or defaultValue when the key is missing or holds another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue)
        {
            lock (Lock)
            {
                if (Entries.TryGetValue(key, out Entry e) && e.Type == 'i')
                {
                    return e.IntValue;
                }
                return defaultValue;
            }
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, new Entry { Type = 'f', FloatValue = value });
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        /// <summary>
        /// The stored float, or defaultValue when the key is missing or holds another type.
        /// </summary>
        public static float GetFloat(string key, float defaultValue)
        {
            lock (Lock)
            {
                if (Entries.TryGetValue(key, out Entry e) && e.Type == 'f')
                {
                    return e.FloatValue;
                }
                return defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            Set(key, new Entry { Type = 's', StringValue = value ?? "" });
        }

        /// <summary>
        /// The stored string, or defaultValue when the key is missing or holds another type.
        /// </summary>
        public static string GetString(string key, string defaultValue)
        {
            lock (Lock)
            {
                if (Entries.TryGetValue(key, out Entry e) && e.Type == 's')
                {
                    return e.StringValue;
                }
                return defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (Lock)
            {
                return key != null && Entries.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (Lock)
            {
                if (key != null && Entries.Remove(key))
                {
                    WriteFile();
                }
            }
        }

        /// <summary>
        /// Writes every value to disk (they are also written after each change).
        /// </summary>
        public static void Save()
        {
            lock (Lock)
            {
                WriteFile();
            }
        }

        private static Dictionary<string, Entry> Entries
        {
            get
            {
                if (_entries == null)
                {
                    // Unity keeps preferences in a per-platform store, such as the registry on
                    // Windows or a plist on macOS, not in a file under persistentDataPath. This
                    // stub reads one file, and it fixes the file's path on first use until Reload
                    // is called.
                    _filePath = Path.Combine(Application.persistentDataPath, FileName);
                    _entries = ReadFile(_filePath);
                }
                return _entries;
            }
        }

        private static void Set(string key, Entry entry)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            lock (Lock)
            {
                Entries[key] = entry;
                // Unity keeps changed values in memory and writes them to disk only on Save or
                // when the application quits, but this stub rewrites the whole file on every Set
                // and DeleteKey. A test can therefore read the file straight after a change
                // without calling Save.
                WriteFile();
            }
        }

        private static Dictionary<string, Entry> ReadFile(string path)
        {
            Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
            if (!File.Exists(path))
            {
                return entries;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3 || parts[0].Length != 1)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                Entry e = new Entry { Type = parts[0][0] };
                switch (e.Type)
                {
                    case 'i':
                        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out e.IntValue))
                        {
                            continue;
                        }
                        break;
                    case 'f':
                        if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out e.FloatValue))
                        {
                            continue;
                        }
                        break;
                    case 's':
                        e.StringValue = value;
                        break;
                    default:
                        continue;
                }
                entries[key] = e;
            }
            return entries;
        }

        private static void WriteFile()
        {
            Dictionary<string, Entry> entries = Entries;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, Entry> pair in entries)
            {
                string value;
                switch (pair.Value.Type)
                {
                    case 'i':
                        value = pair.Value.IntValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case 'f':
                        value = pair.Value.FloatValue.ToString("R", CultureInfo.InvariantCulture);
                        break;
                    default:
                        value = pair.Value.StringValue;
                        break;
                }
                sb.Append(pair.Value.Type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            string directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string temp = _filePath + ".tmp";
            File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
            File.Move(temp, _filePath, true);
        }

        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    i++;
                    switch (s[i])
                    {
                        case 't':
                            sb.Append('\t');
                            break;
                        case 'n':
                            sb.Append('\n');
                            break;
                        case 'r':
                            sb.Append('\r');
                            break;
                        default:
                            sb.Append(s[i]);
                            break;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
