using UnityEngine;

namespace Galnovo
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Depth first, root included; null when no transform in the hierarchy has that name.
        /// </summary>
        public static Transform FindInHierarchy(this Transform root, string name)
        {
            if (root.name == name)
            {
                return root;
            }

            for (int i = 0; i < root.childCount; ++i)
            {
                Transform found = root.GetChild(i).FindInHierarchy(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
