// Stand-in for UnityEngine.PlayerPrefs written for this build: ints and strings by key, kept as
// JSON in the file PlayerPrefs.json in Application.persistentDataPath so they survive a restart.
// The file is written on every Set, read on first access and read again when the path changes.
// A key holding the other kind of value reads as the default, as a missing key does.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static string loadedPath;
        static Dictionary<string, JsonElement> values;

        public static int GetInt(string key, int defaultValue) =>
            TryGet(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue) =>
            TryGet(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;

        public static void SetString(string key, string value) => Set(key, JsonSerializer.SerializeToElement(value ?? ""));

        static bool TryGet(string key, out JsonElement value)
        {
            lock (gate) return Values().TryGetValue(key, out value);
        }

        static void Set(string key, JsonElement value)
        {
            lock (gate)
            {
                Values()[key] = value;
                string dir = Path.GetDirectoryName(loadedPath);
                if (dir != "") Directory.CreateDirectory(dir);
                File.WriteAllText(loadedPath + ".tmp", JsonSerializer.Serialize(values));
                File.Move(loadedPath + ".tmp", loadedPath, true);
            }
        }

        static Dictionary<string, JsonElement> Values()
        {
            string path = Path.Combine(Application.persistentDataPath ?? "", "PlayerPrefs.json");
            if (values == null || path != loadedPath)
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
                loadedPath = path;
            }
            return values;
        }
    }
}
