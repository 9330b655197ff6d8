// Stands in for the Unity engine's rendering: cameras, meshes, renderers, materials, shaders, textures and sprites.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's rendering types as data holders: meshes, materials and textures store what
    /// is set, and nothing is drawn.
    /// </summary>
    public enum MeshTopology
    {
        Points = 5
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first enabled camera on an object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject gameObject in Engine.LiveObjects)
                {
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (camera != null && camera.enabled && gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The camera now rendering: none, since the stand-in never renders.
        /// </summary>
        public static Camera current => null;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private int[] m_indices = new int[0];

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
        /// <summary>
        /// Kept as given and null until set, unlike Unity's Mesh.colors, which copies the array
        /// both ways and gives an empty array when none are set.
        /// </summary>
        public Color[] colors { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount => m_vertices.Length;
        public IndexFormat indexFormat { get; set; }

        public void MarkDynamic()
        {
        }

        /// <summary>
        /// Topology and submesh are ignored, so one index list serves every submesh, and bounds
        /// stay as last set. Unity keeps indices per submesh and by default recalculates bounds
        /// here.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            m_indices = (int[])indices.Clone();
        }

        public int[] GetIndices(int submesh)
        {
            return (int[])m_indices.Clone();
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial { get; set; }
        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>
        /// The bounds of the mesh of the MeshFilter beside it, in world space.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter == null || filter.sharedMesh == null ? new Bounds() : filter.sharedMesh.bounds;
                return Physics.WorldBox(transform, local);
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4[]> m_vectorArrays = new Dictionary<string, Vector4[]>();
        private readonly HashSet<string> m_keywords = new HashSet<string>();
        private readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public float GetFloat(string name)
        {
            m_floats.TryGetValue(name, out float value);
            return value;
        }

        public void SetVectorArray(string name, Vector4[] values)
        {
            m_vectorArrays[name] = (Vector4[])values.Clone();
        }

        public Vector4[] GetVectorArray(string name)
        {
            m_vectorArrays.TryGetValue(name, out Vector4[] values);
            return values;
        }

        /// <summary>
        /// The stand-in never renders, so no texture is kept.
        /// </summary>
        public void SetTexture(string name, Texture value)
        {
        }

        public void EnableKeyword(string keyword)
        {
            m_keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_keywords.Contains(keyword);
        }

        public void SetOverrideTag(string tag, string val)
        {
            m_tags[tag] = val;
        }

        /// <summary>
        /// The stand-in shader has no tags of its own: an unset tag is "".
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks)
        {
            return m_tags.TryGetValue(tag, out string val) ? val : "";
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// The stand-in renderer has every shader: a shader of that name.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] m_pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates wrap, as with Unity's default Repeat wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            return m_pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            m_pixels[Index(x, y)] = color;
        }

        private int Index(int x, int y)
        {
            return ((y % height + height) % height) * width + (x % width + width) % width;
        }
    }

    public sealed class Sprite : Object
    {
        private Vector2 m_pivot01;

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot => new Vector2(m_pivot01.x * rect.width, m_pivot01.y * rect.height);

        /// <summary>
        /// The pivot is given as a fraction of the rect; Sprite.pivot gives it back in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, m_pivot01 = pivot };
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        DstAlpha = 7,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Geometry = 2000,
        AlphaTest = 2450,
        Transparent = 3000
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum IndexFormat
    {
        UInt32 = 1
    }
}
