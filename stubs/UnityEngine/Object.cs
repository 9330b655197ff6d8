// Stands in for the Unity engine: objects, game objects, components and scripts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model. Game objects keep a component list that starts with their
    /// transform and add themselves to Engine.s_objects when created; they are cloned by shallow
    /// member copies and destroyed by setting a flag.
    /// </summary>
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// As in Unity, a destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// A game object is cloned with its components and children, keeping its local pose under
        /// parent; a component clones its game object and gives back its own copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is Component component)
            {
                GameObject clone = (GameObject)Instantiate(component.gameObject, parent);
                return (T)(Object)clone.m_components[component.gameObject.m_components.IndexOf(component)];
            }
            if (original is GameObject gameObject)
            {
                List<Component> clones = new List<Component>();
                GameObject clone = Clone(gameObject, parent, clones);
                clone.name = gameObject.name + "(Clone)";
                foreach (Component c in clones)
                {
                    Engine.Send(c, "Awake");
                }
                return (T)(Object)clone;
            }
            T copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject Clone(GameObject original, Transform parent, List<Component> clones)
        {
            GameObject clone = new GameObject(original.name);
            clone.layer = original.layer;
            clone.tag = original.tag;
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clone.transform.localScale = original.transform.localScale;
            foreach (Component c in original.m_components)
            {
                if (!(c is Transform))
                {
                    // Fields are copied shallowly, so arrays, lists and references to other
                    // objects in the cloned hierarchy stay shared with the original. Unity instead
                    // copies serialized data and points in-hierarchy references at the clones.
                    Component copy = (Component)c.MemberwiseClone();
                    copy.m_gameObject = clone;
                    if (copy is MonoBehaviour behaviour)
                    {
                        behaviour.m_started = false;
                    }
                    clone.m_components.Add(copy);
                    clones.Add(copy);
                }
            }
            for (int i = 0; i < original.transform.childCount; i++)
            {
                Clone(original.transform.GetChild(i).gameObject, clone.transform, clones);
            }
            return clone;
        }

        /// <summary>
        /// Runs OnDestroy on the scripts of a game object, its children first, and takes them out
        /// of the scene.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                while (gameObject.transform.childCount > 0)
                {
                    DestroyImmediate(gameObject.transform.GetChild(gameObject.transform.childCount - 1).gameObject);
                }
                foreach (Component c in gameObject.m_components.ToArray())
                {
                    DestroyImmediate(c);
                }
                gameObject.transform.SetParent(null, false);
                Engine.s_objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                Engine.StopCoroutines(component);
                if (component is MonoBehaviour)
                {
                    // Only OnDestroy is sent, unlike Unity, which first calls OnDisable on an
                    // enabled script being destroyed.
                    Engine.Send(component, "OnDestroy");
                }
                if (!(component is Transform))
                {
                    component.gameObject.m_components.Remove(component);
                }
            }
            obj.m_destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; private set; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted, unlike Unity, which throws for a tag not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.m_gameObject = this;
            m_components.Add(transform);
            Engine.s_objects.Add(this);
        }

        /// <summary>
        /// Awake runs at once, as in Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.m_gameObject = this;
            m_components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public Transform transform => m_gameObject.transform;

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain flag here: setting it sends no OnEnable or OnDisable, as Unity does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutine(routine);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Creates the instance without sending Awake or OnEnable, which Unity calls on a new
            // ScriptableObject.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal Coroutine m_waitFor;
        internal bool m_nested;
        internal bool m_done;
        internal int m_lastFrame;
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public sealed class LightmapData
    {
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }
}
