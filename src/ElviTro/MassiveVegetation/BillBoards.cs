/*
 * Scatters sprite billboards over an area and draws them as one point mesh, where each unit
 * becomes a single vertex that the shader "ElviTro/BillBoard GeomShader" expands using the size
 * and atlas index stored in the vertex color. Units are created on a grid by AddUnits or
 * AddUnitsWithTextureDistribution, or one at a time by AddUnitAtWorldPos, and live in Units, which
 * Unity persists through the flat SerializableUnits array in the serialization callbacks. Refresh
 * pushes every setting into the shared material, rebuilds the mesh from Units and sorts it. Update
 * then hides the renderer by distance and re-sorts the points whenever the camera moves. Changes
 * to Units show only after the next Refresh.
 */
namespace ElviTro.MassiveVegetation {
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Rendering;
    using System;

    /// <summary>
    /// With ExecuteInEditMode, Start and Update also run in the editor, so the mesh is built and
    /// sorted in the scene view too, where GetCurrentCamera can return Camera.current.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [AddComponentMenu("ElviTro/BillBoards")]
    public class BillBoards : MonoBehaviour, ISerializationCallbackReceiver
    {

        /// <summary>
        /// FakeProjection keeps real shadow casting on and also enables FAKE_SHADOW_TEXTURE,
        /// passing FakeShadowTexture and FakeShadowHeight to the material.
        /// </summary>
        public enum eCastShadows {
            Off,
            On,
            FakeProjection
        }
        /// <summary>
        /// Names the two ways of filling the bounds: a plain jittered grid, or the same grid masked
        /// by a distribution texture.
        /// </summary>
        public enum eDistributionType {
            Regular,
            TextureBased
        }
        /// <summary>
        /// LookCameraPosition enables BILLBOARDS_LOOK_CAMERAPOS and sends BillboardsVerticality.
        /// LookCameraDirection disables the keyword and forces verticality to 1.
        /// </summary>
        public enum eRotationMode {
            RotateY_LookCameraPosition,
            RotateY_LookCameraDirection
        }
        /// <summary>
        /// SetAtlasInformationToShader turns each mode into a render queue, a RenderType tag, the
        /// _ALPHATEST_ON keyword, blend factors and _AlphaToCoverage.
        /// </summary>
        public enum eTransparencyMode {
            Opaque,
            CutOffAlphaTest,
            CutOffAlphaToCoverage,
            BlendTransparent,
        }
       
        //####################################################################
        [SerializeField] public eRotationMode RotationMode = eRotationMode.RotateY_LookCameraDirection;
        [SerializeField] public eTransparencyMode TransparencyMode = eTransparencyMode.CutOffAlphaToCoverage;
        [SerializeField] public bool ReceiveShadows = false;
        [SerializeField] public bool ReceiveLighting = false;
        /// <summary>
        /// Sent as _BottomVertsLightMultiplier = clamp01(1 - amount), so 0.3 gives 0.7 and anything
        /// above 1 gives 0.
        /// </summary>
        [SerializeField] public float AmbientOcclusionAmount = 0f;
        /// <summary>
        /// Applied in Refresh to the atlas texture's mipMapBias, not to the material.
        /// </summary>
        [SerializeField] public float MipMapBias = 0.0f;
        [SerializeField] public bool DepthSortingEnabled = true;
        /// <summary>
        /// Not serialized. RefreshMesh sets it to true only when Units is non-empty.
        /// </summary>
        [System.NonSerialized] public bool mAutoRefreshInEditor = true;
        [SerializeField] public bool DistanceCullingEnabled =false;        
        [SerializeField] public bool mWindAnimationEnabled = false;        
        [SerializeField] public bool mDoubleBillboardAnimation=false;        

        /// <summary>
        /// Refresh assigns this sprite's texture as the material's main texture. The UVs come from
        /// mParts, not from this sprite.
        /// </summary>
        [SerializeField] [Tooltip("Sprite to be used as TextureAtlas. You can set this property to the main Sprite asset, or to any of its individual child sprites (sub-assets)")] public Sprite SpriteAtlas;
        [SerializeField] public Texture2D FakeShadowTexture;
        [SerializeField] public float FakeShadowHeight = 0f;
        [SerializeField] public MeshRenderer RestrictToBoundsMeshRenderer = null;
        /// <summary>
        /// Grid generation transforms this box's center and min as local points with
        /// localToWorldMatrix, but uses its size unscaled as the world X-Z extent.
        /// EstimatedMinSeparation and the estimate properties read only its X and Z size.
        /// </summary>
        [SerializeField] public Bounds RestrictToBounds = new Bounds();
        [SerializeField] public bool RestrictBoundsY = false;
        /// <summary>
        /// Checked against each grid point's world Y, after ground snapping, only when
        /// RestrictBoundsY is true.
        /// </summary>
        [SerializeField] public float RestrictBoundsYMin = float.MinValue;
        [SerializeField] public float RestrictBoundsYMax = float.MaxValue;

        /// <summary>
        /// The texture, offset, tiling and threshold fields have the same types as the masking
        /// parameters of AddUnitsWithTextureDistribution.
        /// </summary>
        [SerializeField] public Texture2D DistributionTexture = null;
        [SerializeField] public Vector2 DistributionTextureOffset = new Vector2(0, 0);
        [SerializeField] public Vector2 DistributionTextureTile = new Vector2(1,1);
        [SerializeField] public float DistributionTextureDrawHeightPercent = 0.5f;
        [SerializeField] public float DistributionTextureDrawAlpha = 0.5f;
        [SerializeField] public float DistributionTextureThreshold = 0.5f;

