// Stand-in for the Unity engine, which cannot run here: a plain replacement with only the members
// the achievement scripts and the example call, so that the scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        /// <summary>
        /// Runs the routine at once up to its first yield, as the engine does.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            Time.running.Add(coroutine);
            Time.Resume(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            Time.running.Remove(coroutine);
        }
    }

    public class Coroutine
    {
        internal readonly IEnumerator routine;
        internal double resumeAt;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Game time, moved on by the host's frame loop.
    /// </summary>
    public static class Time
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        static double now;

        /// <summary>
        /// Moves game time on and resumes, once, each running coroutine whose wait has run out.
        /// </summary>
        public static void Advance(float seconds)
        {
            now += seconds;
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (running.Contains(coroutine) && coroutine.resumeAt <= now)
                {
                    Resume(coroutine);
                }
            }
        }

        internal static void Resume(Coroutine coroutine)
        {
            if (coroutine.routine.MoveNext())
            {
                WaitForSeconds wait = coroutine.routine.Current as WaitForSeconds;
                coroutine.resumeAt = now + (wait != null ? wait.seconds : 0);
            }
            else
            {
                running.Remove(coroutine);
            }
        }
    }

    public class GameObject
    {
        public GameObject(string name)
        {
        }

        /// <summary>
        /// Creates the component and calls its Awake, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null)
            {
                awake.Invoke(component, null);
            }
            return component;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>
    /// Kept in memory for the life of the process.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void Save()
        {
        }
    }
}
