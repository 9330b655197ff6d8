/*
 * ScriptableObject asset naming a bone, resolved to a Transform by searching a given root's
 * hierarchy for that name.
 */
using UnityEngine;

namespace Galnovo
{
    [CreateAssetMenu(menuName = "Game/Animation/Bone")]
    public class Bone : ScriptableObject
    {
        public string Name { get { return m_name; } }

        public Transform GetTransform(Transform root)
        {
            return root.FindInHierarchy(m_name);
        }

        [SerializeField]
        private string m_name;
    }
}