        /// <summary>
        /// The working list of units. It is rebuilt from SerializableUnits after deserialization
        /// and packed back into it before serialization, so it is not serialized itself.
        /// </summary>
        [System.NonSerialized] [HideInInspector] public List<BillBoardUnit> Units = new List<BillBoardUnit>();
        /// <summary>
        /// Atlas parts. A unit's AtlasPartIdx indexes this array, and the shader receives at most
        /// the first 128 entries.
        /// </summary>
        [HideInInspector] [SerializeField] public SpriteInfo[] mParts = new SpriteInfo[0];
        /// <summary>
        /// Grid step in world units. A value of zero or less makes AddUnitsWithTextureDistribution
        /// add nothing and the X/Z estimates return 0.
        /// </summary>
        [SerializeField] public float mMinBillboardSeparation = 2.0f;                
        /// <summary>
        /// Maximum jitter, plus or minus, applied once to the grid origin and again to every grid
        /// point, in world units.
        /// </summary>
        [SerializeField] public float mGenerationRandomRange = 0.2f;
        [SerializeField] public int PaginationUnitsPerPage = 500;
        /// <summary>
        /// -1 sets every bit, so ground raycasts hit all layers by default.
        /// </summary>
        [SerializeField] public LayerMask mCollisionLayerMask = -1; // Everything        
        [SerializeField] public Color ColorTint = Color.white;
        [SerializeField] public float AlphaCutoff = 0.5f;
        [SerializeField] public float ShadowsStrength = 0.65f;
        [SerializeField] public float LightAmbient = 0.35f;
        [SerializeField] public float LightIntensity = 1f;
        [SerializeField] public eCastShadows CastShadows = eCastShadows.On;
        [SerializeField] public float BillboardsVerticality = 1f;
        [SerializeField] public float OverallScaleMultiplier = 1f;
        [SerializeField] public float OverallHeightMultiplier = 1f;
        [SerializeField] public Vector2 ColliderDefaultSize = new Vector2(1f, 1f);

        /// <summary>
        /// Cache of mesh vertices in world space used by SortMeshVertices. RefreshMesh sets it to
        /// null, and a transform change or a vertex count change also forces a rebuild.
        /// </summary>
        [System.NonSerialized] public Vector3[] mWorldVertices;
        /// <summary>
        /// Snapshot of the transform taken when mWorldVertices was built. It is compared on every
        /// sort to detect movement.
        /// </summary>
        protected Vector3 mLastTransformPos;
        protected Quaternion mLastTransformRot;
        protected Vector3 mLastTransformScale;
        protected MeshFilter mMeshFilter;// Our own mesh
        protected MeshRenderer mRender = null;
        protected Material mMaterial = null;
        /// <summary>
        /// Reset to true each Update. It is false only on the frame distance culling switches the
        /// renderer off, which skips sorting for that frame.
        /// </summary>
        private bool mVisible = false;

        [SerializeField] public bool DrawLabelsInEditor = true;        
        [SerializeField] public float DistanceCullingMax = 999f;
        [SerializeField] public float DistanceCullingFade = 30f;
        /// <summary>
        /// Camera position at the last sort. Refresh sets it far away so the next sort is not
        /// skipped by the small-movement check.
        /// </summary>
        Vector3 DepthSortingLastCamPosition = Vector3.zero;
        [SerializeField] public bool mCheckGroundInMultiCreate = true;

        [SerializeField] public float mWindSpeed = 0.5f;
        [SerializeField] public float mWindDistortion = 3f;

        [SerializeField] public eDistributionType DistributionType = eDistributionType.Regular;
        public static GameObject EditorBillBoard;

        /// <summary>
        /// Six floats per unit: position x, y, z, world width, world height, atlas part index.
        /// Three units take 18 floats.
        /// </summary>
        [SerializeField] public float[] SerializableUnits = null;
        
        //###############################################################################
        public static int MaxVertexCount
        {
            get
            {
                // Caps grid generation at this many units and is the divisor in
                // EstimatedMinSeparation.
                return 65534;
            }
        }

        //###############################################################################
        public int Count
        {
            get
            {
                // Counts the vertices of the current mesh, which equal Units.Count as of the last
                // RefreshMesh. Units added since are not counted until the next Refresh.
                if(mMeshFilter==null || mMeshFilter.sharedMesh==null)
                {
                    return 0;
                }
                return mMeshFilter.sharedMesh.vertexCount;
            }
        }

        //##############################################################################
        public float EstimatedMinSeparation
        {
            get
            {
                float area = RestrictToBounds.size.x * RestrictToBounds.size.z;
                if (area > 0)
                {
                    // The separation at which EstimatedNumberOfBillboardsInBounds reaches the vertex
                    // cap: the square root of the bounds' X-Z area over MaxVertexCount, so 100 by 100
                    // gives about 0.39. A zero or negative area returns 0.001.
                    float est = Mathf.Sqrt((float)area / (float)MaxVertexCount);                    
                    return est;
                }
                return 0.001f;
            }
        }

        //###############################################################################
        public float EstimatedNumberOfBillboardsInBoundsX
        {
            get
            {
                if (mMinBillboardSeparation > 0)
                {
                    // Fractional count along X. A 100-unit width with separation 2 gives 50, and
                    // width 5 with separation 2 gives 2.5.
                    return RestrictToBounds.size.x / mMinBillboardSeparation;
                }
                return 0;
            }
        }

        //###############################################################################
        public float EstimatedNumberOfBillboardsInBoundsZ
        {
            get
            {
                if (mMinBillboardSeparation > 0)
                {
                    return RestrictToBounds.size.z / mMinBillboardSeparation;
                }
                return 0;
            }
        }
        
        //###############################################################################
        public int EstimatedNumberOfBillboardsInBounds
        {
            get
            {
                // Product of the X and Z estimates, capped at 1e8 and truncated to at least 1. 50
                // by 25 gives 1250, and a zero separation gives 0 and then 1.
                double trueSize = Mathf.Min(100000000f, EstimatedNumberOfBillboardsInBoundsX * EstimatedNumberOfBillboardsInBoundsZ);        
                return Mathf.Max(1, (int)trueSize);
            }
        }

        //####################################################################
        protected virtual void MyBeforeSerialize()
        {
            // Packs each unit into six floats in the order MyAfterDeserialize reads them. It is
            // virtual so subclasses can add data.
            if (Units.Count > 0)
            {
                SerializableUnits = new float[Units.Count * 6];
                int arrayIdx = 0;
                for (int x = 0; x < Units.Count; x++)
                {
                    BillBoardUnit bb = Units[x];
                    SerializableUnits[arrayIdx++] = bb.Position.x;
                    SerializableUnits[arrayIdx++] = bb.Position.y;
                    SerializableUnits[arrayIdx++] = bb.Position.z;
                    SerializableUnits[arrayIdx++] = bb.WorldSize.x;
                    SerializableUnits[arrayIdx++] = bb.WorldSize.y;
                    // The part index is stored as a float, which holds small integers exactly and
                    // is truncated back on load.
                    SerializableUnits[arrayIdx++] = (float)bb.AtlasPartIdx;
                }
            }
            else
            {
                // No units gives an empty array rather than null, and loading that array produces
                // an empty Units list.
                this.SerializableUnits = new float[0];
            }
        }

