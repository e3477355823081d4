// Stand-in for the Unity engine's Behaviour and MonoBehaviour, written for this build: enabled
// state, coroutines (started and stopped by reference or by method name) and Invoke by name.
// The engine's messages (Awake, Start, Update, ...) are sent by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        [NoClone] internal bool awoken, started, enabledCalled;
        bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                if (this is MonoBehaviour m && gameObject != null && gameObject.activeInHierarchy && awoken)
                {
                    if (value) Host.SendEnable(m);
                    else Host.SendDisable(m);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy) return Inactive();
            return Host.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Host.FindMethod(GetType(), methodName);
            if (m == null) throw new MissingMethodException(GetType().Name, methodName);
            if (!gameObject.activeInHierarchy) return Inactive();
            return Host.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        /// <summary>The engine logs an error and starts nothing on an inactive object; the caller goes on.</summary>
        Coroutine Inactive()
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopCoroutine(string methodName) => Host.StopCoroutines(this, methodName);
        public void StopAllCoroutines() => Host.StopCoroutines(this, (string)null);

        public void Invoke(string methodName, float time) => Host.Invoke(this, methodName, time);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal string methodName;
        internal object waitFor;
        internal float waitUntilTime;
        internal int yieldFrame;
        internal bool stopped, done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Derives from YieldInstruction in this stub, while the engine's WaitForSecondsRealtime
    /// derives from CustomYieldInstruction.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Derives from YieldInstruction in this stub, while the engine's WaitUntil derives from
    /// CustomYieldInstruction.
    /// </summary>
    public sealed class WaitUntil : YieldInstruction
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
