// Stand-in for the Unity engine's services, written for this build: Time, Input, Application,
// Screen, Debug, Resources, scene loading and the web request, kept by Host.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum KeyCode { A, G, J, L, N, P, S, T, U, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8 }

    public static class Input
    {
        static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

        internal static void SetButton(int button, bool pressed)
        {
            if (held[button] == pressed) return;
            held[button] = pressed;
            if (pressed) down[button] = true; else up[button] = true;
        }
        internal static void PressKey(KeyCode key) => keys.Add(key);
        internal static void EndFrame()
        {
            Array.Clear(down, 0, 3); Array.Clear(up, 0, 3);
            keys.Clear();
        }
        internal static void Clear()
        {
            EndFrame();
            Array.Clear(held, 0, 3);
            mousePosition = Vector3.zero;
        }
    }

    public enum SystemLanguage { Chinese, English }

    public static class Application
    {
        /// <summary>The folder the program runs from holds Assets/StreamingAssets.</summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets");
        /// <summary>Where saved data is kept; a test points it at a folder of its own.</summary>
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BathDemo");
        public static SystemLanguage systemLanguage = SystemLanguage.Chinese;
        public static int targetFrameRate;
        /// <summary>The last address opened (the stand-in has no browser).</summary>
        public static string openedURL;
        public static void OpenURL(string url) => openedURL = url;
    }

    public static class Screen
    {
        public static int width = 1080, height = 1920;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
    }

    public static class Debug
    {
        /// <summary>Set to print the scripts' log lines.</summary>
        public static bool verbose;
        public static void Log(object message) { if (verbose) Console.WriteLine(message); }
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Resources
    {
        /// <summary>What the example or a test registered for the path in Host.Resources, else a
        /// blank placeholder: an empty prefab named by the path.</summary>
        public static Object Load(string path) => Load<Object>(path);
        public static T Load<T>(string path) where T : Object
        {
            if (Host.Resources.TryGetValue(path, out Object o)) return o as T;
            Object blank;
            if (typeof(T) == typeof(Sprite)) blank = new Sprite();
            else if (typeof(T) == typeof(AudioClip)) blank = new AudioClip();
            else blank = Host.Prefab(path);
            blank.name = path;
            Host.Resources[path] = blank;
            return blank as T;
        }
    }

    public sealed class WWW
    {
        public string url { get; }
        public WWW(string url) { this.url = Uri.EscapeUriString(url); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of the frame, as the engine does.</summary>
        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        Uri uri;
        public byte[] data;
        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest { uri = uri };
        /// <summary>Reads a local file (the only kind the scripts ask for).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (uri.IsFile && File.Exists(uri.LocalPath)) data = File.ReadAllBytes(uri.LocalPath);
            return new UnityWebRequestAsyncOperation { isDone = true };
        }
    }
}