        //####################################################################
        protected virtual void MyAfterDeserialize()
        {
            // Units is cleared first, so a null or empty array leaves no units.
            this.Units.Clear();
            if (this.SerializableUnits!=null && SerializableUnits.Length != 0)
            {
                BillBoardUnit[] tmpUnits = new BillBoardUnit[SerializableUnits.Length / 6];
                int unitIdx = 0;
                // pos and sz are reused across iterations. Vector3 and Vector2 are structs passed
                // by value, so each unit gets its own copy.
                Vector3 pos = new Vector3();
                Vector2 sz = new Vector2();
                for (int x = 0; x < SerializableUnits.Length; x+=6)
                {
                    pos.x = SerializableUnits[x];
                    pos.y = SerializableUnits[x+1];
                    pos.z = SerializableUnits[x+2];
                    sz.x = SerializableUnits[x+3];
                    sz.y = SerializableUnits[x+4];
                    int partIdx = (int)SerializableUnits[x + 5];
                    tmpUnits[unitIdx] = new BillBoardUnit(pos, sz, partIdx);
                    unitIdx++;
                }
                this.Units = tmpUnits.ToList();
            }
        }

        /// <summary>
        /// Unity's serialization callbacks forward to the virtual pair, so subclasses override
        /// those instead.
        /// </summary>
        public void OnBeforeSerialize()
        {
            MyBeforeSerialize();
        }
        public void OnAfterDeserialize()
        {
            MyAfterDeserialize();            
        }
         //####################################################################
         public static T[] RemoveIndicesFromArray<T>(T[] array, IList<int> indices)
         {
             var sorted = indices.ToArray();
             Array.Sort(sorted);
             var modified = new T[array.Length - indices.Count];
             for (int source = 0, destination = 0, rem = 0; source < array.Length; source++)
             {
                 bool removeItem = false;
                 // See if current index should be removed.
                 if (rem < sorted.Length && source == sorted[rem]) { ++rem; removeItem = true; }

                 // Copy the current item to its new location in the destination array, if needed.
                 if (!removeItem) modified[destination++] = array[source];
             }

             return modified;
         }


         /// <summary>
         /// Returns a new array one element longer with newItem last. The input array is left as it
         /// was.
         /// </summary>
         public static T[] AddItemToArray<T>(T[] array, T newItem)
         {
             var modified = new T[array.Length + 1];
             System.Array.Copy(array, modified, array.Length);
             modified[modified.Length - 1] = newItem;
             return modified;
         }

         //####################################################################
         protected void ConfigureAlphaBlending(bool pBlendingEnabled)
         {
             // Opaque blending: One/Zero lets the fragment replace the destination. Depth writes
             // stay on in both branches.
             if (pBlendingEnabled == false)
             {
                 mRender.sharedMaterial.SetFloat("_SrcBlend", (float)(int)BlendMode.One);
                 mRender.sharedMaterial.SetFloat("_DstBlend", (float)(int)BlendMode.Zero);
                 mRender.sharedMaterial.SetFloat("_SrcBlendAlpha", (float)(int)BlendMode.One);
                 mRender.sharedMaterial.SetFloat("_DstBlendAlpha", (float)(int)BlendMode.Zero);              
                 mRender.sharedMaterial.SetFloat("_ZWrite", (float)1);
             }
             else
             {
                 // Standard alpha blending for color (SrcAlpha, OneMinusSrcAlpha). The alpha
                 // channel uses SrcAlpha/DstAlpha factors.
                 mRender.sharedMaterial.SetFloat("_SrcBlend", (float)(int)BlendMode.SrcAlpha);
                 mRender.sharedMaterial.SetFloat("_DstBlend", (float)(int)BlendMode.OneMinusSrcAlpha);
                 mRender.sharedMaterial.SetFloat("_SrcBlendAlpha", (float)(int)BlendMode.SrcAlpha);
                 mRender.sharedMaterial.SetFloat("_DstBlendAlpha", (float)(int)BlendMode.DstAlpha);              
                 mRender.sharedMaterial.SetFloat("_ZWrite", (float)1);
             }

         }

