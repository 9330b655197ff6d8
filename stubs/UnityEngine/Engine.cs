// Stands in for the Unity engine: the player loop that starts the game and runs its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Not a Unity class: RunStart and RunFrame play the engine's part for the host and the tests.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly HashSet<Assembly> s_started = new HashSet<Assembly>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private static int s_frame;

        internal static IEnumerable<GameObject> LiveObjects => s_objects;

        /// <summary>
        /// Runs each [RuntimeInitializeOnLoadMethod] static method of the game assembly, once.
        /// </summary>
        public static void RunStart(Assembly gameAssembly)
        {
            if (!s_started.Add(gameAssembly))
            {
                return;
            }
            foreach (Type type in gameAssembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                    {
                        method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// One frame: Start on scripts not yet started, Update on every enabled script, then the
        /// coroutines.
        /// </summary>
        public static void RunFrame()
        {
            s_frame++;
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in s_objects)
            {
                behaviours.AddRange(gameObject.GetComponents<MonoBehaviour>());
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabled && !behaviour.m_started && !behaviour.m_destroyed)
                {
                    behaviour.m_started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabled && behaviour.m_started && !behaviour.m_destroyed)
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (!coroutine.m_done && coroutine.m_lastFrame != s_frame && (coroutine.m_waitFor == null || coroutine.m_waitFor.m_done))
                {
                    Step(coroutine);
                }
            }
        }

        /// <summary>
        /// Destroys every object of the scene.
        /// </summary>
        public static void ClearScene()
        {
            foreach (GameObject gameObject in s_objects.ToArray())
            {
                if (gameObject.transform.parent == null)
                {
                    Object.DestroyImmediate(gameObject);
                }
            }
        }

        /// <summary>
        /// Calls the message method of that name, whatever its access, base classes included.
        /// </summary>
        internal static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_messages[(type, message)] = method;
            }
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            coroutine.m_done = true;
            s_coroutines.Remove(coroutine);
            if (coroutine.m_nested && coroutine.m_waitFor != null)
            {
                StopCoroutine(coroutine.m_waitFor);
            }
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (coroutine.m_owner == (object)owner)
                {
                    StopCoroutine(coroutine);
                }
            }
        }

        /// <summary>
        /// Runs the routine to its next yield: null waits a frame, an IEnumerator or a Coroutine
        /// waits until that one ends.
        /// </summary>
        private static void Step(Coroutine coroutine)
        {
            coroutine.m_lastFrame = s_frame;
            if (!coroutine.m_routine.MoveNext())
            {
                coroutine.m_done = true;
                s_coroutines.Remove(coroutine);
                return;
            }
            object current = coroutine.m_routine.Current;
            coroutine.m_nested = current is IEnumerator;
            coroutine.m_waitFor = current is IEnumerator nested ? StartCoroutine(coroutine.m_owner, nested) : current as Coroutine;
        }
    }
}
