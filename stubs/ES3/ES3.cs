// Stand-in for Easy Save 3 (Moodkit) written for this build: a key-value store of typed values
// kept as JSON in one file in Application.persistentDataPath, so saves survive a restart. The file
// is written on every Save, read on first access and read again when persistentDataPath changes.
// Load of a missing key without a default throws KeyNotFoundException; Load converts between
// number types ("money" is saved as a double in one place and loaded as an int in another).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using ES3Internal;

public static class ES3
{
    static readonly JsonFileStore store = new JsonFileStore("SaveFile.es3");

    public static void Save<T>(string key, T value) =>
        store.Set(key, JsonSerializer.SerializeToElement(value, typeof(T), JsonFileStore.Options));

    public static T Load<T>(string key)
    {
        if (!store.TryGet(key, out JsonElement e)) throw new KeyNotFoundException("Key \"" + key + "\" was not found in the save file.");
        return Read<T>(e);
    }

    public static T Load<T>(string key, T defaultValue) => store.TryGet(key, out JsonElement e) ? Read<T>(e) : defaultValue;

    static T Read<T>(JsonElement e)
    {
        TypeCode c = Type.GetTypeCode(typeof(T));
        if (e.ValueKind != JsonValueKind.Number || typeof(T).IsEnum || c < TypeCode.SByte || c > TypeCode.Decimal)
            return e.Deserialize<T>(JsonFileStore.Options);
        // Any number loads as any number type; a fraction loaded as an integer type is cut toward zero.
        object n = c >= TypeCode.Single ? e.GetDouble() : e.TryGetInt64(out long l) ? l : (object)Math.Truncate(e.GetDouble());
        return (T)Convert.ChangeType(n, typeof(T), CultureInfo.InvariantCulture);
    }
}

namespace ES3Internal
{
    /// <summary>Keys and JSON values in one file of Application.persistentDataPath (ES3 and
    /// PlayerPrefs each keep one).</summary>
    internal class JsonFileStore
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        readonly string fileName;
        string loadedPath;
        Dictionary<string, JsonElement> values;

        internal JsonFileStore(string fileName) { this.fileName = fileName; }

        string FilePath => System.IO.Path.Combine(UnityEngine.Application.persistentDataPath ?? "", fileName);

        Dictionary<string, JsonElement> Values()
        {
            string path = FilePath;
            if (values == null || path != loadedPath)
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
                loadedPath = path;
            }
            return values;
        }

        internal bool TryGet(string key, out JsonElement value)
        {
            lock (this) return Values().TryGetValue(key, out value);
        }

        internal void Set(string key, JsonElement value)
        {
            lock (this)
            {
                Values()[key] = value;
                string dir = System.IO.Path.GetDirectoryName(loadedPath);
                if (dir != "") Directory.CreateDirectory(dir);
                File.WriteAllText(loadedPath + ".tmp", JsonSerializer.Serialize(values));
                File.Move(loadedPath + ".tmp", loadedPath, true);
            }
        }
    }
}
