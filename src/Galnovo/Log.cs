using UnityEngine;

namespace Galnovo
{
    public static class Log
    {
        public static void Error(string message)
        {
            Debug.LogError(message);
        }
    }
}
