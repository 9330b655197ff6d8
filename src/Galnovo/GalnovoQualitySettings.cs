/*
 * Holds a list of named quality levels and applies one of them to typed settings. The settings are
 * the public static QualitySetting<T> fields of the runtime type, found once by reflection and
 * indexed by Key. Each level saves its values as key and string pairs, and rebuilds typed values
 * only after it has been handed that index. Applying a level pushes each value into the matching
 * setting, which fires its change callback and, once console variables exist, mirrors the value to
 * a console variable. Edits made on the console flow back into the setting through that variable's
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Galnovo
{
    public class GalnovoQualitySettings : ScriptableObject, ISerializationCallbackReceiver
    {
        public int GetQualityLevel() => m_qualityLevel;
        public List<QualityLevel> QualityLevels => m_QualityLevels;

        public int GetQualityLevelByName(string name)
        {
            // The match ignores case and the first one wins, so "high" finds a level named "High";
            // the result is -1 when no name matches.
            for (int i = 0; i < m_QualityLevels.Count; ++i)
            {
                if(string.Equals(name, m_QualityLevels[i].Name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        public void SetQualityLevel(int level, bool force = false)
        {
            if (force || level != m_qualityLevel)
            {
                // Out-of-range levels are ignored and leave the current level unchanged.
                if (level >= 0 && level < m_QualityLevels.Count)
                {
                    // -1 means no level has been applied yet, so the first level is applied with
                    // force and every setting is pushed, even where the value equals its current
                    // one.
                    if (m_qualityLevel == -1)
                        force = true;

                    m_qualityLevel = level;
                    ApplyQualityLevel(force);
                }
            }
        }

        public void ApplyQualityLevel(bool force)
        {
            if (m_qualityLevel < 0 || m_qualityLevel >= m_QualityLevels.Count)
                return;

            Dictionary<string, IQualitySetting> settingsDict = GetSettingsDict();
            QualityLevel level = m_QualityLevels[m_qualityLevel];
            // GetSettingsDict returns the cached dictionary, so the level rebuilds its typed
            // values only if it has not yet received this dictionary.
            level.SetSettingsDict(GetSettingsDict());

            foreach (IQualitySettingValue value in level.Values)
            {
                IQualitySetting setting;
                // Stored values whose key matches no setting are skipped.
                if (settingsDict.TryGetValue(value.Key, out setting))
                {
                    value.ApplyTo(setting, force);
                }
            }
        }

        //
        // ISerializationCallbackReceiver interface
        //

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            // Unity fills m_QualityLevels from storage; handing each level the settings index lets
            // it turn the stored strings into typed values.
            Dictionary<string, IQualitySetting> settingsDict = GetSettingsDict();
            foreach (QualityLevel level in m_QualityLevels)
            {
                level.SetSettingsDict(settingsDict);
            }
        }

        //
        // Quality Settings
        //

        public interface IQualitySetting
        {
            string Name { get; }
            string Group { get; }
            string Key { get; }
            string StringValue {  get; }

            void CreateConsoleVariable(string prefix);
            void DestroyConsoleVariable();

            IQualitySettingValue DeserializeValue(string value);
        }

        public delegate void ChangeFunction(IQualitySetting setting);

        public class QualitySetting<T> : IQualitySetting
        {
            public string Name { get; private set; }
            public string Group { get; private set; }
            /// <summary>
            /// Group and Name are joined by a dot, or Name stands alone when Group is empty: group
            /// "Shadows" with name "Distance" gives "Shadows.Distance".
            /// </summary>
            public string Key => string.IsNullOrEmpty(Group) ? Name : Group + "." + Name;
            public T Value { get => m_value; set => SetValue(value, false); }
            public string StringValue
            {
                get
                {
                    // Enums use their member name; other types convert with the invariant culture,
                    // and a failed conversion yields an empty string.
                    try
                    {
                        if (typeof(T).IsEnum)
                            return m_value.ToString();
                        else
                            return (string)Convert.ChangeType(m_value, typeof(string), CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }

            protected string ConsoleVariableName { get; set; }

            public void SetValue(T value, bool force)
            {
                // Nothing happens when the value is unchanged unless force is set; otherwise the
                // callback runs before the console variable is updated.
                if (force || !EqualityComparer<T>.Default.Equals(m_value, value))
                {
                    m_value = value;
                    m_changeCallback?.Invoke(this);

                    // ConsoleVariableName is null until CreateConsoleVariable runs, and again
                    // after DestroyConsoleVariable.
                    if (ConsoleVariableName != null)
                        Singleton<ConsoleCommand>.Instance.SetVariable<T>(ConsoleVariableName, m_value);
                }
            }

            public QualitySetting(string group, string name, T defaultValue, ChangeFunction callback = null)
            {
                Name = name;
                // A null group becomes empty, so Key falls back to the bare name.
                Group = group ?? string.Empty;
                m_value = defaultValue;
                // The default is kept apart from the current value as the fallback for when a
                // stored string fails to parse.
                m_default = defaultValue;
                m_changeCallback = callback;
            }

            public void RegisterChangeCallBack(ChangeFunction callback, bool register)
            {
                DelegateExtensions.Register<ChangeFunction>(ref m_changeCallback, callback, register, true);
            }

            protected T m_value;
            protected T m_default;
            protected ChangeFunction m_changeCallback;

            //
            // console variables
            //

            public void CreateConsoleVariable(string prefix)
            {
                // Removing the old variable first keeps a setting from owning two console
                // variables when it is created again with another prefix.
                if (ConsoleVariableName != null)
                    DestroyConsoleVariable();

                // With the "Quality." prefix, key "Shadows.Distance" becomes the variable
                // "Quality.Shadows.Distance"; a null prefix uses the key alone.
                ConsoleVariableName = (prefix != null) ? prefix + Key : Key;
                Singleton<ConsoleCommand>.Instance.CreateVariable<T>(ConsoleVariableName, m_value, "", OnConsoleVariableCommand);
            }

            public void DestroyConsoleVariable()
            {
                // The null-conditional call skips the removal when the singleton instance is null;
                // clearing the name stops SetValue from mirroring values.
                Singleton<ConsoleCommand>.Instance?.DestroyVariable(ConsoleVariableName);
                ConsoleVariableName = null;
            }

            public IQualitySettingValue DeserializeValue(string value)
            {
                // Parsing falls back to the default: for a QualitySetting<int> with default 2, the
                // string "abc" makes Convert.ChangeType throw and the value becomes 2.
                return new QualitySettingValue<T>
                {
                    Key = Key,
                    Value = FromString(value, m_default),
                };
            }

            public static T FromString(string value, T fallback = default(T))
            {
                try
                {
                    // Enum names parse ignoring case, so "low" matches a member named Low.
                    if (typeof(T).IsEnum)
                        return (T)Enum.Parse(typeof(T), value, true);
                    else
                        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch 
                {
                    return fallback;
                }
            }

            public static string ToString(T value)
            {
                try
                {
                    if (typeof(T).IsEnum)
                        return value.ToString();
                    else
                        return (string)Convert.ChangeType(value, typeof(string), CultureInfo.InvariantCulture);
                }
                catch
                {
                    return string.Empty;
                }
            }

            //
            // console variables
            //

            private void OnConsoleVariableCommand(ConsoleCommand.Parameters parameters)
            {
                // The value is written directly rather than through SetValue, so a console edit
                // runs the change callback without writing the console variable back.
                T newValue = Singleton<ConsoleCommand>.Instance.GetVariable<T>(ConsoleVariableName, m_value);
                if(!EqualityComparer<T>.Default.Equals(m_value, newValue))
                {
                    m_value = newValue;
                    m_changeCallback?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Typed value for one setting inside a level, matched to that setting by Key.
        /// </summary>
        [Serializable]
        public abstract class IQualitySettingValue
        {
            [UnityEngine.SerializeField]
            public string Key;

            /// <summary>
            /// This string is what gets saved when the owning level is serialized.
            /// </summary>
            public abstract string StringValue { get; }
            public abstract void ApplyTo(IQualitySetting setting, bool force);
        }

        [Serializable]
        public class QualitySettingValue<T> : IQualitySettingValue
        {
            [UnityEngine.SerializeField]
            public T Value;

            public override string StringValue
            {
                get
                {
                    try
                    {
                        if (typeof(T).IsEnum)
                            return Value.ToString();
                        else
                            return (string)Convert.ChangeType(Value, typeof(string), CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }

            /// <summary>
            /// Values built by DeserializeValue share their setting's T, matching this cast; force
            /// is passed on to SetValue.
            /// </summary>
            public override void ApplyTo(IQualitySetting setting, bool force)
            {
                (setting as QualitySetting<T>).SetValue(Value, force);
            }
        }

        //
        // Quality Levels
        //

        [Serializable]
        public class QualitySettingStorage
        {
            /// <summary>
            /// Looked up in the settings dictionary, which ignores case.
            /// </summary>
            [UnityEngine.SerializeField]
            public string Key;

            [UnityEngine.SerializeField]
            public string Value;
        }

        /// <summary>
        /// A named level: m_Values is what Unity saves and m_RuntimeValues is the typed list used
        /// to apply it, and the serialization callbacks convert each into the other.
        /// </summary>
        [Serializable]
        public class QualityLevel : ISerializationCallbackReceiver
        {
            public List<IQualitySettingValue> Values => m_RuntimeValues;

            public void SetSettingsDict(Dictionary<string, IQualitySetting> settingsDict)
            {
                // Rebuilding only when the dictionary changes avoids reparsing the stored strings
                // on every apply.
                if (settingsDict != m_SettingsDict)
                {
                    m_SettingsDict = settingsDict;
                    OnAfterDeserialize();
                }
            }

            //
            // ISerializationCallbackReceiver interface
            //

            public void OnBeforeSerialize()
            {
                // Storage is rebuilt from the runtime values, so entries dropped during
                // deserializing, because their key matched no setting, are not saved again.
                m_Values.Clear();

                foreach(IQualitySettingValue value in m_RuntimeValues)
                {
                    m_Values.Add(new QualitySettingStorage
                    {
                        Key = value.Key,
                        Value = value.StringValue
                    });
                }
            }

            public void OnAfterDeserialize()
            {
                // Without the settings index the stored strings cannot be typed, so the runtime
                // list is left as it is until SetSettingsDict supplies one.
                if (m_SettingsDict == null)
                    return;

                m_RuntimeValues = new List<IQualitySettingValue>(m_Values.Count);

                foreach (QualitySettingStorage values in m_Values)
                {
                    IQualitySetting setting;
                    if (m_SettingsDict.TryGetValue(values.Key, out setting))
                    {
                        m_RuntimeValues.Add(setting.DeserializeValue(values.Value));
                    }
                }
            }

            [UnityEngine.SerializeField]
            public string Name;

            /// <summary>
            /// Unity does not serialize this list, since it is private without SerializeField.
            /// </summary>
            private List<IQualitySettingValue> m_RuntimeValues = new List<IQualitySettingValue>();
            [UnityEngine.SerializeField]
            private List<QualitySettingStorage> m_Values = new List<QualitySettingStorage>();

            Dictionary<string, IQualitySetting> m_SettingsDict;
        }

        //
        // Lazy creation of Settings arrays/dictionary and console variables
        //

        public List<IQualitySetting> GetSettings()
        {
            if (m_settingsList == null)
            {
                m_settingsList = new List<IQualitySetting>();
                // Only public static fields declared on the runtime type are read, with no
                // instance, and fields holding anything other than a setting are skipped.
                FieldInfo[] fields = GetType().GetFields(BindingFlags.Static | BindingFlags.Public );
                foreach (FieldInfo field in fields)
                {
                    IQualitySetting setting = field.GetValue(null) as IQualitySetting;
                    if (setting != null)
                    {
                        m_settingsList.Add(setting);
                    }
                }

                    // The list is sorted by group, then by name, both ignoring case, and cached
                    // for later calls.
                    m_settingsList.Sort((IQualitySetting a, IQualitySetting b) =>
                {
                    int comp = string.Compare(a.Group, b.Group, StringComparison.OrdinalIgnoreCase);
                    if (comp == 0)
                        comp = string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
                    return comp;
                });
            }

            return m_settingsList;
        }

        public Dictionary<string, IQualitySetting> GetSettingsDict()
        {
            if (m_settingsDict == null)
            {
                List<IQualitySetting> settingsList = GetSettings();
                // Keys ignore case, so "Shadows.Distance" and "shadows.distance" collide; on a
                // duplicate the error is logged and the first setting keeps the key.
                m_settingsDict = new Dictionary<string, IQualitySetting>(settingsList.Count, StringComparer.OrdinalIgnoreCase);
                foreach(IQualitySetting setting in settingsList)
                {
                    try
                    {
                        m_settingsDict.Add(setting.Key, setting);
                    }
                    catch(ArgumentException)
                    {
                        Debug.LogError("[GalnovoQualitySettings] duplicate entry: " + setting.Key);
                    }
                }
            }

            return m_settingsDict;
        }

        /// <summary>
        /// Call this before relying on SetValue to mirror values to the console; each setting gets
        /// a variable named after the prefix plus its Key.
        /// </summary>
        public void CreateConsoleVariables(string prefix = "Quality.")
        {
            List<IQualitySetting> settingsList = GetSettings();
            foreach (IQualitySetting setting in settingsList)
            {
                setting.CreateConsoleVariable(prefix);
            }
        }

        public void DestroyConsoleVariables()
        {
            List<IQualitySetting> settingsList = GetSettings();
            foreach (IQualitySetting setting in settingsList)
            {
                setting.DestroyConsoleVariable();
            }
        }

        [UnityEngine.SerializeField]
        private List<QualityLevel> m_QualityLevels = new List<QualityLevel>();

        /// <summary>
        /// -1 until a level is set; the field is not serialized, so it starts at -1 after each
        /// load.
        /// </summary>
        private int m_qualityLevel = -1;

        /// <summary>
        /// Caches filled lazily by GetSettings and GetSettingsDict and kept out of serialization.
        /// </summary>
        [System.NonSerialized]
        private List<IQualitySetting> m_settingsList;
        [System.NonSerialized]
        private Dictionary<string, IQualitySetting> m_settingsDict;
    }
}