        //####################################################################
        protected virtual void SetAtlasInformationToShader()
        {
            // Fixed 128-slot arrays. Parts past index 127 are dropped by the break, and a part
            // with a null sprite leaves its slot as a zero vector.
            Vector4[] uvs = new Vector4[128];
            Vector4[] pivotCenters = new Vector4[128];
            int idx = -1;
            foreach (SpriteInfo bbp in mParts)
            {
                // Runs before the null-sprite check, so pivot data is recalculated even for parts
                // whose slot stays empty.
                bbp.CalcPivotCenter();
                // idx follows the part's position in mParts, which is the AtlasPartIdx the shader
                // looks up in these arrays.
                idx++;
                if (idx >= uvs.Length)
                {
                    break;
                }
                if(bbp.Sprite==null)
                {
                    continue;
                }
                Vector2 topLeft = bbp.UVTopLeft;
                Vector2 bottomRight = bbp.UVBottomRight;
                uvs[idx] = new Vector4(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y);
                pivotCenters[idx] = new Vector4(bbp.XCenter01, bbp.YCenter01,0,0);
            }
            mRender.sharedMaterial.SetVectorArray("mSpriteAtlasUVCoords", uvs);
            mRender.sharedMaterial.SetVectorArray("mSpriteAtlasPivotCenters01", pivotCenters);
            mRender.receiveShadows = ReceiveShadows;
            if (ReceiveLighting == true)
            {
                mRender.sharedMaterial.EnableKeyword("LIGHTING_ON");
                // Ambient is only sent while lighting is on. Intensity below is always sent,
                // clamped to 0..3.
                mRender.sharedMaterial.SetFloat("_LightAmbient", Mathf.Clamp01(LightAmbient));
            }
            else
            {
                mRender.sharedMaterial.DisableKeyword("LIGHTING_ON");
            }
            mRender.sharedMaterial.SetFloat("_LightIntensity", Mathf.Clamp(LightIntensity,0f,3f));
            mRender.sharedMaterial.SetFloat("_ShadowsStrength", Mathf.Clamp01(ShadowsStrength));
            mRender.sharedMaterial.SetFloat("_BottomVertsLightMultiplier", Mathf.Clamp01(1f-AmbientOcclusionAmount));
            mRender.sharedMaterial.SetFloat("_Cutoff", Mathf.Clamp01(AlphaCutoff));
            mRender.sharedMaterial.color = ColorTint;

            if (RotationMode == eRotationMode.RotateY_LookCameraPosition)
            {                
                // Verticality is sent unclamped, and only in this mode.
                mRender.sharedMaterial.SetFloat("_BillboardsVerticality", BillboardsVerticality);
                mRender.sharedMaterial.EnableKeyword("BILLBOARDS_LOOK_CAMERAPOS");
            }
            else
            {
                mRender.sharedMaterial.DisableKeyword("BILLBOARDS_LOOK_CAMERAPOS");
                mRender.sharedMaterial.SetFloat("_BillboardsVerticality", 1f);
            }

            switch (TransparencyMode)
            {
                case eTransparencyMode.BlendTransparent:
                    // Transparent queue with blending on and alpha-to-coverage off.
                    mRender.sharedMaterial.renderQueue = (int)RenderQueue.Transparent;
                    mRender.sharedMaterial.SetOverrideTag("RenderType", "Transparent");                    
                    mRender.sharedMaterial.EnableKeyword("_ALPHATEST_ON");                    
                    ConfigureAlphaBlending(true);
                    mRender.sharedMaterial.SetFloat("_AlphaToCoverage", 0f);
                    break;
                case eTransparencyMode.CutOffAlphaToCoverage:
                    // Alpha-test queue with blending off and alpha-to-coverage on, so cutout edges
                    // are resolved by MSAA coverage.
                    mRender.sharedMaterial.renderQueue = (int)RenderQueue.AlphaTest;
                    mRender.sharedMaterial.SetOverrideTag("RenderType", "TransparentCutout");
                    mRender.sharedMaterial.EnableKeyword("_ALPHATEST_ON");
                    {
                        ConfigureAlphaBlending(false);
                        mRender.sharedMaterial.SetFloat("_AlphaToCoverage", 1f);
                    }                                        
                    break;
                case eTransparencyMode.CutOffAlphaTest:
                    // Same as the coverage mode, but with _AlphaToCoverage 0 for a hard cutoff.
                    mRender.sharedMaterial.renderQueue = (int)RenderQueue.AlphaTest;                    
                    mRender.sharedMaterial.SetOverrideTag("RenderType", "TransparentCutout");
                    mRender.sharedMaterial.EnableKeyword("_ALPHATEST_ON");
                    {
                        ConfigureAlphaBlending(false);
                        mRender.sharedMaterial.SetFloat("_AlphaToCoverage", 0f);
                    }                    
                    break;
                case eTransparencyMode.Opaque:
                    // Geometry queue. This is the only mode that disables _ALPHATEST_ON.
                    mRender.sharedMaterial.renderQueue = (int)RenderQueue.Geometry;
                    mRender.sharedMaterial.SetOverrideTag("RenderType", "Opaque");
                    mRender.sharedMaterial.DisableKeyword("_ALPHATEST_ON");
                    {
                        ConfigureAlphaBlending(false);
                        mRender.sharedMaterial.SetFloat("_AlphaToCoverage", 0f);
                    }                    
                    break;
            }

            switch (CastShadows)
            {
                case eCastShadows.FakeProjection:
                    mRender.shadowCastingMode = ShadowCastingMode.On;
                    mRender.sharedMaterial.EnableKeyword("FAKE_SHADOW_TEXTURE");
                    mRender.sharedMaterial.SetTexture("_FakeShadowTex", FakeShadowTexture);
                    mRender.sharedMaterial.SetFloat("_FakeShadowHeight", FakeShadowHeight);                    
                    break;
                case eCastShadows.On:
                    mRender.shadowCastingMode = ShadowCastingMode.On;
                    mRender.sharedMaterial.DisableKeyword("FAKE_SHADOW_TEXTURE");                    
                    break;
                case eCastShadows.Off:
                    mRender.shadowCastingMode = ShadowCastingMode.Off;                    
                    mRender.sharedMaterial.DisableKeyword("FAKE_SHADOW_TEXTURE");
                    break;
            }

            // DOUBLE_BILLBOARD can only be on while wind animation is on. Turning wind off clears
            // both keywords.
            if (mWindAnimationEnabled)
            {
                mRender.sharedMaterial.EnableKeyword("WIND_ANIMATION_ON");
                mRender.sharedMaterial.SetFloat("_WindDistortion", mWindDistortion);
                mRender.sharedMaterial.SetFloat("_WindSpeed", mWindSpeed);
                if (mDoubleBillboardAnimation)
                {
                    mRender.sharedMaterial.EnableKeyword("DOUBLE_BILLBOARD");
                }
                else
                {
                    mRender.sharedMaterial.DisableKeyword("DOUBLE_BILLBOARD");
                }
               
            }
            else
            {
                mRender.sharedMaterial.DisableKeyword("WIND_ANIMATION_ON");
                mRender.sharedMaterial.DisableKeyword("DOUBLE_BILLBOARD");
            }

            if (DistanceCullingEnabled)
            {
                mRender.sharedMaterial.EnableKeyword("DISTANCE_CULLING");
                // Distances are sent squared: a max of 999 becomes 998001 and a fade of 30 becomes
                // 900.
                mRender.sharedMaterial.SetFloat("_DistanceCullingMaxSq", DistanceCullingMax * DistanceCullingMax);
                mRender.sharedMaterial.SetFloat("_DistanceCullingFadeSq", DistanceCullingFade * DistanceCullingFade);
            }
            else
            {
                mRender.sharedMaterial.DisableKeyword("DISTANCE_CULLING");

            }

            // Both multipliers are sent unclamped on every call.
            mRender.sharedMaterial.SetFloat("_OverallScaleMultiplier", OverallScaleMultiplier);
            mRender.sharedMaterial.SetFloat("_OverallHeightMultiplier", OverallHeightMultiplier);

        }

