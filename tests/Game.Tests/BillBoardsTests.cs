using System.Collections.Generic;
using System.Linq;
using ElviTro.MassiveVegetation;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class BillBoardsTests
{
    readonly BoxCollider m_ground;
    readonly BillBoards m_bb;
    readonly Transform m_cam;

    // A 20 x 1 x 20 ground whose top is at y 0.5 under 10 x 10 bounds, a grid step of 2 and no jitter.
    public BillBoardsTests()
    {
        // The scene is static and shared, so it is cleared before any object is built.
        Engine.ClearScene();
        m_ground = new GameObject("ground").AddComponent<BoxCollider>();
        m_ground.size = new Vector3(20, 1, 20);
        GameObject go = new GameObject("billboards");
        go.AddComponent<MeshRenderer>();
        go.AddComponent<MeshFilter>();
        m_bb = go.AddComponent<BillBoards>();
        // The pivot (0.5, 0) is the bottom centre, and the first test expects it back as part 1's
        // pivot entry.
        m_bb.SpriteAtlas = Sprite.Create(new Texture2D(64, 32), new Rect(0, 0, 64, 32), new Vector2(0.5f, 0));
        // Part 0 is 2 x 1 and part 1 is 4 x 2 in world units, and a unit's AtlasPartIdx picks one
        // of them.
        m_bb.mParts = new[] { Part(new Vector2(2, 1)), Part(new Vector2(4, 2)) };
        m_bb.RestrictToBounds = new Bounds(Vector3.zero, new Vector3(10, 10, 10));
        // No random offset keeps grid positions exact, so counts and ranges in the tests are
        // deterministic.
        m_bb.mGenerationRandomRange = 0;
        // A step of 2 across the 10-wide bounds gives 5 positions per axis, which is the 5 x 5 =
        // 25 units the first test expects.
        m_bb.mMinBillboardSeparation = 2;
        GameObject cam = new GameObject("camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        m_cam = cam.transform;
    }

    /// <summary>
    /// Both parts use the whole atlas sprite and differ only in world size.
    /// </summary>
    SpriteInfo Part(Vector2 size) => new SpriteInfo { Sprite = m_bb.SpriteAtlas, DefaultWorldSize = size };

    /// <summary>
    /// The mesh the component builds is read back through the filter.
    /// </summary>
    Mesh Mesh => m_bb.GetComponent<MeshFilter>().sharedMesh;

    [Fact]
    public void AddUnitsFillsBoundsOnGroundAndStartBuildsOnePointPerUnit()
    {
        m_bb.AddUnits(true, out double potential);
        Assert.Equal(25, m_bb.Units.Count);
        Assert.All(m_bb.Units, u =>
        {
            Assert.InRange(u.Position.x, -5f, 5f);
            Assert.InRange(u.Position.z, -5f, 5f);
            // y 0.5 is the ground's top face, so every unit stands on the ground.
            Assert.Equal(0.5f, u.Position.y);
            Assert.Equal(m_bb.mParts[u.AtlasPartIdx].DefaultWorldSize, u.WorldSize);
        });
        // One frame builds the mesh: one vertex per unit, in the same order as Units.
        Engine.RunFrame();
        Assert.Equal(25, m_bb.Count);
        for (int i = 0; i < 25; i++)
        {
            BillBoardUnit u = m_bb.Units[i];
            Assert.Equal(u.Position, Mesh.vertices[i]);
            // The color packs width into r, height into g and part index into a, so a part-1 unit
            // reads (4, 2, 0, 1).
            Assert.Equal(new Color(u.WorldSize.x, u.WorldSize.y, 0, u.AtlasPartIdx), Mesh.colors[i]);
        }
        Material material = m_bb.GetComponent<MeshRenderer>().sharedMaterial;
        // Both parts cover the whole atlas, so part 1's UV entry holds only 0 and 1.
        Assert.Equal(new Vector4(0, 1, 1, 0), material.GetVectorArray("mSpriteAtlasUVCoords")[1]);
        Assert.Equal(new Vector4(0.5f, 0, 0, 0), material.GetVectorArray("mSpriteAtlasPivotCenters01")[1]);
    }

    [Fact]
    public void DistributionTextureKeepsOnlyCellsOverWhite()
    {
        Texture2D tex = new Texture2D(2, 1);
        tex.SetPixel(0, 0, Color.black);
        tex.SetPixel(1, 0, Color.white);
        // Black cells are dropped and white cells kept, which leaves two of the five grid columns.
        m_bb.AddUnitsWithTextureDistribution(true, tex, Vector2.zero, new Vector2(1, 1), 0.5f, out double potential);
        // The texture lies flipped over the bounds: its white right half covers x < 0.
        Assert.Equal(10, m_bb.Units.Count);
        Assert.All(m_bb.Units, u => Assert.True(u.Position.x < 0));
    }

    [Fact]
    public void CellsWithoutGroundOrOutsideHeightLimitAreDropped()
    {
        // A ground 4 wide leaves only two grid columns with ground under them, so the cells over
        // empty space are dropped.
        m_ground.size = new Vector3(4, 1, 20);
        m_bb.AddUnits(true, out double potential);
        Assert.Equal(10, m_bb.Units.Count);
        Assert.All(m_bb.Units, u => Assert.InRange(u.Position.x, -2f, 2f));
        // The 0.4 to 0.6 height window contains the ground top at 0.5, so all 10 units remain.
        m_bb.RestrictBoundsY = true;
        m_bb.RestrictBoundsYMin = 0.4f;
        m_bb.RestrictBoundsYMax = 0.6f;
        m_bb.AddUnits(true, out potential);
        // A second call with true gives 10 again, not 20, so units are not piled on top of the
        // earlier ones.
        Assert.Equal(10, m_bb.Units.Count);
        m_bb.AddUnits(false, out potential);
        Assert.Empty(m_bb.Units);
    }

    [Fact]
    public void PlantAndAddAtWorldPosWorkInLocalSpace()
    {
        // Unit positions are local, so world = local + (1, 2, 0).
        m_bb.transform.position = new Vector3(1, 2, 0);
        List<BillBoardUnit> units = new List<BillBoardUnit> { new BillBoardUnit(new Vector3(0, 5, 3), new Vector2(1, 1), 0) };
        Assert.True(m_bb.PlantBillboards(units));
        // Local x 0 is world x 1, which is over ground, so y drops to the ground top 0.5 minus 2 =
        // -1.5.
        Assert.Equal(new Vector3(0, -1.5f, 3), units[0].Position);
        units[0].Position.x = 30;
        // Local x 30 is world x 31, past the 20-wide ground, so the call returns false and the
        // point keeps its earlier values.
        Assert.False(m_bb.PlantBillboards(units));
        Assert.Equal(new Vector3(30, -1.5f, 3), units[0].Position);

        BillBoardUnit added = m_bb.AddUnitAtWorldPos(new Vector3(3, 0.5f, 2));
        // World (3, 0.5, 2) minus the offset (1, 2, 0) gives local (2, -1.5, 2).
        Assert.Equal(new Vector3(2, -1.5f, 2), added.Position);
        Assert.Same(added, Assert.Single(m_bb.Units));
    }

    [Fact]
    public void PartIndexPastLastPartWritesLastPart()
    {
        m_bb.Units.Add(new BillBoardUnit(Vector3.zero, new Vector2(1, 1), 5));
        m_bb.Refresh();
        // Index 5 with only two parts is written as the last part, 1.
        Assert.Equal(1f, Mesh.colors[0].a);
    }

    [Fact]
    public void SerializationCarriesUnitsThroughFloats()
    {
        // A negative width also survives the round trip.
        m_bb.Units.Add(new BillBoardUnit(new Vector3(1, 2, 3), new Vector2(-4, 5), 1));
        m_bb.OnBeforeSerialize();
        m_bb.Units.Clear();
        m_bb.OnAfterDeserialize();
        BillBoardUnit u = Assert.Single(m_bb.Units);
        Assert.Equal((new Vector3(1, 2, 3), new Vector2(-4, 5), 1), (u.Position, u.WorldSize, u.AtlasPartIdx));
        m_bb.Units.Clear();
        // An empty unit list flattens to an empty serializable array.
        m_bb.OnBeforeSerialize();
        Assert.Empty(m_bb.SerializableUnits);
    }

    [Fact]
    public void TransparencyModesSetQueueTagKeywordBlendAndCoverage()
    {
        m_bb.TransparencyMode = BillBoards.eTransparencyMode.BlendTransparent;
        m_bb.Refresh();
        Material mat = m_bb.GetComponent<MeshRenderer>().sharedMaterial;
        AssertMode(mat, RenderQueue.Transparent, "Transparent", true, BlendMode.SrcAlpha, BlendMode.OneMinusSrcAlpha, BlendMode.DstAlpha);
        m_bb.TransparencyMode = BillBoards.eTransparencyMode.Opaque;
        m_bb.Refresh();
        // Opaque means One/Zero blending with alpha test off, and blend-transparent turns alpha
        // test on.
        AssertMode(mat, RenderQueue.Geometry, "Opaque", false, BlendMode.One, BlendMode.Zero, BlendMode.Zero);
    }

    [Fact]
    public void FakeShadowKeywordFollowsShadowMode()
    {
        m_bb.CastShadows = BillBoards.eCastShadows.FakeProjection;
        m_bb.Refresh();
        MeshRenderer render = m_bb.GetComponent<MeshRenderer>();
        Assert.True(render.sharedMaterial.IsKeywordEnabled("FAKE_SHADOW_TEXTURE"));
        m_bb.CastShadows = BillBoards.eCastShadows.Off;
        m_bb.Refresh();
        Assert.False(render.sharedMaterial.IsKeywordEnabled("FAKE_SHADOW_TEXTURE"));
        // Turning shadows off also turns off the renderer's own shadow casting.
        Assert.Equal(ShadowCastingMode.Off, render.shadowCastingMode);
    }

    /// <summary>
    /// The source blend is expected for both color and alpha, and alpha-to-coverage is expected to
    /// be 0 in every mode.
    /// </summary>
    static void AssertMode(Material mat, RenderQueue queue, string type, bool alphaTest, BlendMode src, BlendMode dst, BlendMode dstAlpha)
    {
        Assert.Equal((int)queue, mat.renderQueue);
        Assert.Equal(type, mat.GetTag("RenderType", false));
        Assert.Equal(alphaTest, mat.IsKeywordEnabled("_ALPHATEST_ON"));
        string[] names = { "_SrcBlend", "_DstBlend", "_SrcBlendAlpha", "_DstBlendAlpha", "_AlphaToCoverage" };
        Assert.Equal(new[] { (float)src, (float)dst, (float)src, (float)dstAlpha, 0f }, names.Select(mat.GetFloat).ToArray());
    }

    [Fact]
    public void UpdateSortsFarToNearAndCullsPastMaxPlusFade()
    {
        // The units get indices 0, 1 and 2 at x 0, 4 and -6.
        foreach (float x in new[] { 0f, 4f, -6f })
        {
            m_bb.Units.Add(new BillBoardUnit(new Vector3(x, 0, 0), new Vector2(1, 1), 0));
        }
        m_cam.position = new Vector3(10, 0, 0);
        Engine.RunFrame();
        // From x 10 the distances are 10, 6 and 16, so far to near is 2, 0, 1.
        Assert.Equal(new[] { 2, 0, 1 }, Mesh.GetIndices(0));
        m_cam.position = new Vector3(-10, 0, 0);
        Engine.RunFrame();
        // From x -10 the distances are 10, 14 and 4, which gives 1, 0, 2.
        Assert.Equal(new[] { 1, 0, 2 }, Mesh.GetIndices(0));

        // The mesh bounds reach x -6.5, so 15 (max 10 + fade 5) lies between x -21.4 and -21.6.
        MeshRenderer renderer = m_bb.GetComponent<MeshRenderer>();
        m_bb.DistanceCullingEnabled = true;
        m_bb.DistanceCullingMax = 10;
        m_bb.DistanceCullingFade = 5;
        m_cam.position = new Vector3(-21.6f, 0, 0);
        Engine.RunFrame();
        // From x -21.6 to the bounds edge at -6.5 is 15.1, past 15, so the renderer is off; from
        // -21.4 it is 14.9, so it is on.
        Assert.False(renderer.enabled);
        m_cam.position = new Vector3(-21.4f, 0, 0);
        Engine.RunFrame();
        Assert.True(renderer.enabled);
    }

    [Fact]
    public void EstimatedMinSeparationGivesVertexCap()
    {
        m_bb.RestrictToBounds = new Bounds(Vector3.zero, new Vector3(100, 0, 100));
        // Feeding the estimated separation back in brings the estimated count to within one of the
        // vertex cap.
        m_bb.mMinBillboardSeparation = m_bb.EstimatedMinSeparation;
        Assert.InRange(m_bb.EstimatedNumberOfBillboardsInBounds, BillBoards.MaxVertexCount - 1, BillBoards.MaxVertexCount);
    }

    [Fact]
    public void RemoveIndicesFromArrayDropsThemInAnyOrder()
    {
        // The indices come in descending order (3, 1), yet "b" and "d" are both removed.
        Assert.Equal(new[] { "a", "c", "e" }, BillBoards.RemoveIndicesFromArray(new[] { "a", "b", "c", "d", "e" }, new[] { 3, 1 }));
    }
}
