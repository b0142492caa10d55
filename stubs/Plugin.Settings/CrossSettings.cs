// Working replacement for Plugin.Settings: CrossSettings.Current keeps the values as JSON in
// settings.json of the phone's data folder (PHONE_DATA_DIR, else ./.phone), read on every call, so a
// restart of the app keeps them.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new JsonFileSettings();
    }

    /// <summary>
    /// Where the library on Android keeps these values in the app's SharedPreferences, this stub
    /// keeps them in a JSON file and rewrites the whole file on each AddOrUpdateValue.
    /// </summary>
    internal class JsonFileSettings : ISettings
    {
        private static readonly object fileLock = new object();

        public string GetValueOrDefault(string key, string defaultValue) { return Get(key, defaultValue); }
        public bool GetValueOrDefault(string key, bool defaultValue) { return Get(key, defaultValue); }
        public int GetValueOrDefault(string key, int defaultValue) { return Get(key, defaultValue); }
        public long GetValueOrDefault(string key, long defaultValue) { return Get(key, defaultValue); }
        public double GetValueOrDefault(string key, double defaultValue) { return Get(key, defaultValue); }

        public bool AddOrUpdateValue(string key, string value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, bool value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, int value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, long value) { return Set(key, value); }
        public bool AddOrUpdateValue(string key, double value) { return Set(key, value); }

        private T Get<T>(string key, T defaultValue)
        {
            lock (fileLock)
            {
                JToken token = Load()[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                return token.ToObject<T>();
            }
        }

        // As on the phone, storing a null text removes the key, so its default comes back.
        private bool Set<T>(string key, T value)
        {
            lock (fileLock)
            {
                JObject all = Load();
                if (value == null)
                {
                    all.Remove(key);
                }
                else
                {
                    all[key] = JToken.FromObject(value);
                }
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, all.ToString());
                return true;
            }
        }

        private static string FilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                return Path.Combine(string.IsNullOrEmpty(folder) ? ".phone" : folder, "settings.json");
            }
        }

        private static JObject Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new JObject();
            }
            using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }
    }
}
