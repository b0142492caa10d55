// Working replacement for Akavache: BlobCache.UserAccount keeps each object as JSON in one file of the
// phone's data folder (PHONE_DATA_DIR, else ./.phone), read on every call so that a change of folder
// takes effect at once. Expiry is honoured; a missing or expired key fails with KeyNotFoundException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Akavache
{
    public static class Registrations
    {
        public static void Start(string applicationName)
        {
            BlobCache.ApplicationName = applicationName;
        }
    }

    public static class BlobCache
    {
        internal static string ApplicationName = "Akavache";

        public static JsonFileBlobCache UserAccount { get; } = new JsonFileBlobCache("UserAccount");
    }

    public class JsonFileBlobCache
    {
        private static readonly object fileLock = new object();
        private readonly string cacheName;

        public JsonFileBlobCache(string cacheName)
        {
            this.cacheName = cacheName;
        }

        public IObservable<T> GetObject<T>(string key)
        {
            lock (fileLock)
            {
                JObject entry = Load()[key] as JObject;
                long? expires = (long?)entry?["expires"];
                if (entry == null || (expires.HasValue && expires.Value <= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()))
                {
                    return Observable.Throw<T>(new KeyNotFoundException("The given key '" + key + "' was not present in the cache."));
                }
                try
                {
                    return Observable.Return(entry["value"].ToObject<T>());
                }
                catch (Exception e)
                {
                    return Observable.Throw<T>(e);
                }
            }
        }

        public IObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            lock (fileLock)
            {
                JObject all = Load();
                all[key] = new JObject
                {
                    ["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value),
                    ["expires"] = absoluteExpiration.HasValue ? new JValue(absoluteExpiration.Value.ToUnixTimeMilliseconds()) : JValue.CreateNull()
                };
                Save(all);
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InsertObject<T>(string key, T value, TimeSpan expiration)
        {
            return InsertObject(key, value, DateTimeOffset.Now + expiration);
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (fileLock)
            {
                JObject all = Load();
                if (all.Remove(key))
                {
                    Save(all);
                }
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            lock (fileLock)
            {
                Save(new JObject());
            }
            return Observable.Return(Unit.Default);
        }

        // Every insert is already written to the file.
        public IObservable<Unit> Flush()
        {
            return Observable.Return(Unit.Default);
        }

        private string FilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                // Unlike Akavache, whose UserAccount store is a SQLite database, the store here is
                // a JSON file named from ApplicationName on every call. Entries written before
                // Registrations.Start therefore sit in Akavache.UserAccount.json and are not found
                // after it.
                return Path.Combine(string.IsNullOrEmpty(folder) ? ".phone" : folder, BlobCache.ApplicationName + "." + cacheName + ".json");
            }
        }

        private JObject Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new JObject();
            }
            // Strings stay strings: a text that looks like a date is not turned into one.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private void Save(JObject all)
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, all.ToString());
        }
    }
}
