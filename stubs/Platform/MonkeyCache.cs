// Stand-in for the MonkeyCache.SQLite package, written for this app: entries kept as JSON with their expiry
// in a file under the local application data folder, so they outlive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn);
        T Get<T>(string key);
        bool IsExpired(string key);
    }
}

namespace MonkeyCache.SQLite
{
    public class Barrel : IBarrel
    {
        class Entry
        {
            public string Contents { get; set; }
            public DateTime ExpirationDate { get; set; }
        }

        public static string ApplicationId { get; set; }
        public static IBarrel Current { get; } = new Barrel();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ApplicationId, "barrel.json");

        static Dictionary<string, Entry> Read() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(FilePath)) : new Dictionary<string, Entry>();

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entries = Read();
            entries[key] = new Entry { Contents = JsonConvert.SerializeObject(data), ExpirationDate = DateTime.UtcNow.Add(expireIn) };
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(entries));
        }

        public T Get<T>(string key) => Read().TryGetValue(key, out var entry) ? JsonConvert.DeserializeObject<T>(entry.Contents) : default;

        public bool IsExpired(string key) => !Read().TryGetValue(key, out var entry) || entry.ExpirationDate < DateTime.UtcNow;
    }
}
