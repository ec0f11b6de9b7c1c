/*
 * Stand-in for the engine's rendering types: cameras, canvases, lights, materials, shaders,
 * textures and renderers keep what is set on them; nothing is drawn. Resources holds no game asset.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// The first camera on an active object counts here, with no tag or enabled check, whereas
        /// Unity's Camera.main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range, intensity;
        public LightShadows shadows;
    }

    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1 }

    public class Shader : Object
    {
        internal string[] properties;

        /// <summary>The engine's built-in Standard and Diffuse shaders, with the properties they declare.</summary>
        public static Shader Find(string name) => name switch
        {
            "Standard" => new Shader { name = name, properties = new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_BumpMap", "_MetallicGlossMap", "_OcclusionMap", "_DetailAlbedoMap", "_DetailNormalMap", "_ParallaxMap", "_EmissionColor", "_EmissionMap" } },
            "Diffuse" => new Shader { name = name, properties = new[] { "_Color", "_MainTex" } },
            _ => null,
        };
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D { name = "UnityWhite" };
    }

    public class Material : Object
    {
        readonly Shader shader;
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal readonly HashSet<string> keywords = new HashSet<string>();
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        public Texture mainTexture { get => (Texture)values.GetValueOrDefault("_MainTex"); set => values["_MainTex"] = value; }
        public Color color { get => (Color)values.GetValueOrDefault("_Color", Color.white); set => values["_Color"] = value; }
        public bool HasProperty(string property) => shader != null && shader.properties.Contains(property);
        public void SetFloat(string property, float value) => values[property] = value;
        public void SetTexture(string property, Texture value) => values[property] = value;
        public void SetColor(string property, Color value) => values[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public static class Resources
    {
        /// <summary>No game assets exist here, so nothing is found.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode;
    }

    public class MeshRenderer : Renderer { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
