/*
 * Tests core utilities. These are the object pool (with reset on release and pooled lists) and its
 * check preference, a reversing comparer, binary-serialization surrogates for engine structs, bone
 * lookup by name below a root, resource guid equality and copy, a resource instance that clones
 * its prefab once, and the lightmap array resizer. Item counts its constructions in a static, so a
 * test can compare before-and-after counts to tell reuse from new allocation. The constructor
 * clears the Item pool so each test starts with an empty pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Galnovo;
using UnityEngine;
using Xunit;

public class GalnovoCoreTests
{
    class Item : PoolManager.IObject
    {
        /// <summary>
        /// Static and never reset, so tests compare deltas instead of absolute counts.
        /// </summary>
        public static int Created;
        public int Value;
        public Item() { Created++; }
        /// <summary>
        /// The pool calls this on release, so a reacquired item reads Value 0.
        /// </summary>
        public void Reset() { Value = 0; }
    }

    /// <summary>
    /// Is never acquired, so releasing it finds no pool and logs an error.
    /// </summary>
    class Stray : Item { }

    public GalnovoCoreTests()
    {
        Engine.ClearScene();
        PoolManager.Clear<Item>();
    }

    static void Set(object target, string field, object value)
    {
        // Unlike the component tests' helper, this looks only at the object's own type.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    [Fact]
    public void PoolHandsBackLastReleasedReset()
    {
        Item a = PoolManager.Acquire<Item>(), b = PoolManager.Acquire<Item>();
        a.Value = 1;
        b.Value = 2;
        PoolManager.Release(a);
        PoolManager.Release(b);
        Item again = PoolManager.Acquire<Item>();
        // The last item released comes back first, and a follows.
        Assert.Same(b, again);
        Assert.Equal(0, again.Value);
        Assert.Same(a, PoolManager.Acquire<Item>());
    }

    [Fact]
    public void ReserveAndPrefilledListsUseThePool()
    {
        int created = Item.Created;
        // Reserve constructs three items ahead of time.
        PoolManager.Reserve<Item>(3);
        Assert.Equal(created + 3, Item.Created);

        AList<Item> list = PoolManager.AcquireListWithCapacity<Item>(3, true);
        Assert.Equal(3, list.Count);
        // The prefilled list takes its items from the reserve without constructing new ones.
        Assert.Equal(created + 3, Item.Created);
        Item last = list[2];

        // Empties the list and returns both the list and its items to their pools.
        PoolManager.ReleaseListAndContent(list);
        Assert.Empty(list);
        Assert.Same(list, PoolManager.AcquireListWithCapacity<Item>(0));
        // The last item released from the list comes back first.
        Assert.Same(last, PoolManager.Acquire<Item>());
        Assert.Equal(created + 3, Item.Created);
    }

    [Fact]
    public void ReleaseNullsRefAndLogsUnpooledType()
    {
        Item item = PoolManager.Acquire<Item>();
        // The ref overload also nulls the caller's variable.
        PoolManager.Release(ref item);
        Assert.Null(item);

        TextWriter stderr = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            PoolManager.Release(new Stray());
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Contains("Stray was released but was not pooled", log.ToString());
    }

    [Fact]
    public void CheckEnabledFollowsPreferenceAfterStart()
    {
        // CheckEnabled follows the preference only after the pool's start has run.
        Engine.RunStart(typeof(PoolManager).Assembly);
        bool old = GamePreferences.PoolManagerCheck.Value;
        try
        {
            GamePreferences.PoolManagerCheck.Value = !old;
            Assert.Equal(!old, PoolManager.CheckEnabled);
            GamePreferences.PoolManagerCheck.Value = old;
            Assert.Equal(old, PoolManager.CheckEnabled);
        }
        finally
        {
            // The preference is static, so it is restored even if an assertion fails.
            GamePreferences.PoolManagerCheck.Value = old;
        }
    }

    [Fact]
    public void ReversedComparerSortsDescending()
    {
        List<int> list = new List<int> { 2, 3, 1 };
        list.Sort(new ComparerReverser<int>(Comparer<int>.Default));
        Assert.Equal(new[] { 3, 2, 1 }, list);
    }

    [Fact]
    public void SurrogatesRoundTripEngineStructs()
    {
        // The surrogate selector lets BinaryFormatter serialize engine structs it could not handle
        // otherwise.
        BinaryFormatter formatter = new BinaryFormatter { SurrogateSelector = CSharpSurrogateUtilities.CreateSurrogateSelector() };
        object[] values = { new Quaternion(1, 2, 3, 4), new Color(0.1f, 0.2f, 0.3f, 0.4f), new Color32(5, 6, 7, 8) };
        foreach (object value in values)
        {
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, value);
            stream.Position = 0;
            Assert.Equal(value, formatter.Deserialize(stream));
        }
    }

    [Fact]
    public void BoneFindsGrandchildOrNull()
    {
        Transform root = new GameObject("root").transform;
        Transform child = new GameObject("child").transform;
        Transform hand = new GameObject("hand").transform;
        child.SetParent(root);
        hand.SetParent(child);
        Bone bone = ScriptableObject.CreateInstance<Bone>();
        Set(bone, "m_name", "hand");
        Assert.Same(hand, bone.GetTransform(root));
        Set(bone, "m_name", "foot");
        Assert.Null(bone.GetTransform(root));
    }

    static ResourceGuid Guid(string value)
    {
        ResourceGuid guid = new ResourceGuid();
        Set(guid, "m_value", value);
        return guid;
    }

    [Fact]
    public void ResourceGuidEqualityHashAndCopy()
    {
        // b is built at runtime, so it is a different string instance with the same content, and
        // equality compares content.
        ResourceGuid a = Guid("ab"), b = Guid(new string('a', 1) + "b");
        Assert.True(a.Equals(b));
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.False(a.Equals(Guid("ac")));
        // Two null values are equal and hash the same.
        Assert.True(Guid(null).Equals(Guid(null)));
        Assert.Equal(Guid(null).GetHashCode(), Guid(null).GetHashCode());

        ResourceGuid copy = new ResourceGuid();
        copy.CopyFrom(a);
        Assert.Equal("ab", copy.Value);
    }

    [Fact]
    public void ResourceInstanceClonesOnceUntilDestroyed()
    {
        GameObject prefab = new GameObject("prefab");
        Transform parent = new GameObject("parent").transform;
        ResourceInstance<GameObject> resource = new ResourceInstance<GameObject>();
        Set(resource, "m_resource", prefab);

        resource.Instantiate(parent);
        GameObject clone = resource.Instance;
        // A second call keeps the live clone instead of making another.
        resource.Instantiate(parent);
        Assert.Same(clone, resource.Instance);
        Assert.NotSame(prefab, clone);
        Assert.Same(parent, clone.transform.parent);

        GameObject.DestroyImmediate(clone);
        // Once the clone is destroyed, the next call makes a new one.
        resource.Instantiate(parent);
        Assert.NotSame(clone, resource.Instance);
        Assert.True(resource.Instance != null);
    }

    [Fact]
    public void ResizeArrayReplacesAppendsAndNullsOthers()
    {
        LightmapData a = new LightmapData(), b = new LightmapData(), c = new LightmapData();
        LightmapSettings.lightmaps = new[] { a, b };
        // Index 0 is in range, so c replaces a.
        ResizeArray.Add(0, c);
        // Index 9 is past the end, so a is appended at index 2.
        ResizeArray.Add(9, a);
        // A value that is not LightmapData leaves index 1 null.
        ResizeArray.Add(1, "not lightmap data");
        Assert.Equal(new[] { c, null, a }, LightmapSettings.lightmaps);
        // The lightmaps are static, so they are emptied again for the other tests.
        LightmapSettings.lightmaps = new LightmapData[0];
    }
}
