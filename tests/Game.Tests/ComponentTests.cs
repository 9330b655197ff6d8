using System;
using System.Collections;
using System.Reflection;
using Galnovo;
using UnityEngine;
using Xunit;
using PlayerId = Galnovo.BasePlayerHandle.PlayerId;

public class ComponentTests
{
    /// <summary>
    /// Has the same value as a PlayerId but a different type, which shows that Equals also compares
    /// type.
    /// </summary>
    class OtherId : PlayerId
    {
        public OtherId(int value) : base(value) { }
    }

    /// <summary>
    /// The rest rotation is 90 degrees about Y, and the shake must stay within its intensity of
    /// that angle.
    /// </summary>
    static readonly Quaternion Rest = Quaternion.Euler(0, 90, 0);
    /// <summary>
    /// Counts how many times TwoSteps has resumed.
    /// </summary>
    int m_steps;

    public ComponentTests()
    {
        Engine.ClearScene();
        ResourceManager.GameNeedsUpdate = false;
    }

    static void Set(object target, string field, object value)
    {
        Type t = target.GetType();
        // Walks up the base types until the field is declared; a name found nowhere runs t to null
        // and throws.
        while (t.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) == null)
        {
            t = t.BaseType;
        }
        t.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    static RandomShake Shake(string channel, float intensity)
    {
        RandomShake shake = new GameObject("Shake").AddComponent<RandomShake>();
        shake.transform.localPosition = new Vector3(1, 2, 3);
        shake.transform.localRotation = Rest;
        ShakeParameters parameters = new ShakeParameters();
        Set(parameters, "m_intensity", intensity);
        // The channel string names the private shake field that receives the parameters.
        Set(shake, channel, parameters);
        return shake;
    }

    IEnumerator TwoSteps()
    {
        // Each increment comes before a yield, so m_steps is 1 after the first step and 2 after
        // the second.
        m_steps++;
        yield return null;
        m_steps++;
        yield return null;
    }

    [Fact]
    public void ShakeMovesOnlyItsChannelsAroundRestPose()
    {
        // A fixed seed makes the random offsets repeat from run to run.
        UnityEngine.Random.InitState(4);
        // A negative intensity must still keep x within 1 ± 0.5.
        RandomShake[] translated = { Shake("m_translateX", 0.5f), Shake("m_translateX", -0.5f) };
        RandomShake turned = Shake("m_rotateY", 30f);
        bool turns = false;
        for (int i = 0; i < 20; i++)
        {
            Engine.RunFrame();
            foreach (RandomShake shake in translated)
            {
                Vector3 p = shake.transform.localPosition;
                Assert.InRange(p.x, 0.5f, 1.5f);
                Assert.Equal((2f, 3f), (p.y, p.z));
                Assert.True(shake.transform.localRotation == Rest);
            }
            Assert.True(turned.transform.localPosition == new Vector3(1, 2, 3));
            // The angle must stay in 90 ± 30, and no position may change.
            Assert.InRange(turned.transform.localRotation.eulerAngles.y, 60f, 120f);
            turns |= turned.transform.localRotation != Rest;
        }
        // At least one frame must leave the rest rotation, which proves the shake actually runs.
        Assert.True(turns);
    }

    [Fact]
    public void ResourceJobWaitsForGameThenFinishes()
    {
        ResourceManager manager = new GameObject("Resources").AddComponent<ResourceManager>();
        bool finished = false;
        ResourceCoroutine job = new ResourceCoroutine(TwoSteps(), () => finished = true);
        // Start runs the first step at once, so m_steps is already 1.
        Coroutine running = job.Start();
        Assert.Equal(1, m_steps);
        Assert.True(manager.IsJobRunning(running));

        ResourceManager.GameNeedsUpdate = true;
        Engine.RunFrame();
        Engine.RunFrame();
        // While GameNeedsUpdate is true, frames do not advance the job.
        Assert.Equal(1, m_steps);

        ResourceManager.GameNeedsUpdate = false;
        Engine.RunFrame();
        Assert.Equal(2, m_steps);
        // The second step ran, but the end and the callback need one more frame.
        Assert.False(finished);
        Engine.RunFrame();
        Assert.True(finished);
        Assert.False(manager.IsJobRunning(running));
    }

    [Fact]
    public void ResourceJobStoppedEndsWithoutCallback()
    {
        ResourceManager manager = new GameObject("Resources").AddComponent<ResourceManager>();
        bool finished = false;
        ResourceCoroutine job = new ResourceCoroutine(TwoSteps(), () => finished = true);
        Coroutine running = job.Start();
        // Stop ends the job at once and leaves the finish callback uncalled.
        job.Stop();
        Assert.False(manager.IsJobRunning(running));
        Engine.RunFrame();
        Engine.RunFrame();
        Assert.Equal(1, m_steps);
        Assert.False(finished);
    }

    [Fact]
    public void PlayerIdsCompareByValueAndErrorsAreBits()
    {
        PlayerId a = new PlayerId(3), b = new PlayerId(3), c = new PlayerId(4);
        Assert.True(a == b && a.Equals(b) && !(a != b));
        Assert.True(a != c && !a.Equals(c));
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.False(a.Equals(new OtherId(3)));
        Assert.False(a.Equals(3));
        PlayerId none = null;
        // Null works on either side of the operators.
        Assert.True(a != none && none != a && !(none == a) && none == null);

        int seen = 0;
        foreach (BasePlayerHandle.UserAccountErrorType error in Enum.GetValues<BasePlayerHandle.UserAccountErrorType>())
        {
            int bit = (int)error;
            // bit & (bit - 1) is 0 only for zero or a single bit, e.g. 4 & 3 = 0 but 6 & 5 = 4.
            Assert.Equal(0, bit & (bit - 1));
            // No two error values may share a bit.
            Assert.Equal(0, seen & bit);
            seen |= bit;
        }
    }

    [Fact]
    public void SetSwitchArgsDefaultsLockOnSingleOff()
    {
        new GameObject("ControllerManager").AddComponent<DefaultControllerManager>();
        DefaultControllerManager controllers = (DefaultControllerManager)ControllerManager.Instance;
        controllers.SetSwitchArgs(false, true);
        // A null disconnect still records the prompt in LastPrompt.
        controllers.OnControllerDisconnected(null);
        Assert.False(controllers.LastPrompt.LockUnityThreads);
        // With no arguments, thread locking is on and single mode is off.
        controllers.SetSwitchArgs();
        controllers.OnControllerDisconnected(null);
        Assert.True(controllers.LastPrompt.LockUnityThreads);
        Assert.False(controllers.EnableSingleModeForSwitchApplet);
    }
}
