using UnityEngine;

namespace Galnovo
{
    /// <summary>
    /// Instance is the live component of type T: set when it awakes, cleared when it is destroyed.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get { return s_instance; } }

        private static T s_instance = null;

        protected virtual void Awake()
        {
            s_instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
