// Stand-in for the Unity engine's built-in components and assets, written for this build. The
// renderer, the audio device and the particle system are not rebuilt: their components keep the
// values the scripts set and read. The camera projects, the colliders answer ray and sphere
// queries, and the Animator keeps its parameters, the state played and its normalized time, and
// sends the events of the state's clip as its time passes them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture2D : Object { }
    public class AudioClip : Object { }

    public class Mesh : Object
    {
        /// <summary>The mesh's extent in its object's space (the stand-in keeps no triangles).</summary>
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string property, float value) => floats[property] = value;
    }

    public class AnimationCurve
    {
        readonly List<(float t, float v)> keys = new List<(float, float)>();
        public float Evaluate(float time)
        {
            if (keys.Count == 0) return time;
            if (time <= keys[0].t) return keys[0].v;
            for (int i = 1; i < keys.Count; i++)
                if (time <= keys[i].t)
                    return keys[i - 1].v + (keys[i].v - keys[i - 1].v) * (time - keys[i - 1].t) / (keys[i].t - keys[i - 1].t);
            return keys[keys.Count - 1].v;
        }
    }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh = new Mesh();
        /// <summary>Copies the current pose into the mesh (the stand-in's pose is its bounds).</summary>
        public void BakeMesh(Mesh mesh) => mesh.bounds = sharedMesh.bounds;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component { public string text = ""; }

    public class Light : Behaviour { public float intensity = 1f; }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public float planeDistance = 100f;
        public Camera worldCamera;
    }

    public class CanvasGroup : Component { public float alpha = 1f; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute;
        public float volume = 1f, pitch = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        bool loop = true;
        float simulationSpeed = 1f;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, centerOfMass;
        public bool isKinematic, useGravity = true;
    }

    // ---- animation ----

    public class AnimationClip : Object
    {
        public float length = 1f;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    /// <summary>A clip's event: the message sent to the scripts on the Animator's object when the
    /// clip's time passes its time (seconds).</summary>
    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController = new RuntimeAnimatorController();
        public float speed = 1f;
        /// <summary>The state played (by Play, or the last trigger set) and its normalized time.</summary>
        public string state = "";
        public float normalizedTime;
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public readonly List<string> triggers = new List<string>();

        /// <summary>A controller given its clips has no state of another name: such a trigger is
        /// kept but takes no transition. A controller given none takes every trigger.</summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
            AnimationClip[] clips = runtimeAnimatorController?.animationClips;
            if (clips != null && clips.Length > 0 && !clips.Any(c => c != null && c.name == name)) return;
            state = name; normalizedTime = 0;
        }
        public void SetBool(string name, bool value) => bools[name] = value;
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; this.normalizedTime = normalizedTime; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { normalizedTime = normalizedTime };

        internal void Advance(float dt)
        {
            AnimationClip clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == state);
            float length = clip != null && clip.length > 0 ? clip.length : 1f;
            float from = normalizedTime * length;
            normalizedTime += dt * speed / length;
            if (clip == null) return;
            string playing = state;
            foreach (AnimationEvent e in clip.events.Where(e => e.time >= from && e.time < normalizedTime * length).OrderBy(e => e.time).ToList())
                if (state == playing) Host.SendToObject(gameObject, e.functionName);
        }
    }

    // ---- camera and physics ----

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Host.AllSceneObjects().Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float Focal => Screen.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 local = new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, Focal);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (Math.Abs(l.z) < 1e-6f) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            return new Vector3(Screen.width / 2f + l.x * Focal / l.z, Screen.height / 2f + l.y * Focal / l.z, l.z);
        }
    }

    public class Collider : Component
    {
        /// <summary>Every collider made; the physics queries look among these (those of active
        /// objects in the scene) rather than walk every object.</summary>
        internal static readonly List<Collider> made = new List<Collider>();
        static Collider() { Host.Resetting += made.Clear; }
        public Collider() { made.Add(this); }
        public bool enabled = true, isTrigger;
        /// <summary>The box in the object's space that the collider fills.</summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        /// <summary>The world box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds b = LocalBounds;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                Vector3 position = transform.position, scale = transform.lossyScale;
                Quaternion rotation = transform.rotation;
                for (int i = 0; i < 8; i++)
                {
                    // transform.TransformPoint, its transform read once for the eight corners
                    Vector3 p = position + rotation * Vector3.Scale(scale, b.center + Vector3.Scale(b.size / 2, new Vector3(i % 2 * 2 - 1, i / 2 % 2 * 2 - 1, i / 4 * 2 - 1)));
                    for (int k = 0; k < 3; k++) { min[k] = Math.Min(min[k], p[k]); max[k] = Math.Max(max[k], p[k]); }
                }
                return new Bounds((min + max) / 2, max - min);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    /// <summary>A mesh collider answers queries by its mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds LocalBounds => sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.zero);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        const int DefaultRaycastLayers = ~(1 << 2);

        // The colliders on each queried set of layers, kept while the frame and the colliders made
        // stay the same (the game sets no layer at run time): a hair's many casts a frame.
        static (int frame, int made) kept = (-1, -1);
        static readonly Dictionary<int, List<Collider>> onLayers = new Dictionary<int, List<Collider>>();
        static Physics() { Host.Resetting += () => kept = (-1, -1); }

        static IEnumerable<Collider> Colliders(int mask)
        {
            if (kept != (Time.frameCount, Collider.made.Count))
            {
                Collider.made.RemoveAll(c => c.destroyed);
                onLayers.Clear();
                kept = (Time.frameCount, Collider.made.Count);
            }
            if (!onLayers.TryGetValue(mask, out List<Collider> list))
                onLayers[mask] = list = Collider.made.Where(c => (mask & (1 << c.gameObject.layer)) != 0).ToList();
            return list.Where(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy).ToList();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);

        /// <summary>The nearest hit of the ray on a collider's box (in the collider's space).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders(layerMask))
            {
                Transform t = c.transform;
                Bounds b = c.LocalBounds;
                Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                if (!Slab(o, d, b, out float enter, out int axis, out float sign)) continue;
                Vector3 worldPoint = t.TransformPoint(o + d * enter);
                float dist = Vector3.Distance(ray.origin, worldPoint);
                if (dist > best) continue;
                Vector3 n = Vector3.zero;
                n[axis] = sign;
                best = dist;
                found = true;
                hitInfo = new RaycastHit { point = worldPoint, normal = (t.rotation * n).normalized, distance = dist, collider = c };
            }
            return found;
        }

        static bool Slab(Vector3 o, Vector3 d, Bounds b, out float enter, out int axis, out float sign)
        {
            float tmin = 0, tmax = float.MaxValue;
            axis = 0; sign = -1; enter = 0;
            for (int i = 0; i < 3; i++)
            {
                float min = b.center[i] - b.size[i] / 2, max = b.center[i] + b.size[i] / 2;
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min || o[i] > max) return false;
                    continue;
                }
                float t1 = (min - o[i]) / d[i], t2 = (max - o[i]) / d[i];
                float s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            enter = tmin;
            return true;
        }

        /// <summary>Colliders whose box comes within radius of the point.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) => Colliders(~0).Where(c => Near(c, position, radius)).ToArray();
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => Colliders(layerMask).Any(c => Near(c, position, radius));

        static bool Near(Collider c, Vector3 p, float radius)
        {
            Bounds b = c.LocalBounds;
            Vector3 l = c.transform.InverseTransformPoint(p), q = l;
            for (int i = 0; i < 3; i++) q[i] = Mathf.Clamp(l[i], b.center[i] - b.size[i] / 2, b.center[i] + b.size[i] / 2);
            return Vector3.Distance(c.transform.TransformPoint(q), p) <= radius;
        }
    }
}
