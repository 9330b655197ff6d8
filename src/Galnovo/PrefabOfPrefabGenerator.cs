/*
 * Declares an empty MonoBehaviour component with no fields or behavior.
 */
using UnityEngine;

namespace Galnovo
{
    public class PrefabOfPrefabGenerator : MonoBehaviour
    {
    }
}
