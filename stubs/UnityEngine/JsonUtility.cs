// Stand-in for UnityEngine.JsonUtility written for this build: JSON of the fields Unity would
// serialize (public instance fields and private ones marked [SerializeField], neither readonly nor
// [NonSerialized]) holding numbers, bools, strings, enums, arrays, List<T> and nested
// [Serializable] classes. FromJson builds the object without running a constructor when it has
// no parameterless one, and leaves fields missing from the text at their defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Converts objects to and from JSON by reflection. Write and Read recurse over the same field
    /// list from Fields, base-class fields first, so nested classes map to JSON objects and arrays
    /// and lists map to JSON arrays. A field whose type Supported rejects is skipped both ways.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => Write(obj, obj.GetType()).ToJsonString();

        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Supported(f.FieldType))
                        yield return f;
        }

        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // Like Unity: no dictionaries or other library types, only classes the game marks [Serializable].
        static bool Supported(Type t)
        {
            if (ElementType(t) != null) return Supported(ElementType(t));
            return t.IsPrimitive || t.IsEnum || t == typeof(string)
                || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }

        static JsonNode Write(object value, Type type)
        {
            if (type == typeof(string)) return JsonValue.Create((string)value ?? "");
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
            if (type.IsPrimitive) return JsonSerializer.SerializeToNode(value, type);
            if (ElementType(type) != null)
            {
                var array = new JsonArray();
                if (value != null) foreach (object item in (IEnumerable)value) array.Add(Write(item, ElementType(type)));
                return array;
            }
            // A null nested class becomes JSON null in this stub, whereas Unity writes such a
            // field as an object of default values.
            if (value == null) return null;
            var node = new JsonObject();
            foreach (FieldInfo f in Fields(type)) node[f.Name] = Write(f.GetValue(value), f.FieldType);
            return node;
        }

        static object Read(JsonNode node, Type type)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsEnum) return Enum.ToObject(type, node.Deserialize<long>());
            if (type.IsPrimitive || type == typeof(string)) return node.Deserialize(type);
            Type elementType = ElementType(type);
            if (elementType != null)
            {
                JsonArray items = node.AsArray();
                IList list = type.IsArray ? Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = Read(items[i], elementType);
                    if (type.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            object obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            JsonObject fields = node.AsObject();
            foreach (FieldInfo f in Fields(type))
                if (fields.TryGetPropertyValue(f.Name, out JsonNode value)) f.SetValue(obj, Read(value, f.FieldType));
            return obj;
        }
    }
}
