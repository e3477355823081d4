// Stand-in for UnityEngine.PlayerPrefs written for this build: ints and strings by key, kept as
// JSON in the file PlayerPrefs.json in Application.persistentDataPath so they survive a restart
// (the same file store as the ES3 stand-in's). A key holding the other kind of value reads as the
// default, as a missing key does.
using System.Text.Json;
using ES3Internal;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly JsonFileStore store = new JsonFileStore("PlayerPrefs.json");

        public static int GetInt(string key, int defaultValue) =>
            store.TryGet(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue) =>
            store.TryGet(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;

        public static void SetString(string key, string value) => store.Set(key, JsonSerializer.SerializeToElement(value ?? ""));
    }
}
