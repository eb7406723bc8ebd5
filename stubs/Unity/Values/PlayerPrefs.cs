// Stand-in for UnityEngine's PlayerPrefs (Unity engine): int/float/string prefs kept in a JSON file (PlayerPrefs.FilePath), written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        private static readonly object Sync = new object();
        private static string filePathSetting;
        private static string loadedPath;
        private static Dictionary<string, object> values;

        // Host hook (not in Unity): the prefs file. Default: env UNITY_PLAYERPREFS, else ./playerprefs.json in the current directory.
        public static string FilePath
        {
            get
            {
                if (!string.IsNullOrEmpty(filePathSetting))
                {
                    return filePathSetting;
                }
                string fromEnvironment = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                return string.IsNullOrEmpty(fromEnvironment) ? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.json") : fromEnvironment;
            }
            set
            {
                filePathSetting = value;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value = Get(key);
            return value is int ? (int)value : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object value = Get(key);
            return value is float ? (float)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object value = Get(key);
            return value is string ? (string)value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (Sync)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (Sync)
            {
                if (Load().Remove(key))
                {
                    Write();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (Sync)
            {
                Load().Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (Sync)
            {
                Load();
                // Load and Write run under the lock, but every change has already been written, so
                // this only rewrites the same contents.
                Write();
            }
        }

        private static object Get(string key)
        {
            lock (Sync)
            {
                object value;
                return Load().TryGetValue(key, out value) ? value : null;
            }
        }

        private static void Set(string key, object value)
        {
            lock (Sync)
            {
                Load()[key] = value;
                // Writes the file on every change, unlike Unity, which keeps changes in memory
                // until Save or application quit; DeleteKey and DeleteAll write at once here too.
                Write();
            }
        }

        private static Dictionary<string, object> Load()
        {
            string path = Path.GetFullPath(FilePath);
            if (values != null && path == loadedPath)
            {
                return values;
            }

            values = new Dictionary<string, object>();
            loadedPath = path;
            if (!File.Exists(path))
            {
                return values;
            }

            try
            {
                JObject root;
                using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(path))))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    root = JObject.Load(reader);
                }
                foreach (JProperty property in root.Properties())
                {
                    switch (property.Value.Type)
                    {
                        case JTokenType.Integer:
                            values[property.Name] = unchecked((int)(long)property.Value);
                            break;
                        case JTokenType.Float:
                            values[property.Name] = (float)(double)property.Value;
                            break;
                        case JTokenType.String:
                            values[property.Name] = (string)property.Value;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            return values;
        }

        private static void Write()
        {
            JObject root = new JObject();
            foreach (KeyValuePair<string, object> pair in values)
            {
                root[pair.Key] = JToken.FromObject(pair.Value);
            }

            string directory = Path.GetDirectoryName(loadedPath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string temporaryPath = loadedPath + ".tmp";
            File.WriteAllText(temporaryPath, root.ToString(Formatting.Indented));
            File.Move(temporaryPath, loadedPath, true);
        }
    }
}
