/*
 * A serializable GameObject pointer that exposes its inherited resource as Prefab.
 */
using UnityEngine;

namespace Galnovo
{
    [System.Serializable]
    public class PrefabPointer : ResourcePointerGeneric<GameObject>
    {
        public GameObject Prefab { get { return Resource; } }
    }
}
