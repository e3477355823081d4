// Stand-in for the Unity engine's player loop, written for this build. The engine itself is not
// rebuilt: Host is the small driver that the example and the tests use in its place. It keeps the
// scene's objects, sends the engine's messages (Awake, OnEnable, Start, Update, FixedUpdate,
// LateUpdate, OnDisable, OnDestroy) as Unity does, runs coroutines and Invoke, destroys objects at
// the end of the frame, switches scenes, and plays the player's input and the physics messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static List<Action> later = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static float fixedAccumulator;
        static GameObject pressed;
        static List<(Collider a, Collider b)> touching = new List<(Collider, Collider)>();

        /// <summary>Builders of each scene's objects, run when the scene is loaded (the engine
        /// would load them from the scene file).</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        /// <summary>Assets that Resources.Load returns by path.</summary>
        public static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>();
        /// <summary>Exceptions thrown by the game's scripts; the engine logs them and goes on.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static string ActiveScene { get; private set; } = "";
        /// <summary>Raised once a frame after Update and the coroutines (tweens advance here).</summary>
        public static event Action Ticked;
        /// <summary>Raised by Reset, so that the outside assets' stand-ins clear their state.</summary>
        public static event Action Resetting;

        /// <summary>Runs an action at the start of the next frame.</summary>
        public static void Later(Action action) => later.Add(action);

        /// <summary>Empties the world: every object, time, input, pending work and the gravity set.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToList()) MarkDestroyed(go);
            roots.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); pendingStart.Clear(); later.Clear();
            Scenes.Clear(); Resources.Clear(); Errors.Clear();
            pendingScene = null; ActiveScene = ""; fixedAccumulator = 0; pressed = null; touching.Clear();
            Time.ResetClock();
            Input.Clear();
            Physics.gravity = new Vector3(0, -9.81f, 0);
            Resetting?.Invoke();
        }

        /// <summary>Loads a scene at once: its builder makes the objects.</summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in roots.Where(r => !r.dontDestroy).ToList()) DestroyNow(go);
            ActiveScene = name;
            if (Scenes.TryGetValue(name, out Action build)) build();
        }
        internal static void RequestScene(string name) => pendingScene = name;

        // ---- the frame loop ----

        /// <summary>Plays frames of the given length for the given seconds.</summary>
        public static void Run(float seconds, float frame = 0.1f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += frame) Step(Math.Min(frame, seconds - t));
        }

        /// <summary>Plays one frame of dt seconds of real time.</summary>
        public static void Step(float dt = 1f / 30f)
        {
            Time.Advance(dt);
            List<Action> now = later;
            later = new List<Action>();
            foreach (Action a in now) Guard(a);

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                foreach (MonoBehaviour m in Running()) Send(m, "FixedUpdate");
            }
            RunStarts();
            SendMouse();
            foreach (MonoBehaviour m in Running()) Send(m, "Update");
            MoveBodies();
            SendTriggers();
            ResumeCoroutines(false);
            foreach (var inv in invokes.Where(i => i.due <= Time.time + 1e-5f).ToList())
            {
                invokes.Remove(inv);
                if (inv.owner != null) Send(inv.owner, inv.method);
            }
            Guard(() => Ticked?.Invoke());
            foreach (Animator a in ActiveSceneObjects().SelectMany(g => g.components.OfType<Animator>()).ToList())
                if (a.enabled) a.Advance(Time.deltaTime);
            foreach (MonoBehaviour m in Running()) Send(m, "LateUpdate");
            ResumeCoroutines(true);
            foreach (var d in destroys.Where(d => d.due <= Time.time + 1e-5f).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                LoadScene(s);
            }
            Input.EndFrame();
        }

        static void RunStarts()
        {
            foreach (Behaviour b in pendingStart.ToList())
            {
                if (b.destroyed) { pendingStart.Remove(b); continue; }
                if (!b.enabled || !b.gameObject.activeInHierarchy) continue;
                pendingStart.Remove(b);
                b.started = true;
                object r = Send((MonoBehaviour)b, "Start");
                if (r is IEnumerator e) StartCoroutine((MonoBehaviour)b, e, null);
            }
        }

        static List<MonoBehaviour> Running() => ActiveSceneObjects()
            .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.enabled && m.started).ToList();

        // ---- objects ----

        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);
        internal static IEnumerable<GameObject> Roots() => roots.ToList();
        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject r in roots) Walk(r, list);
            return list;
        }
        /// <summary>The active ones (activeInHierarchy), found without entering inactive branches.</summary>
        internal static IEnumerable<GameObject> ActiveSceneObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject r in roots) if (!r.isAsset) Walk(r, list, true);
            return list;
        }
        static void Walk(GameObject go, List<GameObject> list, bool activeOnly = false)
        {
            if (activeOnly && (go.destroyed || !go.activeSelfField)) return;
            list.Add(go);
            foreach (Transform c in go.transform.children) Walk(c.gameObject, list, activeOnly);
        }
        static List<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            var list = new List<GameObject>();
            void Add(GameObject g)
            {
                if (activeOnly && !g.activeSelfField) return;
                list.Add(g);
                foreach (Transform c in g.transform.children.ToList()) Add(c.gameObject);
            }
            Add(go);
            return list;
        }

        /// <summary>Makes a prefab: an object outside every scene whose scripts do not run until
        /// it is instantiated.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = GameObject.CreateDetached(name, false);
            go.isAsset = true;
            return go;
        }

        /// <summary>Puts built objects into the scene as a scene file's load does: all of them
        /// are in place before the first Awake is sent.</summary>
        public static void Load(params GameObject[] built)
        {
            foreach (GameObject go in built)
            {
                foreach (GameObject g in Subtree(go, false)) g.isAsset = false;
                AddRoot(go);
            }
            foreach (GameObject go in built) if (go.activeInHierarchy) Activate(go);
        }

        /// <summary>Sends Awake and OnEnable to a component of an active object.</summary>
        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || b.awoken) return;
            b.awoken = true;
            if (!(c is MonoBehaviour m)) return;
            Send(m, "Awake");
            if (m.destroyed) return;
            pendingStart.Add(m);
            if (m.enabled && m.gameObject.activeInHierarchy) SendEnable(m);
        }

        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in Subtree(go, true))
                foreach (Component c in g.components.ToList())
                {
                    if (!g.activeInHierarchy) break;
                    if (c is Behaviour b && !b.awoken) Awaken(c);
                    else if (c is MonoBehaviour m && m.enabled && !m.enabledCalled) SendEnable(m);
                }
        }

        internal static void Deactivate(GameObject go)
        {
            // The object itself is already marked inactive: walk it and its active children.
            foreach (GameObject g in go.transform.children.SelectMany(c => Subtree(c.gameObject, true)).Prepend(go))
                foreach (Component c in g.components.ToList())
                    if (c is MonoBehaviour m)
                    {
                        if (m.enabledCalled) SendDisable(m);
                        foreach (Coroutine co in coroutines.Where(x => x.owner == m)) co.stopped = true;
                    }
        }

        internal static void SendEnable(MonoBehaviour m) { m.enabledCalled = true; Send(m, "OnEnable"); if (!m.started && !pendingStart.Contains(m)) pendingStart.Add(m); }
        internal static void SendDisable(MonoBehaviour m) { m.enabledCalled = false; Send(m, "OnDisable"); }

        internal static void ScheduleDestroy(Object obj, float t) => destroys.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (GameObject g in Subtree(go, false))
                    foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
                        if (m.awoken) Send(m, "OnDestroy");
                Transform p = go.transform.parentField;
                if (p != null) p.children.Remove(go.transform);
                else roots.Remove(go);
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                if (c is MonoBehaviour m)
                {
                    if (m.enabledCalled) SendDisable(m);
                    if (m.awoken) Send(m, "OnDestroy");
                }
                c.gameObject?.RemoveComponent(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (GameObject g in Subtree(go, false))
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out MethodInfo m)) return m;
            for (Type k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.IsGenericMethod);
            methods[(t, name)] = m;
            return m;
        }

        /// <summary>Calls a message method if the script has one, as the engine does; an exception
        /// is kept in Errors and printed, and the frame goes on.</summary>
        internal static object Send(MonoBehaviour target, string message, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m == null) return null;
            object[] a = m.GetParameters().Length == 0 ? null : args;
            try
            {
                object r = m.Invoke(target, a);
                if (r is IEnumerator e && message != "Start" && target.gameObject.activeInHierarchy) StartCoroutine(target, e, null);
                return r;
            }
            catch (TargetInvocationException ex) { Fail(ex.InnerException); return null; }
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception ex) { Fail(ex); }
        }

        static void Fail(Exception ex)
        {
            Errors.Add(ex);
            Console.Error.WriteLine("[script error] " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace?.Split('\n').FirstOrDefault());
        }

        /// <summary>Sends a message to the scripts of an active object; physics messages reach
        /// disabled scripts too, as in the engine.</summary>
        internal static void SendToObject(GameObject go, string message, params object[] args)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToList())
                if (m.enabled || message.StartsWith("OnTrigger")) Send(m, message, args);
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { owner = owner, methodName = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && (name == null || c.methodName == name))) c.stopped = true;
        }

        static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0 && !c.stopped)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Fail(ex); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitFor = y;
                c.waitUntilTime = y is WaitForSeconds w ? Time.time + w.seconds
                    : y is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.seconds : 0;
                c.yieldFrame = Time.frameCount;
                return;
            }
            c.done = true;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.stopped || c.done || c.owner == null || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    continue;
                }
                if ((c.waitFor is WaitForEndOfFrame) != endOfFrame) continue;
                if (!endOfFrame && c.yieldFrame >= Time.frameCount) continue;
                bool ready = c.waitFor switch
                {
                    WaitForSeconds _ => Time.time >= c.waitUntilTime - 1e-5f,
                    WaitForSecondsRealtime _ => Time.realtimeSinceStartup >= c.waitUntilTime - 1e-5f,
                    WaitUntil u => u.predicate(),
                    Coroutine other => other.done,
                    AsyncOperation op => op.isDone,
                    _ => true
                };
                if (ready) Advance(c);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.time + time));

        // ---- the player's input and the physics messages ----

        /// <summary>Moves the pointer (screen pixels).</summary>
        public static void Pointer(Vector3 position) => Input.mousePosition = position;
        /// <summary>Presses or releases a mouse button (a touch is button 0) for the next frame.</summary>
        public static void Mouse(int button, bool down) => Input.SetButton(button, down);
        /// <summary>Presses a key for the next frame.</summary>
        public static void Key(KeyCode key) => Input.PressKey(key);
        /// <summary>Sends OnMouseDown to the object whose collider the pointer is over (a ray from
        /// the main camera) when button 0 goes down, and OnMouseUp to that same object when it is
        /// released, as the engine does.</summary>
        static void SendMouse()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Camera camera = Camera.main;
                pressed = camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.MaxValue)
                    ? hit.collider.gameObject : null;
                SendToObject(pressed, "OnMouseDown");
            }
            if (Input.GetMouseButtonUp(0) && pressed != null)
            {
                GameObject go = pressed;
                pressed = null;
                SendToObject(go, "OnMouseUp");
            }
        }

        /// <summary>Moves each rigidbody that is not kinematic by its velocity, gravity added.</summary>
        static void MoveBodies()
        {
            foreach (Rigidbody r in ActiveSceneObjects().SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                if (r.isKinematic) continue;
                if (r.useGravity) r.velocity += Physics.gravity * Time.deltaTime;
                r.transform.position += r.velocity * Time.deltaTime;
            }
        }

        /// <summary>The physics engine's trigger messages: two enabled colliders of active objects
        /// whose boxes overlap, one a trigger and one of them with a rigidbody (on the object or
        /// a parent), get OnTriggerEnter on the first frame, OnTriggerStay while they overlap and
        /// OnTriggerExit when they part or one is gone, both of them.</summary>
        static void SendTriggers()
        {
            Rigidbody Body(Transform t) => t == null ? null : t.GetComponent<Rigidbody>() ?? Body(t.parent);
            var all = ActiveSceneObjects().SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.enabled).Select(c => (c, body: Body(c.transform), box: c.bounds)).ToList();
            var now = new List<(Collider a, Collider b)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = 0; j < all.Count && all[i].body != null; j++)
                {
                    var (a, b) = (all[i], all[j]);
                    if ((b.body == null || j > i) && (a.c.isTrigger || b.c.isTrigger) && a.body != b.body
                        && a.c.gameObject != b.c.gameObject && Overlap(a.box, b.box))
                        now.Add((a.c, b.c));
                }
            foreach (var p in touching.Where(p => !now.Contains(p) && !now.Contains((p.b, p.a))).ToList())
                Trigger("Exit", p.a, p.b);
            var before = touching;
            touching = now;
            foreach (var p in now) Trigger(before.Contains(p) || before.Contains((p.b, p.a)) ? "Stay" : "Enter", p.a, p.b);
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            for (int k = 0; k < 3; k++)
                if (Math.Abs(a.center[k] - b.center[k]) > (a.size[k] + b.size[k]) / 2) return false;
            return true;
        }

        static void Trigger(string phase, Collider a, Collider b)
        {
            SendToObject(a.gameObject, "OnTrigger" + phase, b);
            SendToObject(b.gameObject, "OnTrigger" + phase, a);
        }
        public static void ApplicationPause(bool paused)
        {
            foreach (GameObject g in AllSceneObjects()) SendToObject(g, "OnApplicationPause", paused);
        }
        public static void ApplicationQuit()
        {
            foreach (GameObject g in AllSceneObjects()) SendToObject(g, "OnApplicationQuit");
        }
        /// <summary>Clicks a button as a player's tap would: only an active, interactable one.</summary>
        public static bool Click(UI.Button button)
        {
            if (button == null || !button.gameObject.activeInHierarchy || !button.interactable || !button.enabled) return false;
            Guard(() => button.onClick.Invoke());
            return true;
        }
        /// <summary>Clicks the button at a path of names "Root/child/button".</summary>
        public static bool Click(string path)
        {
            GameObject go = GameObject.Find(path);
            return go != null && Click(go.GetComponent<UI.Button>());
        }
    }
}
