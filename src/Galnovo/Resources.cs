/*
 * Serializable building blocks for referencing Unity assets: a GUID string wrapper with value
 * equality, a serialized asset reference, and a holder that clones its asset once under a parent.
 */
using System;
using UnityEngine;
using Galnovo;

namespace Galnovo
{
    [Serializable]
    public class ResourceGuid : IEquatable<ResourceGuid>
    {
        [SerializeField]
        private string m_value = null;

        public string Value { get { return m_value; } }

        /// <summary>
        /// A null other throws NullReferenceException when its Value is read.
        /// </summary>
        public void CopyFrom(ResourceGuid other)
        {
            m_value = other.Value;
        }

        public bool Equals(ResourceGuid other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares the strings by value, so two GUIDs whose values are both null are equal.
            return string.Equals(m_value, other.m_value);
        }

        public override bool Equals(object other)
        {
            return Equals(other as ResourceGuid);
        }

        public override int GetHashCode()
        {
            return Math.GenerateHashCode(m_value);
        }
    }

    public interface IResourceInstance
    {
        void Instantiate(Transform parent);
    }

    [Serializable]
    public class ResourcePointerGeneric<T> where T : UnityEngine.Object
    {
        [SerializeField]
        private T m_resource = null;

        public T Resource { get { return m_resource; } }
    }

    [Serializable]
    public class ResourceInstance<T> : IResourceInstance where T : UnityEngine.Object
    {
        [SerializeField]
        private T m_resource = default(T);

        /// <summary>
        /// Has no SerializeField attribute, so Unity does not save the clone; it exists only at run
        /// time.
        /// </summary>
        private T m_instance = null;

        public T Instance { get { return m_instance; } }


        public void Instantiate(Transform parent)
        {
            // Because T is a UnityEngine.Object, this == uses Unity's operator, so a destroyed
            // clone counts as null and a later call makes a new one.
            if (m_instance == null)
            {
                m_instance = UnityEngine.Object.Instantiate(m_resource, parent);
            }
        }
    }
}
