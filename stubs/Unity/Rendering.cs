// Stands in for the Unity engine: textures (pixels real, through System.Drawing), and the renderer's objects (cameras, materials, meshes, lights), which hold their settings and draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, PVRTC_RGBA4 = 33 }

    public class Texture : Object
    {
        internal Color32[] px = new Color32[0];
        public int width { get; protected set; }
        public int height { get; protected set; }
        internal void Size(int w, int h) { width = w; height = h; px = new Color32[w * h]; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mip flags are ignored here: every texture holds a single level of Color32
        /// pixels, where Unity stores the format asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Size(width, height); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public bool Reinitialize(int width, int height) { Size(width, height); return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public Color32[] GetPixels32() => (Color32[])px.Clone();
        public Color[] GetPixels() => px.Select(c => (Color)c).ToArray();
        /// <summary>
        /// Out-of-range coordinates always clamp here; Unity clamps or repeats them according to
        /// the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => px[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, px, px.Length);
        public void SetPixels(Color[] colors) { for (int i = 0; i < px.Length; i++) px[i] = colors[i]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) px[y * width + x] = color; }
        /// <summary>
        /// No GPU copy exists, so Apply does nothing; pixels written by SetPixel are already what
        /// GetPixel and the encoders read.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        // Reads the active render texture (a plain one: blank unless Blit wrote it; none = the screen, which is blank).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    var c = src != null && sx < src.width && sy < src.height ? src.px[sy * src.width + sx] : new Color32(0, 0, 0, 255);
                    SetPixel(destX + x, destY + y, c);
                }
        }

        // Image files through System.Drawing; Unity's rows run bottom-up.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            System.Drawing.Bitmap bmp;
            try { bmp = new System.Drawing.Bitmap(new MemoryStream(data)); } catch (ArgumentException) { return false; }
            using (bmp)
            {
                Size(bmp.Width, bmp.Height);
                var d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(d.Scan0 + y * d.Stride, row, 0, row.Length);
                    for (int x = 0; x < width; x++) px[(height - 1 - y) * width + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                }
                bmp.UnlockBits(d);
            }
            return true;
        }
        byte[] Encode(ImageFormat format, EncoderParameters parameters = null)
        {
            using (var bmp = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                var d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++) { var c = px[(height - 1 - y) * width + x]; row[x * 4] = c.b; row[x * 4 + 1] = c.g; row[x * 4 + 2] = c.r; row[x * 4 + 3] = c.a; }
                    Marshal.Copy(row, 0, d.Scan0 + y * d.Stride, row.Length);
                }
                bmp.UnlockBits(d);
                var ms = new MemoryStream();
                if (parameters == null) bmp.Save(ms, format);
                else bmp.Save(ms, ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == format.Guid), parameters);
                return ms.ToArray();
            }
        }
        public byte[] EncodeToPNG() => Encode(ImageFormat.Png);
        public byte[] EncodeToJPG(int quality = 75)
        {
            var p = new EncoderParameters(1);
            p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            return Encode(ImageFormat.Jpeg, p);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public bool enableRandomWrite { get; set; }
        public RenderTexture(int width, int height, int depth) { Size(width, height); }
        /// <summary>
        /// No GPU memory is allocated: Create always reports success and Release frees nothing,
        /// unlike Unity.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public static class Graphics
    {
        // Copies the source scaled to the target's size (nearest pixel); no shader runs.
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.px[y * dest.width + x] = source.px[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped here, unlike Unity, which keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, where Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; renderQueue = source.renderQueue; props = new Dictionary<string, object>(source.props); keywords = new HashSet<string>(source.keywords); name = source.name; }
        T Get<T>(string n) => props.TryGetValue(n, out var v) ? (T)v : default;
        public Color color { get => props.ContainsKey("_Color") ? Get<Color>("_Color") : Color.white; set => props["_Color"] = value; }
        public Texture mainTexture { get => Get<Texture>("_MainTex"); set => props["_MainTex"] = value; }
        /// <summary>
        /// True only for names set on this material or copied from its source; Unity answers from
        /// the shader's declared properties.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => props.TryGetValue(n, out var v) ? Convert.ToSingle(v) : 0f;
        public void SetInt(string n, int v) => props[n] = (float)v;
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n);
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public void SetOverrideTag(string tag, string val) => props["tag:" + tag] = val;
    }

    public struct Matrix4x4
    {
        float[] m;
        /// <summary>
        /// A default matrix reads all zeros, and once an element is set, copies of the struct share
        /// the same sixteen floats, so writing through one changes the others; Unity's Matrix4x4
        /// holds its values by copy.
        /// </summary>
        public float this[int row, int column]
        {
            get => m == null ? 0f : m[row * 4 + column];
            set { if (m == null) m = new float[16]; m[row * 4 + column] = value; }
        }
    }

    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    public class Camera : Behaviour
    {
        public static Camera main => PlayerLoop.objects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        /// <summary>
        /// Reads return only what was assigned, all zeros by default; Unity computes the matrix
        /// from field of view, aspect and clip planes unless one is assigned.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; }
        public void ResetProjectionMatrix() => projectionMatrix = default;
        public void Render() { }
        public int pixelWidth => (int)((targetTexture?.width ?? Screen.width) * rect.width);
        public int pixelHeight => (int)((targetTexture?.height ?? Screen.height) * rect.height);
        public float aspect => (float)pixelWidth / pixelHeight;
        float Tan => Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        // Perspective projection (pixel coordinates, z = distance along the view axis).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((p.x / (p.z * Tan * aspect) + 1) / 2 * pixelWidth, (p.y / (p.z * Tan) + 1) / 2 * pixelHeight, p.z);
        }
        Vector3 ViewDirection(Vector3 screen) => new Vector3((screen.x / pixelWidth * 2 - 1) * Tan * aspect, (screen.y / pixelHeight * 2 - 1) * Tan, 1f);
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * (ViewDirection(position) * position.z);
        public Ray ScreenPointToRay(Vector3 position)
        {
            var d = ViewDirection(position);
            return new Ray(transform.position + transform.rotation * (d * nearClipPlane), transform.rotation * d);
        }
    }

    public class Mesh : Object
    {
        Dictionary<int, int[]> indices = new Dictionary<int, int[]>();
        Vector3[] v = new Vector3[0], n = new Vector3[0]; Vector2[] t = new Vector2[0];
        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])t.Clone(); set => t = (Vector2[])value.Clone(); }
        public IndexFormat indexFormat { get; set; }
        public Mesh() { }
        internal Mesh(Mesh m) { v = m.v; n = m.n; t = m.t; indexFormat = m.indexFormat; indices = m.indices.ToDictionary(p => p.Key, p => p.Value); name = m.name + " Instance"; }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => this.indices[submesh] = (int[])indices.Clone();
        public int[] GetIndices(int submesh) => indices.TryGetValue(submesh, out var i) ? (int[])i.Clone() : new int[0];
        public Bounds bounds
        {
            get
            {
                if (v.Length == 0) return default;
                Vector3 min = v[0], max = v[0];
                foreach (var p in v) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
                return new Bounds((min + max) / 2, max - min);
            }
        }
    }
    public enum MeshTopology { Triangles = 0 }

    // As in Unity, the first read of mesh / material(s) gives the component its own copies.
    public class MeshFilter : Component
    {
        Mesh shared; bool own;
        public Mesh sharedMesh { get => shared; set { shared = value; own = false; } }
        public Mesh mesh { get { if (!own) { shared = shared == null ? new Mesh() : new Mesh(shared); own = true; } return shared; } set { shared = value; own = true; } }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0]; bool instanced;
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = value; instanced = false; } }
        public Material sharedMaterial { get => mats.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        public Material[] materials
        {
            get { if (!instanced) { mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); instanced = true; } return (Material[])mats.Clone(); }
            set { mats = value; instanced = true; }
        }
        public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
    }
    public class MeshRenderer : Renderer { }

    public enum LightShadows { None, Soft = 2 }
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float spotAngle { get; set; } = 30f;
    }

    public class ReflectionProbe : Behaviour
    {
        static int nextId;
        /// <summary>
        /// Only counts calls here; no cubemap is rendered as in Unity.
        /// </summary>
        public int RenderProbe() => ++nextId;
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; } = Color.white;
        public static Color ambientEquatorColor { get; set; } = Color.gray;
        public static Color ambientGroundColor { get; set; } = Color.black;
        public static Light sun { get; set; }
    }

    public enum ShadowQuality { Disable, All = 2 }
    public static class QualitySettings
    {
        public static int globalTextureMipmapLimit { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int qualityLevel { get; private set; }
        /// <summary>
        /// Only the index is stored; none of the level's settings, such as shadows, change here, as
        /// they would in Unity.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => qualityLevel = index;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed default the host may overwrite; in Unity the value comes from the graphics
        /// device and cannot be set.
        /// </summary>
        public static int maxTextureSize { get; set; } = 16384;
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, string> names = new Dictionary<string, string>
        {
            ["red"] = "#FF0000", ["cyan"] = "#00FFFF", ["blue"] = "#0000FF", ["darkblue"] = "#0000A0", ["lightblue"] = "#ADD8E6", ["purple"] = "#800080",
            ["yellow"] = "#FFFF00", ["lime"] = "#00FF00", ["fuchsia"] = "#FF00FF", ["white"] = "#FFFFFF", ["silver"] = "#C0C0C0", ["grey"] = "#808080",
            ["black"] = "#000000", ["orange"] = "#FFA500", ["brown"] = "#A52A2A", ["maroon"] = "#800000", ["green"] = "#008000", ["olive"] = "#808000",
            ["navy"] = "#000080", ["teal"] = "#008080", ["aqua"] = "#00FFFF", ["magenta"] = "#FF00FF",
        };
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') return names.TryGetValue(htmlString.ToLowerInvariant(), out var hex) && TryParseHtmlString(hex, out color);
            var h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out var v)) return false;
            if (h.Length == 6) v = v << 8 | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt32 = 1 }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { AlphaTest = 2450, Transparent = 3000 }
}
