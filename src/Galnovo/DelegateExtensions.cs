using System;

namespace Galnovo
{
    public static class DelegateExtensions
    {
        /// <summary>
        /// Adds callback to target, only once when unique is true, or removes it when register is
        /// false.
        /// </summary>
        public static void Register<T>(ref T target, T callback, bool register, bool unique) where T : Delegate
        {
            if (!register)
            {
                target = (T)Delegate.Remove(target, callback);
            }
            else if (!unique || target == null || Array.IndexOf(target.GetInvocationList(), callback) < 0)
            {
                target = (T)Delegate.Combine(target, callback);
            }
        }
    }
}
