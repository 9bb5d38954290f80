// Stand-in for Unity's rendering side, kept plain: nothing is drawn. Cameras project for real
// (orthographic and perspective), renderers hold their materials and give world bounds from their
// mesh, textures decode and encode real images (StbImageSharp / StbImageWriteSharp), and Resources
// reads Assets/Resources. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Screen and world points are mapped through one half-height, taken from orthographicSize or
    /// from depth times tan(fieldOfView / 2). Renderers hand out per-renderer material copies and
    /// take world bounds from their mesh through Physics.WorldBounds. Resources turns files under
    /// Assets/Resources into materials, textures, sprites, prefabs and text assets, cached by file
    /// and by whether a sprite was asked for.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float[] layerCullDistances = new float[32];
        public RenderTexture targetTexture;
        /// <summary>
        /// Here the aspect is always the screen's ratio and cannot be set, while Unity lets a
        /// script set a camera's aspect.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The enabled camera of an active object tagged MainCamera.</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        /// <summary>The camera rendering now, set only while a camera renders; nothing renders here, so none (as in Update).</summary>
        public static Camera current => null;

        float HalfHeight(float depth) => orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Screen pixels and a depth (z) in front of the camera to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f, h = HalfHeight(p.z);
            var local = new Vector3(nx * h * aspect, ny * h, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0) h = 1e-6f;
            return new Vector3((local.x / (h * aspect) + 1f) * 0.5f * Screen.width, (local.y / h + 1f) * 0.5f * Screen.height, local.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);

        public Ray ScreenPointToRay(Vector3 p)
        {
            var near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            var far = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        /// <summary>No renderer here: the target keeps its blank pixels.</summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        [SerializeField] internal Material[] m_Materials = new Material[0];
        [SerializeField] internal bool m_Enabled = true;
        [NonSerialized] readonly HashSet<Material> m_Owned = new HashSet<Material>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Materials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        /// <summary>The first material, copied for this renderer on first use (named "... (Instance)").</summary>
        public Material material
        {
            get { if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } }; return Own(0); }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Owned.Add(value); }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); foreach (var m in value) if (m != null) m_Owned.Add(m); }
        }

        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m == null || m_Owned.Contains(m)) return m;
            m = new Material(m) { name = m.name + " (Instance)" };
            m_Owned.Add(m);
            return m_Materials[i] = m;
        }

        /// <summary>World bounds of the mesh (or of the line's points); a point at the position without one.</summary>
        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : Physics.WorldBounds(transform, mesh.bounds);
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] internal Vector3[] m_Positions = new Vector3[2];
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
        /// <summary>
        /// Here an index past the end grows the array, while Unity's LineRenderer does not resize
        /// and reports the index as out of bounds.
        /// </summary>
        public void SetPosition(int index, Vector3 p) { if (index >= m_Positions.Length) positionCount = index + 1; m_Positions[index] = p; }
        public Vector3 GetPosition(int index) => m_Positions[index];
        public override Bounds bounds
        {
            get { var b = new Bounds(m_Positions[0], Vector3.zero); foreach (var p in m_Positions) b.Encapsulate(p); return b; }
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] internal Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// Here this returns the shared mesh itself. Unity's mesh property copies the shared mesh
        /// for this filter on first use, so edits made here reach every filter that shares the
        /// mesh.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] internal Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] internal int[] m_Triangles = new int[0];
        [SerializeField] internal Vector2[] m_Uv = new Vector2[0];
        [SerializeField] internal Vector3[] m_Normals = new Vector3[0];
        [SerializeField] internal Bounds m_Bounds;

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                var f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            m_Normals = n.Select(v => v.normalized).ToArray();
        }

        /// <summary>Not a Unity API: the unit cube ("cube") or the 10 x 10 ground plane ("plane") of prefab files and of the host's scene.</summary>
        public static Mesh Builtin(string name)
        {
            var m = new Mesh { name = name };
            if (name == "plane")
                m.vertices = new[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5) };
            else
            {
                var v = new List<Vector3>();
                for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                m.vertices = v.ToArray();
            }
            return m;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Here every name gives a shader, even one that is not defined, while Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        [SerializeField] internal Color m_Color = Color.white;
        [SerializeField] internal Texture m_MainTexture;
        [SerializeField] internal string m_ShaderName = "Standard";
        [SerializeField] internal Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Shader shader) { m_ShaderName = shader?.name ?? "Standard"; }
        public Material(Material source)
        {
            name = source.name; m_Color = source.m_Color; m_MainTexture = source.m_MainTexture; m_ShaderName = source.m_ShaderName;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_ResourcePath = null;
        }
        Material() { }

        public Color color { get => m_Color; set => m_Color = value; }
        public Texture mainTexture { get => m_MainTexture; set => m_MainTexture = value; }
        public Shader shader { get => new Shader { name = m_ShaderName }; set => m_ShaderName = value?.name; }
        /// <summary>
        /// Here only _Color, _MainTex and floats set through SetFloat count. Unity answers from the
        /// properties the shader declares, whatever has been set.
        /// </summary>
        public bool HasProperty(string property) => property == "_Color" || property == "_MainTex" || m_Floats.ContainsKey(property);
        public void SetFloat(string property, float value) => m_Floats[property] = value;
    }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public sealed class Texture2D : Texture
    {
        /// <summary>RGBA, 4 bytes a pixel.</summary>
        [NonSerialized] internal byte[] m_Pixels;

        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// Here the format and mip chain arguments are ignored, and pixels are always held as RGBA,
        /// 4 bytes each, with no mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        void Resize(int w, int h) { m_Width = w; m_Height = h; m_Pixels = new byte[Math.Max(0, w * h * 4)]; }

        static Texture2D s_White;
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White != null) return s_White;
                s_White = new Texture2D(4, 4);
                for (int i = 0; i < s_White.m_Pixels.Length; i++) s_White.m_Pixels[i] = 255;
                return s_White;
            }
        }

        /// <summary>Decodes a PNG or JPG and takes its size; false (texture unchanged) when the bytes are not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                m_Width = img.Width; m_Height = img.Height; m_Pixels = img.Data;
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            using (var ms = new MemoryStream())
            {
                if (m_Width > 0 && m_Height > 0)
                    new ImageWriter().WritePng(m_Pixels, m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        /// <summary>Nothing is rendered here: the pixels read stay blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// Here the depth argument is dropped, and this texture holds no pixels at all.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// Here the pivot argument is dropped and the rect is only stored, while a Unity sprite
        /// keeps its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10f;
        // Kept under m_Type: a field named "type" would clash with the component's "type" key of the hierarchy format.
        [SerializeField] internal LightType m_Type = LightType.Point;
        public LightType type { get => m_Type; set => m_Type = value; }
        public LightShadows shadows = LightShadows.None;
    }

    public static class RenderSettings
    {
        public static Light sun { get; set; }
        public static Material skybox { get; set; }
    }

    public enum WrapMode { Once = 1, Loop = 2, Default = 0 }

    public sealed class AnimationClip : Object
    {
        public bool legacy;
        public float length;
    }

    public sealed class Animation : Behaviour
    {
        [SerializeField] internal List<AnimationClip> m_Clips = new List<AnimationClip>();
        public WrapMode wrapMode;
        public string playing;
        public void AddClip(AnimationClip clip, string newName) { clip.name = newName; m_Clips.Add(clip); }
        public bool Play(string animation)
        {
            if (!m_Clips.Any(c => c.name == animation)) return false;
            playing = animation;
            return true;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public sealed class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Reads Assets/Resources: ".prefab" hierarchies, ".mat" materials (JSON), ".png"/".jpg" images, ".json"/".txt" text.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        internal static void ClearCache() => s_Cache.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            var root = Path.Combine(EngineHost.AssetsPath, "Resources");
            string[] exts = type == typeof(GameObject) ? new[] { ".prefab" }
                : type == typeof(Material) ? new[] { ".mat" }
                : type == typeof(TextAsset) ? new[] { ".json", ".txt" }
                : typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) ? new[] { ".png", ".jpg" }
                : new[] { ".prefab", ".mat", ".png", ".jpg", ".json", ".txt" };
            var file = exts.Select(e => Path.Combine(root, path + e)).FirstOrDefault(File.Exists);
            if (file == null) return null;
            var key = file + "|" + (type == typeof(Sprite) ? "sprite" : "");
            if (s_Cache.TryGetValue(key, out var cached) && cached != null) return cached;
            Object asset;
            switch (Path.GetExtension(file))
            {
                case ".prefab": asset = Serialization.ReadHierarchy(JObject.Parse(File.ReadAllText(file)), false); break;
                case ".mat":
                    var mat = new Material(Shader.Find("Standard")) { name = Path.GetFileName(path) };
                    Serialization.ReadFields(mat, JObject.Parse(File.ReadAllText(file)));
                    asset = mat;
                    break;
                case ".png":
                case ".jpg":
                    var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                    tex.LoadImage(File.ReadAllBytes(file));
                    asset = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
                    break;
                default: asset = new TextAsset { text = File.ReadAllText(file), name = Path.GetFileName(path) }; break;
            }
            asset.m_ResourcePath = path;
            return s_Cache[key] = asset;
        }
    }
}
