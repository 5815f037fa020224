// Stand-in for the Unity engine's meshes, renderers, materials, shaders, textures and lighting (UnityEngine), written for this project's build; not the engine.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Cylinder = 2,
        Cube = 3,
    }

    /// <summary>
    /// Holds only bounds, while Unity's Mesh also has vertices, triangles, normals and the rest.
    /// </summary>
    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        /// <summary>
        /// Reading mesh gives the shared mesh itself, where Unity would give this filter its own
        /// copy.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        bool instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Material;
            set
            {
                m_Material = value;
                instanced = false;
            }
        }

        // As in the engine, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!instanced && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    instanced = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                instanced = true;
            }
        }

        public Bounds bounds => Collider.WorldBounds(transform, LocalBounds);
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds : base.LocalBounds;
            }
        }
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// An unknown name gets a new empty shader, where Unity returns null.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (shaders)
            {
                if (!shaders.TryGetValue(name, out var shader))
                    shaders[name] = shader = new Shader { name = name };
                return shader;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            values["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            tags = new Dictionary<string, string>(source.tags);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Texture GetTexture(string name) => values.TryGetValue(name, out var v) ? v as Texture : null;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;
        /// <summary>
        /// searchFallbacks is ignored and only tags set by SetOverrideTag are found, while Unity
        /// also reads the shader's own tags.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks) => tags.TryGetValue(tag, out var v) ? v : "";
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Decodes PNG or JPEG data; on anything else the texture is left as it was.
        public bool LoadImage(byte[] data)
        {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpeg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpeg)
                return false;
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                if (image == null || image.Width <= 0 || image.Height <= 0)
                    return false;
                // Only the size is kept and no pixels are stored, whereas Unity loads the decoded
                // image into the texture.
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>
    /// Keys are only stored, and there is no Evaluate as in Unity's Gradient.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; set; } = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }
    }

    public static class RenderSettings
    {
        static Material skyboxMaterial;

        static RenderSettings() => Engine.Resetting += () =>
        {
            ambientIntensity = reflectionIntensity = 1f;
            skyboxMaterial = null;
        };

        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;

        // A scene starts with the default procedural skybox material.
        public static Material skybox
        {
            get => skyboxMaterial ??= new Material(Shader.Find("Skybox/Procedural")) { name = "Default-Skybox" };
            set => skyboxMaterial = value;
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            int B(float f) => Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
            return $"{B(color.r):X2}{B(color.g):X2}{B(color.b):X2}";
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
        OneMinusSrcAlpha = 10,
    }
}