        //####################################################################
        public virtual void Refresh()
        {
            // Forces the next SortMeshVertices to run even if the camera has not moved.
            DepthSortingLastCamPosition = new Vector3(-9999f, -9999f, -9999f);
            mRender = gameObject.GetComponent<MeshRenderer>();
            if (mRender.IsNull())
            {
                mRender = this.gameObject.AddComponent<MeshRenderer>();
            }

            // The first call adopts whatever material the renderer already has. Later calls keep
            // reusing mMaterial.
            if (mMaterial == null)
            {
                mMaterial = mRender.sharedMaterial;
            }

            // With no usable material or shader, a new material is built from the billboard
            // shader. If that shader is missing, Refresh logs an error and stops before touching
            // the mesh.
            if (mMaterial.IsNull() || mMaterial.shader.IsNull())
            {
                Shader s = Shader.Find("ElviTro/BillBoard GeomShader");
                if (s.IsNull())
                {
                    Debug.LogError("Billboard GeomShader not found. MassiveVegetation Billboards require this component. This might happen if you just imported the package, try to refresh the scene and if the error persists, try re-importing the package from the asset store");
                    return;
                }
                mMaterial = new UnityEngine.Material(s);                
            }

            mRender.sharedMaterial = mMaterial;

            if(!this.SpriteAtlas.IsNull())
            {                
                mMaterial.mainTexture = this.SpriteAtlas.texture;
                if (!mMaterial.mainTexture.IsNull())
                {
                    mMaterial.mainTexture.mipMapBias = MipMapBias;
                }
            }

            // With no parts, Refresh stops after the texture setup. Shader arrays and the mesh are
            // left as they were.
            if (mParts.Length == 0)
            {
                return;
            }

            SetAtlasInformationToShader();

            mMeshFilter = gameObject.GetComponent<MeshFilter>();
            if (mMeshFilter.IsNull())
            {
                mMeshFilter = this.gameObject.AddComponent<MeshFilter>();
            }

            // RefreshMesh needs the MeshFilter fetched just above. Sorting runs afterwards because
            // it reorders the new mesh's indices.
            RefreshMesh();

            if (DepthSortingEnabled)
            {
                SortMeshVertices();
            }
        }

        //###############################################################################
        Camera GetCurrentCamera()
        {
            // Prefers the camera currently rendering, which includes the scene view camera in the
            // editor, and falls back to Camera.main.
            if (Camera.current.IsNull() == false)
            {
                return Camera.current;
            }
            return Camera.main;
        }

        //###############################################################################
        public virtual void SortMeshVertices()
        {            
            if (mMeshFilter.IsNull())
            {
                return;
            }
            Mesh m = mMeshFilter.sharedMesh;
            if (m.IsNull())
            {
                return;
            }
            Camera cam = GetCurrentCamera();

            Vector3 camPos = cam.transform.position;
            Vector3 diff = camPos - DepthSortingLastCamPosition;
            // Skips sorting when the camera moved less than about 0.032 units, the square root of
            // 0.001, since the last sort.
            if (diff.sqrMagnitude < 0.001f)
            {
                return;
            }
            
            // Rebuilds the world-space cache only when the vertex count or the transform's
            // position, rotation or scale changed. Otherwise sorting reuses it.
            if (mWorldVertices == null || mWorldVertices.Length != m.vertices.Length
                || mLastTransformPos != this.transform.position
                || mLastTransformRot != this.transform.rotation
                || mLastTransformScale != this.transform.localScale
                )
            {
                // Mesh.vertices returns a copy, so it is read once into a local before the loop.
                Vector3[] localVertices = m.vertices;
                mWorldVertices = new Vector3[localVertices.Length];
                for (int x = 0; x < localVertices.Length; x++)
                {
                    mWorldVertices[x] = this.transform.TransformPoint(localVertices[x]);
                }
                mLastTransformPos = this.transform.position;
                mLastTransformRot = this.transform.rotation;
                mLastTransformScale = this.transform.localScale;
            }

            // The indices are vertex numbers. The negated comparison sorts them by descending
            // distance, so far points come first: distances 9 and 4 put the 9 first, drawing back
            // to front for blending.
            int[] indices = m.GetIndices(0);
            System.Array.Sort(indices, (int x, int y) =>
            {                                
                Vector3 delta = camPos - mWorldVertices[x];
                float lenA = delta.sqrMagnitude;
                return -lenA.CompareTo((camPos - mWorldVertices[y]).sqrMagnitude);
            });


            // Writes the reordered indices back as points in submesh 0, then records the camera
            // position for the movement check.
            m.SetIndices(indices, MeshTopology.Points, 0);
            DepthSortingLastCamPosition = camPos;
        }

