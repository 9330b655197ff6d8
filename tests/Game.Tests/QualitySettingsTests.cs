/*
 * Tests for the quality settings base class. They check that setting fields are collected in
 * sorted order and that duplicate keys are dropped with a warning, that per-level stored strings
 * become typed values, that level changes are skipped or forced, and that console variables stay
 * in step with the settings. The setting fields are static, so their values outlive each instance
 * and each test; the constructor resets them before every test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Galnovo;
using UnityEngine;
using Xunit;

public class QualitySettingsTests
{
    public enum Mode { Low, High }

    /// <summary>
    /// Distance has a change callback that counts calls in Changes, so a test can tell how many
    /// times it ran.
    /// </summary>
    class TestQuality : GalnovoQualitySettings
    {
        public static int Changes;
        public static QualitySetting<Mode> Shadows = new QualitySetting<Mode>("Shadows", "Mode", Mode.Low);
        public static QualitySetting<float> Distance = new QualitySetting<float>("Shadows", "Distance", 10f, s => Changes++);
    }

    /// <summary>
    /// Keys differ only in case: "b"."b" and "B"."B" collide, and "B"."C" sorts after both. The
    /// plain int field is not a setting, so only four entries are expected.
    /// </summary>
    class SortQuality : GalnovoQualitySettings
    {
        public static QualitySetting<int> C = new QualitySetting<int>("B", "C", 0);
        public static QualitySetting<int> Z = new QualitySetting<int>("a", "z", 0);
        public static QualitySetting<int> B = new QualitySetting<int>("b", "b", 0);
        public static QualitySetting<int> Dup = new QualitySetting<int>("B", "B", 0);
        public static int NotASetting = 0;
    }

    ConsoleCommand m_console;

    /// <summary>
    /// xUnit builds a new instance per test. Distance is reset to 3, not its default of 10, so a
    /// later fallback to the default can be told apart from a leftover value.
    /// </summary>
    public QualitySettingsTests()
    {
        Engine.ClearScene();
        m_console = new GameObject("console").AddComponent<ConsoleCommand>();
        TestQuality.Shadows.Value = Mode.Low;
        TestQuality.Distance.Value = 3f;
        TestQuality.Changes = 0;
    }

    /// <summary>
    /// Fills the serialized storage as Unity's loader would.
    /// </summary>
    static GalnovoQualitySettings.QualityLevel Level(string name, params string[] pairs)
    {
        GalnovoQualitySettings.QualityLevel level = new GalnovoQualitySettings.QualityLevel { Name = name };
        // The private m_Values list is filled by reflection. Arguments alternate key then value,
        // so an odd count would index past the end of pairs.
        List<GalnovoQualitySettings.QualitySettingStorage> values = (List<GalnovoQualitySettings.QualitySettingStorage>)typeof(GalnovoQualitySettings.QualityLevel)
            .GetField("m_Values", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
        for (int i = 0; i < pairs.Length; i += 2)
        {
            values.Add(new GalnovoQualitySettings.QualitySettingStorage { Key = pairs[i], Value = pairs[i + 1] });
        }
        return level;
    }

    [Fact]
    public void SettingsSortByGroupThenNameAndDropDuplicate()
    {
        SortQuality quality = ScriptableObject.CreateInstance<SortQuality>();
        // Both colliding keys still appear, next to each other. Keys are lowercased here because
        // the two "b.b" entries differ in case.
        Assert.Equal(new[] { "a.z", "b.b", "b.b", "b.c" }, quality.GetSettings().Select(s => s.Key.ToLowerInvariant()));

        // Console.Error is redirected to capture the duplicate warning. The finally block restores
        // it even if the assert fails.
        TextWriter old = Console.Error;
        StringWriter writer = new StringWriter();
        Console.SetError(writer);
        try
        {
            // Four settings give three dictionary entries because one "b.b" is dropped.
            Assert.Equal(3, quality.GetSettingsDict().Count);
        }
        finally
        {
            Console.SetError(old);
        }
        Assert.Contains("duplicate entry: ", writer.ToString());
    }

    [Fact]
    public void StoredStringsApplyTypedValues()
    {
        TestQuality quality = ScriptableObject.CreateInstance<TestQuality>();
        // The key and the enum text use mixed case, so both are expected to match without regard
        // to case. The "Bad" level holds a float that can't be parsed.
        quality.QualityLevels.Add(Level("Low", "shadows.MODE", "high", "Shadows.Distance", "2.5"));
        quality.QualityLevels.Add(Level("Bad", "Shadows.Distance", "abc"));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal separator, so reading "2.5" as 2.5 shows the parse
        // does not follow the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            quality.SetQualityLevel(0);
            Assert.Equal((Mode.High, 2.5f), (TestQuality.Shadows.Value, TestQuality.Distance.Value));
            quality.SetQualityLevel(1);
            // The unparseable value yields the default of 10, not the earlier 2.5 or the
            // constructor's 3.
            Assert.Equal(10f, TestQuality.Distance.Value);

            // Saved back as strings and read by a new settings dictionary.
            quality.QualityLevels[0].OnBeforeSerialize();
            // Distance is 10 at this point. Reading 2.5 on the new instance therefore proves the
            // strings written by OnBeforeSerialize round-trip.
            TestQuality reloaded = ScriptableObject.CreateInstance<TestQuality>();
            reloaded.QualityLevels.Add(quality.QualityLevels[0]);
            reloaded.SetQualityLevel(0);
            Assert.Equal(2.5f, TestQuality.Distance.Value);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SetQualityLevelSkipsCurrentAndOutOfRange()
    {
        TestQuality quality = ScriptableObject.CreateInstance<TestQuality>();
        quality.QualityLevels.Add(Level("Low", "Shadows.Distance", "1"));
        quality.QualityLevels.Add(Level("High", "Shadows.Distance", "20"));
        quality.SetQualityLevel(1);
        // The value is changed by hand so the next call shows whether the level was reapplied.
        TestQuality.Distance.Value = 5f;
        // Asking again for the current level is skipped, so 5 stays. Passing true forces a
        // reapply, which restores 20.
        quality.SetQualityLevel(1);
        Assert.Equal(5f, TestQuality.Distance.Value);
        quality.SetQualityLevel(1, true);
        Assert.Equal(20f, TestQuality.Distance.Value);

        // Indexes 2 and -1 are both out of range and ignored, so the level stays 1. Name lookup
        // ignores case and returns -1 for an unknown name.
        quality.SetQualityLevel(2);
        quality.SetQualityLevel(-1);
        Assert.Equal(1, quality.GetQualityLevel());
        Assert.Equal(0, quality.GetQualityLevelByName("LOW"));
        Assert.Equal(-1, quality.GetQualityLevelByName("Medium"));
    }

    [Fact]
    public void ConsoleVariablesFollowSettings()
    {
        TestQuality quality = ScriptableObject.CreateInstance<TestQuality>();
        quality.CreateConsoleVariables();
        try
        {
            // Variables are named "Quality." plus the setting key. Setting one through the console
            // fires the change callback exactly once.
            m_console.ExecuteLine("Quality.Shadows.Distance 4.5");
            Assert.Equal((4.5f, 1), (TestQuality.Distance.Value, TestQuality.Changes));

            // The other direction: a value set in code is what the console reports.
            TestQuality.Distance.Value = 6f;
            Assert.Equal(6f, m_console.GetVariable("Quality.Shadows.Distance", 0f));
        }
        finally
        {
            // Runs in finally so the registered variables are removed even when an assert fails.
            quality.DestroyConsoleVariables();
        }
    }
}
