using System;
using UnityEngine;

namespace Galnovo
{
    /// <summary>
    /// The intensity of one shake channel.
    /// </summary>
    [Serializable]
    public class ShakeParameters
    {
        [SerializeField]
        private float m_intensity = 0.0f;

        public float Intensity { get { return m_intensity; } }
    }

    /// <summary>
    /// Six channels: 0 to 2 translate on x, y and z; 3 to 5 rotate on x, y and z. A channel whose
    /// parameters are null is off. Every Update the offsets filled by UpdateShake are applied to
    /// the rest pose the transform had when it started.
    /// </summary>
    public abstract class ShakeComponent<T> : MonoBehaviour where T : ShakeParameters
    {
        [SerializeField]
        private T m_translateX = null;
        [SerializeField]
        private T m_translateY = null;
        [SerializeField]
        private T m_translateZ = null;
        [SerializeField]
        private T m_rotateX = null;
        [SerializeField]
        private T m_rotateY = null;
        [SerializeField]
        private T m_rotateZ = null;

        private Vector3 m_restPosition;
        private Quaternion m_restRotation;

        protected T GetParameters(int a_channel)
        {
            switch (a_channel)
            {
                case 0: return m_translateX;
                case 1: return m_translateY;
                case 2: return m_translateZ;
                case 3: return m_rotateX;
                case 4: return m_rotateY;
                case 5: return m_rotateZ;
            }
            return null;
        }

        protected float GetCurrentIntensity(int a_channel)
        {
            return GetParameters(a_channel).Intensity;
        }

        protected abstract void UpdateShake(ref Vector3 a_translation, ref Vector3 a_eulerRotation);

        private void Start()
        {
            m_restPosition = transform.localPosition;
            m_restRotation = transform.localRotation;
        }

        private void Update()
        {
            Vector3 translation = Vector3.zero;
            Vector3 eulerRotation = Vector3.zero;
            UpdateShake(ref translation, ref eulerRotation);
            transform.localPosition = m_restPosition + translation;
            transform.localRotation = m_restRotation * Quaternion.Euler(eulerRotation);
        }
    }
}