        //####################################################################
        protected virtual void RefreshMesh()
        {
            // The previous generated mesh is destroyed explicitly, since each refresh allocates a
            // new one.
            if (!mMeshFilter.IsNull() && !mMeshFilter.sharedMesh.IsNull())
            {
                DestroyImmediate(mMeshFilter.sharedMesh);
            }
            mMeshFilter.sharedMesh = null;

            Mesh m = new UnityEngine.Mesh();
            // The mesh is kept out of saved scenes and builds and is not unloaded as unused. It is
            // regenerated from Units instead.
            m.hideFlags = HideFlags.DontUnloadUnusedAsset | HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;
            mAutoRefreshInEditor = (Units.Count > 0);
            int numLocalVertices = Units.Count;

            // With no units, the filter is left without a mesh, so Count returns 0 and sorting
            // returns early.
            if (numLocalVertices == 0)
            {
                DestroyImmediate(m);
                return;
            }

            if (DepthSortingEnabled)
            {
                // Marked dynamic because SortMeshVertices rewrites the index buffer whenever the
                // camera moves.
                m.MarkDynamic();
            }

            // Create our custom mesh
            Vector3[] vertices = new Vector3[numLocalVertices];
            int[] indices = new int[numLocalVertices];
            Color[] colors = new Color[numLocalVertices];
            int vertIdx = -1;
            Bounds bnds = new Bounds();
            foreach (BillBoardUnit bbu in Units)
            {
                vertIdx++;
                vertices[vertIdx] = new Vector4(bbu.Position.x, bbu.Position.y, bbu.Position.z, vertIdx);
                // Indices start as the identity order. Sorting later permutes them.
                indices[vertIdx] = vertIdx;
                // The vertex color carries per-unit data rather than a tint. Red and green hold
                // the world width and height, and alpha holds the atlas part index clamped to
                // 0..mParts.Length - 1, the last part, as RandSizeBillBoard clamps it.
                colors[vertIdx] = new Color(bbu.WorldSize.x, bbu.WorldSize.y, 0, Mathf.Clamp(bbu.AtlasPartIdx, 0, mParts.Length - 1));                
                // Each unit adds a box centered on its local position, with its width on X and Z
                // and its height on Y.
                bnds.Encapsulate(new Bounds(bbu.Position, new Vector3(bbu.WorldSize.x, bbu.WorldSize.y, bbu.WorldSize.x)));
            }

            // Generate this mesh            
            m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.vertices = vertices;
            m.SetIndices(indices, MeshTopology.Points, 0);
            m.colors = colors;
            m.bounds = bnds;

            // Clearing the cache makes the next sort recompute world positions for the new
            // vertices.
            mWorldVertices = null;

            // Set mesh to self
            mMeshFilter.sharedMesh = m;
        }



        //####################################################################
        public static bool RayCastWorldPos( Vector3 pWorldPos, out RaycastHit hitInfo, LayerMask collisionLayerMask)
        {
            // Casts straight down from 100 units above the point with unlimited length, so a
            // collider up to 100 units above the point is hit before the ground beneath it.
            return Physics.Raycast(new Ray(pWorldPos + Vector3.up * 100f, Vector3.down), out hitInfo, float.MaxValue, collisionLayerMask.value);
        }

        //####################################################################
        public bool PlantBillboards(ICollection<BillBoardUnit> pUnits)
        {
            // Returns true if at least one unit was planted. Units whose ray misses keep their
            // position.
            bool success = false;
            foreach (BillBoardUnit bbu in pUnits)
            {
                success |= PlantBillboard(bbu);
            }
            return success;
        }

        //####################################################################
        public bool PlantBillboard(BillBoardUnit p)
        {
            RaycastHit hitInfo;
            // The unit's local position is converted to world space for the ray, and the hit point
            // is converted back to local space before being stored.
            bool result = RayCastWorldPos(transform.TransformPoint(p.Position), out hitInfo, mCollisionLayerMask);
            if (result == false)
            {
                return false;
            }
            p.Position = transform.InverseTransformPoint(hitInfo.point);            
            return true;
        }

        //####################################################################
        public bool RandSize(ICollection<BillBoardUnit> pUnits)
        {
            foreach (BillBoardUnit bbu in pUnits)
            {
                RandSizeBillBoard(bbu);
            }
            return true;
        }

        //#####################################################################
        public bool RandSizeBillBoard(BillBoardUnit p, bool pAllowAspectChange=false)
        {
            // The index is clamped into 0..mParts.Length - 1, so -1 uses part 0 and too large an
            // index uses the last part.
            int idx = Mathf.Clamp(p.AtlasPartIdx, 0, mParts.Length-1);
            p.RandomizeSize(mParts[idx].DefaultWorldSize, mParts[idx].AllowedWorldSizeVariation, mParts[idx].Aspect, pAllowAspectChange, mParts[idx].AllowSpriteFlip);
            return true;
        }

        //####################################################################
        protected List<int> GetListOfSpriteIndicesEnabled()
        {
            // Returns the positions of enabled parts in mParts order. Enabled flags [true, false,
            // true] give [0, 2].
            List<int> spriteIndices = new List<int>();
            int textureIdx = -1;
            foreach (SpriteInfo spi in mParts)
            {
                textureIdx++;
                if (spi.Enabled == false)
                {
                    continue;
                }
                spriteIndices.Add(textureIdx);
            }
            return spriteIndices;
        }

        //####################################################################
        protected int GetRandomSpriteIdx()
        {
            List<int> spriteIndices = GetListOfSpriteIndicesEnabled();
            return GetRandomSpriteIdx(spriteIndices);
        }

        //####################################################################
        protected int GetRandomSpriteIdx(List<int> spriteIndices)
        {
            // Returns -1 when no part is enabled.
            if (spriteIndices.Count == 0)
            {
                return -1;
            }
            // The integer Range excludes its upper bound, so each enabled part is equally likely.
            int result = UnityEngine.Random.Range(0, spriteIndices.Count);
            return spriteIndices[result];
        }

        //####################################################################
        public bool RandTypes(ICollection<BillBoardUnit> pUnits)
        {
            foreach (BillBoardUnit bbu in pUnits)
            {
                RandTypeBillboard(bbu);
            }
            return true;
        }

        //####################################################################
        public bool RandTypeBillboard(BillBoardUnit p)
        {
            // Picks a new part and then resizes the unit to that part's default size and
            // variation.
            p.AtlasPartIdx = GetRandomSpriteIdx();
            RandSizeBillBoard(p);
            return true;
        }

        //####################################################################
        public bool SetTypes(ICollection<BillBoardUnit> pUnits, int pTextureIdx)
        {
            foreach (BillBoardUnit bbu in pUnits)
            {
                SetTypeBillboard(bbu, pTextureIdx);
            }
            return true;
        }

        //####################################################################
        public bool SetTypeBillboard(BillBoardUnit pUnit, int pTextureIdx)
        {
            // The index is stored as given, while the resize below uses the clamped index.
            pUnit.AtlasPartIdx = pTextureIdx;
            RandSizeBillBoard(pUnit);
            return true;
        }

