// Stand-in for the Unity engine's object model, written for this build: UnityEngine.Object with
// the engine's null semantics (a destroyed object compares equal to null), Instantiate that
// clones a whole hierarchy, Destroy at the end of the frame, and the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName;
        public virtual string name { get => objName; set => objName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives the name alone, while the engine's ToString adds the type name in parentheses
        /// after the name.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            Host.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            Host.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Host.AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is T t) return t;
            }
            return null;
        }

        /// <summary>Every active object's component of the type (the example prints the points
        /// done; the tests count guests and cars).</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.AllSceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Instantiate(original, parent, false);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        /// <summary>
        /// worldPositionStays is ignored in this stub. In the engine, true keeps the copy's world
        /// position under the new parent, and false places it relative to that parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // An object outside any hierarchy gets a shallow copy here that keeps the original's
            // name and shares its lists and arrays, while the engine copies serialized fields into
            // new containers and adds "(Clone)" to the name.
            if (srcGo == null) return (T)original.MemberwiseClone();
            GameObject copy = Cloner.Clone(srcGo, parent);
            if (original is GameObject) return copy as T;
            int index = srcGo.components.IndexOf((Component)(Object)original);
            return copy.components[index] as T;
        }

        /// <summary>Copies a hierarchy with its components' serialized fields; references into the
        /// original hierarchy are pointed into the copy.</summary>
        static class Cloner
        {
            public static GameObject Clone(GameObject src, Transform parent)
            {
                var map = new Dictionary<Object, Object>();
                var pairs = new List<(Component, Component)>();
                GameObject root = CopyTree(src, parent, map, pairs);
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
                root.name = src.name + "(Clone)";
                if (parent != null) root.transform.SetParentInternal(parent);
                else Host.AddRoot(root);
                if (root.activeInHierarchy) Host.Activate(root);
                return root;
            }

            static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
            {
                GameObject go = GameObject.CreateDetached(src.name, src.transform is RectTransform);
                go.activeSelfField = src.activeSelfField;
                go.tag = src.tag;
                go.layer = src.layer;
                map[src] = go;
                map[src.transform] = go.transform;
                pairs.Add((src.transform, go.transform));
                foreach (Component c in src.components)
                {
                    if (c is Transform) continue;
                    Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.AttachDetached(n);
                    map[c] = n;
                    pairs.Add((c, n));
                }
                foreach (Transform child in src.transform.children.ToList())
                {
                    GameObject cc = CopyTree(child.gameObject, go.transform, map, pairs);
                    cc.transform.parentField = go.transform;
                    go.transform.children.Add(cc.transform);
                }
                return go;
            }

            static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
            {
                for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NoCloneAttribute)) || f.IsNotSerialized) continue;
                        if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }

            static object Remap(object v, Dictionary<Object, Object> map)
            {
                // Each Material found is copied once per Instantiate call and shared through the
                // map, while the engine's copies keep referring to the same material asset as the
                // original.
                if (v is Material mat && !map.ContainsKey(mat)) return map[mat] = (Material)mat.MemberwiseClone();
                if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
                if (v is Events.UnityEventBase ev)
                {
                    var copy = (Events.UnityEventBase)Activator.CreateInstance(v.GetType());
                    copy.listeners.AddRange(ev.listeners);
                    return copy;
                }
                if (v is IDictionary dict)
                {
                    IDictionary d = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in dict) d[e.Key] = e.Value;
                    return d;
                }
                if (v is Array arr && !arr.GetType().GetElementType().IsPrimitive)
                {
                    Array a = (Array)arr.Clone();
                    for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
                    return a;
                }
                if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in list) l.Add(Remap(e, map));
                    return l;
                }
                return v;
            }
        }
    }

    /// <summary>Marks an engine field that Instantiate must not copy.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class NoCloneAttribute : Attribute { }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class CreateAssetMenuAttribute : Attribute { }

    public class ScriptableObject : Object { }
}
