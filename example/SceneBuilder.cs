using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds a scene's objects from a plain list, in place of the engine's scene file. Each line is
/// "path: Component, Component" ("Canvas/page/btn: Image, Button"); a leading "-" leaves the
/// object inactive, "path#Tag" tags it, "#" starts a comment. Components are found by type name
/// in the game and the engine. Objects are made as prefabs first, so that a script's Awake finds
/// the whole scene, and go into the scene on Load().
/// </summary>
public class SceneBuilder
{
    readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
    readonly List<GameObject> roots = new List<GameObject>();

    public static SceneBuilder Build(string spec)
    {
        var b = new SceneBuilder();
        foreach (string raw in spec.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            bool off = line.StartsWith("-");
            string[] parts = line.TrimStart('-').Split(':');
            string path = parts[0].Trim(), tag = null;
            if (path.Contains("#")) { tag = path.Substring(path.IndexOf('#') + 1); path = path.Substring(0, path.IndexOf('#')); }
            GameObject go = b.Make(path);
            if (tag != null) go.tag = tag;
            if (off) go.SetActive(false);
            if (parts.Length > 1)
                foreach (string c in parts[1].Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
                    if (go.GetComponent(FindType(c)) == null) go.AddComponent(FindType(c));
        }
        return b;
    }

    /// <summary>The object at a path, made (with its parents) if it is not there yet.</summary>
    public GameObject Make(string path)
    {
        if (made.TryGetValue(path, out GameObject go)) return go;
        int cut = path.LastIndexOf('/');
        string name = path.Substring(cut + 1);
        if (cut < 0)
        {
            go = Host.Prefab(name);
            roots.Add(go);
        }
        else
        {
            go = Host.Prefab(name);
            go.transform.SetParent(Make(path.Substring(0, cut)).transform, false);
        }
        if (path.StartsWith("Canvas")) go.AddComponent<RectTransform>();
        made[path] = go;
        return go;
    }

    public GameObject this[string path] => made[path];
    public IEnumerable<GameObject> Roots => roots;
    public T Get<T>(string path) => made[path].GetComponent<T>();

    /// <summary>Puts the objects into the scene: Awake and OnEnable run, Start on the next frame.</summary>
    public SceneBuilder Load()
    {
        Host.Load(roots.ToArray());
        return this;
    }

    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    static Type FindType(string name)
    {
        if (types.TryGetValue(name, out Type t)) return t;
        t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
            .FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
        return types[name] = t ?? throw new ArgumentException("No component type " + name);
    }
}