        //###############################################################################
        protected Vector3 GetNewRandomPos(Vector3 pStartLocalPos, float pMinSeparation, Bounds? pRestrictToBounds)
        {
            if (pRestrictToBounds.HasValue == true)
            {
                // With bounds, X and Z are drawn uniformly inside the bounds, inset by 0.001, at
                // world Y 0, then converted to local space.
                float x = UnityEngine.Random.Range(pRestrictToBounds.Value.min.x+.001f, pRestrictToBounds.Value.max.x-.001f);
                float z = UnityEngine.Random.Range(pRestrictToBounds.Value.min.z+.001f, pRestrictToBounds.Value.max.z-.001f);
                Vector3 worldPos = new Vector3(x, 0f, z);
                return transform.InverseTransformPoint(worldPos);
            }
            // Without bounds, a unit-disc vector scaled by a factor between min and 2×min gives an
            // offset up to 2×min long. With min 2, a factor of 3 and disc vector (0.5, 0), the
            // offset is 1.5.
            float staticUnits = UnityEngine.Random.Range(pMinSeparation, pMinSeparation * 2);
            Vector2 rndOffset = UnityEngine.Random.insideUnitCircle;
            Vector3 randomStepOffset = new Vector3(rndOffset.x, 0, rndOffset.y);
            return pStartLocalPos + randomStepOffset * staticUnits;
        }

        //###############################################################################
        protected bool PositionValid(ICollection<BillBoardUnit> Units, Vector3 pLocalPos, float pMinSeparation, Bounds? pRestrictToBounds =null)
        {
            if (pRestrictToBounds.HasValue == true)
            {
                // The bounds test uses world X and Z only. The separation test below compares
                // local positions.
                Vector3 worldPos = this.transform.TransformPoint(pLocalPos);
                if (worldPos.x < pRestrictToBounds.Value.min.x ||
                    worldPos.z < pRestrictToBounds.Value.min.z ||
                    worldPos.x > pRestrictToBounds.Value.max.x ||
                    worldPos.z > pRestrictToBounds.Value.max.z)
                {
                    return false;
                }
            }

            // Squared distances avoid square roots. Every existing unit is checked, so the cost
            // grows with Units.Count.
            float minSeparationSq = pMinSeparation*pMinSeparation;            
            foreach (BillBoardUnit bu in Units)
            {
                if((pLocalPos-bu.Position).sqrMagnitude < minSeparationSq)
                {
                    return false;
                }
            }
            return true;
        }

        //###############################################################################
        public void AddUnitsWithTextureDistribution(bool pCheckGround, Texture2D pDistributionTexture, Vector2 pTextureOffset, Vector2 pTextureTiling, float pTextureThreshold, out double pMaxPotentialNumberOfUnits)
        {
            // Lays a grid over RestrictToBounds with mMinBillboardSeparation spacing and jitters
            // each point. Points are then rejected by the texture mask, the ground raycast and the
            // Y range, and the survivors replace Units. pMaxPotentialNumberOfUnits reports the
            // unfiltered grid size.
            pMaxPotentialNumberOfUnits = 0;
            if (mParts.Length==0 || mMinBillboardSeparation<=0)
            {
                return;
            }

            // Bounds of 100 by 50 with separation 2 give a 50 by 25 grid and a potential of 1250.
            float countX = RestrictToBounds.size.x / mMinBillboardSeparation;
            float countY = RestrictToBounds.size.z / mMinBillboardSeparation;
            pMaxPotentialNumberOfUnits = countX * countY;

            // The bounds center supplies the starting height of every point, and the bounds min is
            // the grid's world origin.
            Vector3 boundsCenter = transform.localToWorldMatrix.MultiplyPoint(RestrictToBounds.center);
            Vector3 localOrigin = transform.localToWorldMatrix.MultiplyPoint(RestrictToBounds.min);
            float xOrigin = localOrigin.x;
            float zOrigin = localOrigin.z;

            if (mGenerationRandomRange > 0)
            {
                xOrigin += UnityEngine.Random.Range(-mGenerationRandomRange, mGenerationRandomRange);
                zOrigin += UnityEngine.Random.Range(-mGenerationRandomRange, mGenerationRandomRange);
            }

            List<Vector3> units = new List<Vector3>();

            // reset plant random and seed positioning
            UnityEngine.Random.InitState(System.DateTime.Now.TimeOfDay.Seconds);
            int unitCount = 0;

            // Float counters run ceil(count) times: a count of 2.5 gives columns 0, 1 and 2. Both
            // loops stop once MaxVertexCount points have been accepted.
            for (float unitX = 0; unitX < countX; unitX++)
            {
                if (unitCount >= MaxVertexCount)
                {
                    break;
                }
                for (float unitZ = 0; unitZ < countY; unitZ++)
                {
                    if (unitCount >= MaxVertexCount)
                    {
                        break;
                    }

                    Vector3 invertedNoise;

                    if (mGenerationRandomRange > 0)
                    {
                        invertedNoise = new Vector3(xOrigin + UnityEngine.Random.Range(-mGenerationRandomRange, mGenerationRandomRange), boundsCenter.y, zOrigin + UnityEngine.Random.Range(-mGenerationRandomRange, mGenerationRandomRange));
                    }
                    else
                    {
                        invertedNoise = new Vector3(xOrigin, boundsCenter.y, zOrigin);
                    }
                    bool allowed = true;
                    if (pDistributionTexture != null)
                    {
                        // Maps the point to 0..1 across the bounds, applies tiling and offset,
                        // drops the integer part to wrap, and inverts. For a positive coordinate
                        // of 1.25, this gives 0.25, then 0.75, which is pixel 192 on a 256-wide
                        // texture.
                        float x = (invertedNoise.x - localOrigin.x) / RestrictToBounds.size.x;
                        float y = (invertedNoise.z - localOrigin.z) / RestrictToBounds.size.z;
                        x *= pTextureTiling.x;
                        y *= pTextureTiling.y;
                        x += pTextureOffset.x;
                        y += pTextureOffset.y;
                        x -= (float)Math.Truncate(Mathf.Abs(x));
                        y -= (float)Math.Truncate(Mathf.Abs(y));
                        x = 1.0f - x;// invert, so top left is the same position as the local origin
                        y = 1.0f - y;// invert, so top left is the same position as the local origin
                        int texX = (int)(x * pDistributionTexture.width);
                        int texY = (int)(y * pDistributionTexture.height);

                        Color c = Color.black;
                        // GetPixel throws on a texture that is not readable. The catch logs and
                        // returns before AddUnitsAtLocalPos, so Units is left unchanged.
                        try
                        {
                            c = pDistributionTexture.GetPixel(texX, texY);
                        }
                        catch
                        {
                            Debug.Log("WARNING: Trying to refresh BillboardBatch with a texture distribution, but the texture '" + pDistributionTexture.name + "' seems to be non-readable. You can make the texture readable in the Texture Import Settings. No billboards will be added.");

                            return;
                        }
                        // The mask uses the mean of RGB and ignores alpha. Color (0.6, 0.3, 0.3)
                        // averages 0.4 and is rejected at a 0.5 threshold.
                        float avgRGB = (c.r + c.g + c.b) / 3.0f;
                        if (avgRGB < pTextureThreshold)
                        {
                            allowed = false;
                        }
                    }

                    if (pCheckGround & allowed)
                    {
                        RaycastHit hitInfo;
                        // The extra 10 units plus the 100 added by RayCastWorldPos start the ray
                        // 110 units above the point. A hit sets the point's height, and a miss
                        // drops the point.
                        if (RayCastWorldPos(invertedNoise + new Vector3(0, 10, 0), out hitInfo, mCollisionLayerMask))
                        {
                            invertedNoise.y = hitInfo.point.y;
                        }
                        else
                        {
                            allowed = false;
                        }
                    }

                    if (RestrictBoundsY & allowed)
                    {
                        allowed &= invertedNoise.y >= RestrictBoundsYMin && invertedNoise.y <= RestrictBoundsYMax;
                    }

                    if (allowed)
                    {
                        // Accepted points are stored in local space, the same space as Units.
                        units.Add(transform.InverseTransformPoint(invertedNoise));
                        unitCount++;
                    }

                    // Z steps by the separation within a column. After each column, Z restarts
                    // from the bounds minimum and X advances.
                    zOrigin += mMinBillboardSeparation;
                }
                zOrigin = localOrigin.z;
                xOrigin += mMinBillboardSeparation;

            }
            // AddUnitsAtLocalPos replaces the whole Units list with these points.
            AddUnitsAtLocalPos(units);

        }

