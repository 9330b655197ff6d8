/*
 * Implements a text console that runs named commands and reads or sets typed variables, and writes
 * its output to the Unity debug log. ExecuteLine splits a line into Parameters and looks up the
 * first word as a command, then as a variable, case-insensitively in both. Commands and variables
 * can share a name, and the command wins. Commands declared through StaticCommand are queued in a
 * static list and registered when the console awakes. A Variable<T> keeps two listener chains:
 * command listeners run on every console assignment, and state listeners run only when the stored
 * value actually changes.
 */
using System;
using System.Collections.Generic;
namespace Galnovo
{
    public class ConsoleCommand : Singleton<ConsoleCommand>
    {
        /// <summary>
        /// Wraps one console line split into words, where index 0 is the command or variable name
        /// and the arguments start at index 1.
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// Converting with a fixed culture makes "1.5" parse with a dot as the decimal
            /// separator whatever the machine's locale is.
            /// </summary>
            private static System.Globalization.CultureInfo s_culture = new System.Globalization.CultureInfo("en");

            private AList<string> m_values = new AList<string>();

            public int Count => m_values.Count;

            public IReadList<string> Values => m_values;

            public Parameters(string parameters)
            {
                // Only the space character separates words, and runs of spaces are collapsed, so "
                // fov   90 " becomes ["fov", "90"] and a blank line gives Count 0.
                m_values = new AList<string>(parameters.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }

            /// <summary>
            /// A negative requiredParameters skips all checks. Otherwise Count must be at least
            /// requiredParameters + 1 because of the name word. For example, "cmd a b c" with
            /// requiredParameters 1 gives extraCount 4 - 1 - 1 = 2, prints "b" and "c", and still
            /// returns true.
            /// </summary>
            public bool Check(int requiredParameters = -1)
            {
                if (requiredParameters >= 0)
                {
                    if (m_values.Count < requiredParameters + 1)
                    {
                        Singleton<ConsoleCommand>.Instance.WriteLine("Error: not enough parameters for command. Expected " + requiredParameters.ToString() + " found " + (m_values.Count - 1).ToString());
                        return false;
                    }
                    if (m_values.Count > requiredParameters + 1)
                    {
                        int extraCount = m_values.Count - 1 - requiredParameters;
                        Singleton<ConsoleCommand>.Instance.WriteLine(string.Format("Warning: {0} additional parameters will be dropped:", extraCount));
                        for (int i = m_values.Count - extraCount; i < m_values.Count; i++)
                        {
                            Singleton<ConsoleCommand>.Instance.WriteLine("\"" + m_values[i] + "\"");
                        }
                        return true;
                    }
                }
                return true;
            }

            public string GetValue(int index)
            {
                return m_values[index];
            }

            /// <summary>
            /// Enum types are parsed by GalnovoPreferences.GetEnumValue, and all other types by
            /// Convert.ChangeType. For non-enum types any exception is swallowed, including an
            /// index past the end, and reported as "invalid parameter" with the index. On failure,
            /// value is default(T).
            /// </summary>
            public bool GetValue<T>(int index, out T value)
            {
                if (typeof(T).IsEnum)
                {
                    value = default(T);
                    if (GalnovoPreferences.GetEnumValue<T>(GetValue(index), ref value, true))
                    {
                        return true;
                    }
                }
                else
                {
                    try
                    {
                        value = (T)Convert.ChangeType(GetValue(index), typeof(T), s_culture);
                        return true;
                    }
                    catch
                    {
                    }
                }
                Singleton<ConsoleCommand>.Instance.WriteLine(string.Format("Error: invalid parameter (#{0})", index));
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Enumerates the inclusive index range [m_lowerBound, m_upperBound] of a list of
        /// candidates. An empty range has upper below lower.
        /// </summary>
        public class AutoCompleteResult : System.Collections.Generic.IEnumerator<string>, IDisposable, System.Collections.IEnumerator
        {
            private int m_lowerBound;

            private int m_upperBound;

            private int m_current;

            private System.Collections.Generic.IList<string> m_list;

            public string CommonBase
            {
                get
                {
                    // An empty range returns before touching m_list, so the parameterless instance
                    // with a null list is safe to query.
                    if (m_lowerBound > m_upperBound)
                    {
                        return string.Empty;
                    }
                    // Only the first and last entries of the range are compared. For a sorted
                    // range their shared prefix is also shared by every entry between them. The
                    // casing is taken from the first entry, so "Fog" and "fov" give "Fo".
                    string first = m_list[m_lowerBound];
                    string last = m_list[m_upperBound];
                    int length = 0;
                    int maxLength = Math.Min(first.Length, last.Length);
                    while (length < maxLength && char.ToLowerInvariant(first[length]) == char.ToLowerInvariant(last[length]))
                    {
                        length++;
                    }
                    return first.Substring(0, length);
                }
            }

            public int Count => m_upperBound - m_lowerBound + 1;

            public bool IsValid => m_upperBound - m_lowerBound >= 0;

            public string Current => m_list[m_current];

            object System.Collections.IEnumerator.Current => m_list[m_current];

            /// <summary>
            /// Empty result: Count is 0, IsValid is false, and MoveNext returns false without
            /// reading the null list.
            /// </summary>
            public AutoCompleteResult()
            {
                m_lowerBound = 0;
                m_upperBound = -1;
                m_current = -1;
                m_list = null;
            }

            public AutoCompleteResult(System.Collections.Generic.IList<string> list, int lowerBound = 0, int upperBound = int.MaxValue)
            {
                m_lowerBound = lowerBound;
                // The upper bound is clamped to the last index, so the default int.MaxValue means
                // "to the end of the list", and an empty list gives an empty range. The lower
                // bound is not clamped.
                m_upperBound = upperBound < list.Count ? upperBound : list.Count - 1;
                m_current = -1;
                m_list = list;
            }

            /// <summary>
            /// Matches case-insensitively but leaves m_current on the list's own spelling, so
            /// Current returns that casing. Returns false and leaves the position unchanged when no
            /// entry in the range matches.
            /// </summary>
            public bool MoveTo(string key)
            {
                for (int i = m_lowerBound; i <= m_upperBound; i++)
                {
                    if (string.Equals(m_list[i], key, StringComparison.OrdinalIgnoreCase))
                    {
                        m_current = i;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The first call jumps to the lower bound, and later calls step until one past the
            /// upper bound, then stay there. With bounds 2..3, successive calls give 2/true,
            /// 3/true, 4/false, 4/false.
            /// </summary>
            public bool MoveNext()
            {
                if (m_current == -1)
                {
                    m_current = m_lowerBound;
                }
                else if (m_current <= m_upperBound)
                {
                    m_current++;
                }
                return m_current <= m_upperBound;
            }

            public void Reset()
            {
                m_current = -1;
            }

            public void Dispose()
            {
                m_list = null;
            }
        }

        public class StaticCommand
        {
            /// <summary>
            /// The registration is always queued, and it also runs at once when a console already
            /// exists. Running it again in Awake overwrites the same name rather than adding a
            /// duplicate.
            /// </summary>
            public StaticCommand(string name, ConsoleCommandFunction callback, string desc, string exampleUsage)
            {
                // The lambda reads Instance when it runs, not when it is created, so it registers
                // on whichever console is current at that time.
                Action register = () => Instance.RegisterCommand(name, callback, desc, exampleUsage);
                s_staticCommands.Add(register);
                if (Instance != null)
                {
                    register();
                }
            }
        }

        public delegate void ConsoleCommandFunction(Parameters parameters);

        public delegate void ConsoleVariableStateFunction();

        public delegate AutoCompleteResult ConsoleAutoCompleteFunction(string paramValue, int paramIndex);

        private class Command
        {
            public ConsoleCommandFunction Callback;
            public ConsoleAutoCompleteFunction AutoComplete;
            public string Help;
            public string Example;
        }

        private abstract class Variable
        {
            public string Description;
            public ConsoleCommandFunction CommandListeners;
            public ConsoleVariableStateFunction StateListeners;

            public abstract void Execute(Parameters parameters);
        }

        private class Variable<T> : Variable
        {
            public T Value;

            /// <summary>
            /// Returns whether the value changed, which is when state listeners are due.
            /// </summary>
            public bool Set(T value)
            {
                bool changed = !EqualityComparer<T>.Default.Equals(Value, value);
                Value = value;
                return changed;
            }

            /// <summary>
            /// A bare name prints the value with invariant formatting. Otherwise only parameter 1
            /// is parsed, and extra words are ignored. A parse failure has already been reported by
            /// GetValue&lt;T&gt;, so nothing else happens.
            /// </summary>
            public override void Execute(Parameters parameters)
            {
                T value;
                if (parameters.Count == 1)
                {
                    Instance.WriteLine(parameters.GetValue(0) + " = " + Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (parameters.GetValue<T>(1, out value))
                {
                    // Command listeners run whether or not the value changed, before the state
                    // listeners.
                    bool changed = Set(value);
                    CommandListeners?.Invoke(parameters);
                    if (changed)
                    {
                        StateListeners?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Every StaticCommand made so far; each console registers them all when it awakes.
        /// </summary>
        private static List<Action> s_staticCommands = new List<Action>();

        /// <summary>
        /// Case-insensitive keys, so "Fov" and "fov" name the same entry, and ExecuteLine looks up
        /// commands before variables.
        /// </summary>
        private Dictionary<string, Command> m_commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        private Dictionary<string, Variable> m_variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Always false.
        /// </summary>
        public bool ConsoleIsDisplayed => false;

        protected override void Awake()
        {
            base.Awake();
            foreach (Action register in s_staticCommands)
            {
                register();
            }
        }

        /// <summary>
        /// Returns null both when the name is unknown and when the variable was created with a
        /// different T. For example, a variable created as int and read as float yields null.
        /// </summary>
        private Variable<T> FindVariable<T>(string name)
        {
            Variable variable;
            m_variables.TryGetValue(name, out variable);
            return variable as Variable<T>;
        }

        public bool CreateVariable<T>(string name, T initialValue, string description = "", ConsoleCommandFunction callback = null)
        {
            // A name that already exists, ignoring case, returns false and keeps the existing
            // variable untouched. The optional callback becomes the first command listener, and
            // state listeners start empty.
            return m_variables.TryAdd(name, new Variable<T> { Value = initialValue, Description = description, CommandListeners = callback });
        }

        public void DestroyVariable(string name)
        {
            // A quality setting without a console variable passes a null name.
            if (name != null)
            {
                m_variables.Remove(name);
            }
        }

        public void ExecuteLine(string inputLine)
        {
            Parameters parameters = new Parameters(inputLine);
            Command command;
            Variable variable;
            // A blank or all-space line yields no words and is ignored silently.
            if (parameters.Count == 0)
            {
                return;
            }
            if (m_commands.TryGetValue(parameters.GetValue(0), out command))
            {
                command.Callback(parameters);
            }
            else if (m_variables.TryGetValue(parameters.GetValue(0), out variable))
            {
                variable.Execute(parameters);
            }
            else
            {
                WriteLine("Error: unknown command or variable \"" + parameters.GetValue(0) + "\"");
            }
        }

        public T GetVariable<T>(string name, T defaultValue)
        {
            Variable<T> variable = FindVariable<T>(name);
            // The default is also returned when the stored type differs from T.
            return variable != null ? variable.Value : defaultValue;
        }

        /// <summary>
        /// Unlike a console assignment, setting a variable from code never runs its command
        /// listeners. State listeners run only on a change, and an unknown name or a type mismatch
        /// does nothing.
        /// </summary>
        public void SetVariable<T>(string name, T value)
        {
            Variable<T> variable = FindVariable<T>(name);
            if (variable != null && variable.Set(value))
            {
                variable.StateListeners?.Invoke();
            }
        }

        public void WriteLine(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void RegisterCommand(string name, ConsoleCommandFunction callback, string helpDescription = "(no description)", string exampleUsage = "", bool register = true)
        {
            RegisterCommand(name, callback, null, helpDescription, exampleUsage, register);
        }

        /// <summary>
        /// With register true, an existing command of the same name, ignoring case, is replaced.
        /// With register false, the name is removed, which does nothing when it is absent.
        /// </summary>
        public void RegisterCommand(string name, ConsoleCommandFunction callback, ConsoleAutoCompleteFunction autocomplete, string helpDescription = "(no description)", string exampleUsage = "", bool register = true)
        {
            if (register)
            {
                m_commands[name] = new Command { Callback = callback, AutoComplete = autocomplete, Help = helpDescription, Example = exampleUsage };
            }
            else
            {
                m_commands.Remove(name);
            }
        }

        /// <summary>
        /// Returns false when the name is unknown or has a different type. Otherwise it adds or
        /// removes the callback through DelegateExtensions.Register, depending on register.
        /// </summary>
        public bool RegisterVariableCommandListener<T>(string name, ConsoleCommandFunction callback, bool register)
        {
            Variable<T> variable = FindVariable<T>(name);
            if (variable == null)
            {
                return false;
            }
            DelegateExtensions.Register<ConsoleCommandFunction>(ref variable.CommandListeners, callback, register, true);
            return true;
        }

        public bool RegisterVariableStateListener<T>(string name, ConsoleVariableStateFunction callback, bool register)
        {
            Variable<T> variable = FindVariable<T>(name);
            if (variable == null)
            {
                return false;
            }
            DelegateExtensions.Register<ConsoleVariableStateFunction>(ref variable.StateListeners, callback, register, true);
            return true;
        }

        public void RemoveCommandIfExists(string name)
        {
            m_commands.Remove(name);
        }
    }
}
