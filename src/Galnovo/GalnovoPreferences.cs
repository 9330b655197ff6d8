using System;
using System.Collections.Generic;

namespace Galnovo
{
    public static class GalnovoPreferences
    {
        /// <summary>
        /// Starts at its default; setting another value calls the state listeners.
        /// </summary>
        public class Preference<T>
        {
            public T Value
            {
                get { return m_value; }
                set
                {
                    if (!EqualityComparer<T>.Default.Equals(m_value, value))
                    {
                        m_value = value;
                        m_stateListeners?.Invoke();
                    }
                }
            }

            public Preference(T defaultValue)
            {
                m_value = defaultValue;
            }

            public void RegisterStateListener(ConsoleCommand.ConsoleVariableStateFunction listener)
            {
                DelegateExtensions.Register<ConsoleCommand.ConsoleVariableStateFunction>(ref m_stateListeners, listener, true, true);
            }

            private T m_value;
            private ConsoleCommand.ConsoleVariableStateFunction m_stateListeners;
        }

        /// <summary>
        /// Sets value and returns true when text names a member of enum T; otherwise value is left
        /// as it is.
        /// </summary>
        public static bool GetEnumValue<T>(string text, ref T value, bool ignoreCase)
        {
            foreach (string name in Enum.GetNames(typeof(T)))
            {
                if (string.Equals(name, text, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                {
                    value = (T)Enum.Parse(typeof(T), name);
                    return true;
                }
            }
            return false;
        }
    }

    public static class GamePreferences
    {
        public static readonly GalnovoPreferences.Preference<bool> PoolManagerCheck = new GalnovoPreferences.Preference<bool>(true);
        public static readonly GalnovoPreferences.Preference<bool> PoolManagerStack = new GalnovoPreferences.Preference<bool>(false);
    }
}