        //###############################################################################
        public void AddUnits(bool pCheckGround, out double pMaxPotentialNumberOfUnits)
        {
            // Same grid without a texture mask.
            AddUnitsWithTextureDistribution(pCheckGround, null, Vector2.zero, Vector2.zero,0f, out pMaxPotentialNumberOfUnits);
        }
     

        //###############################################################################
        public BillBoardUnit AddUnitAtWorldPos(Vector3 pWorldPos)
        {
            Vector3 localPos = this.transform.InverseTransformPoint(pWorldPos);
            return AddUnitAtLocalPos(localPos);   
        }

        //###############################################################################
        public BillBoardUnit AddUnitAtLocalPos(Vector3 pLocalPos)
        {
            int partRandomIdx = GetRandomSpriteIdx();
            BillBoardUnit newUnit = new BillBoardUnit(pLocalPos, mParts[partRandomIdx].DefaultWorldSize, partRandomIdx);
            newUnit.RandomizeSize(mParts[partRandomIdx].DefaultWorldSize, mParts[partRandomIdx].AllowedWorldSizeVariation, mParts[partRandomIdx].Aspect, false, mParts[partRandomIdx].AllowSpriteFlip);
            // The new unit joins Units, so adding a billboard at a point adds it.
            Units.Add(newUnit);
            return newUnit;
        }

        //###############################################################################
        public void AddUnitsAtLocalPos(List<Vector3> pLocalPos)
        {
            // With no parts, nothing changes. Otherwise the enabled-part list is built once, each
            // position gets a random enabled part with a randomized size, and the result replaces
            // all existing units.
            if (mParts.Length == 0)
            {
                return;
            }
            BillBoardUnit[] newUnits = new BillBoardUnit[pLocalPos.Count];
            List<int> spriteIndices = GetListOfSpriteIndicesEnabled();
            int idx = -1;
            foreach (Vector3 v in pLocalPos)
            {
                idx++;
                int partRandomIdx = GetRandomSpriteIdx(spriteIndices);
                BillBoardUnit newUnit = new BillBoardUnit(v, mParts[partRandomIdx].DefaultWorldSize, partRandomIdx);
                newUnit.RandomizeSize(mParts[partRandomIdx].DefaultWorldSize, mParts[partRandomIdx].AllowedWorldSizeVariation, mParts[partRandomIdx].Aspect, false, mParts[partRandomIdx].AllowSpriteFlip);
                newUnits[idx] = newUnit;
            }
            this.Units.Clear();            
            this.Units = newUnits.ToList();
        }

        //####################################################################
        void Start()
        {
            // Builds the material and mesh once at startup, which also happens in the editor
            // because of ExecuteInEditMode.
            Refresh();
        }

        //####################################################################
        void Update()
        {            
            mVisible = true;
            if (DistanceCullingEnabled && !mMeshFilter.IsNull() && !mMeshFilter.sharedMesh.IsNull())
            {
                Camera cam = GetCurrentCamera();
                // Uses the renderer's world bounds, so the distance is measured to the nearest
                // point of the batch. With max 999 and fade 30, it is compared to 1029 squared,
                // 1058841.
                float distSq = mRender.bounds.SqrDistance(cam.transform.position);
                float max = DistanceCullingMax + DistanceCullingFade;
                float maxSq = max * max;
                if (distSq > maxSq && mRender.enabled == true)
                {
                    mRender.enabled = false;
                    mVisible = false;
                }
                if (distSq <= maxSq && mRender.enabled == false)
                {
                    mRender.enabled = true;
                }
            }
            if (mVisible == true && DepthSortingEnabled)
            {
                SortMeshVertices();
            }
            // Hook for subclasses that runs each Update after culling and sorting.
            MyUpdate();      
        }

        //####################################################################
        protected virtual void MyUpdate()
        {

        }

        //####################################################################
        void OnDestroy()
        {
            // Destroys the generated mesh with the component. It is not saved, so it is rebuilt
            // from Units on the next Refresh.
            if (!mMeshFilter.IsNull() && !mMeshFilter.sharedMesh.IsNull())
            {
                DestroyImmediate(mMeshFilter.sharedMesh);
            }
        }
    }
}
