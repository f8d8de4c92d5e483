// Part of the stand-in for Unity's engine: the assets (Texture, Texture2D, RenderTexture, AudioClip,
// TextAsset, Material, Mesh). They are plain objects that keep their values; nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here; Unity keeps it as the depth-buffer bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        public float length { get; internal set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Material : Object
    {
        const string Main = "_MainTex";
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        internal Material() { }

        /// <summary>
        /// Only the name, color and texture settings are copied, since those are all this stub
        /// keeps; Unity copies the shader and all properties.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get => GetTexture(Main); set => SetTexture(Main, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(Main); set => SetTextureOffset(Main, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(Main); set => SetTextureScale(Main, value); }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one;

        internal override Object CloneAsset() => new Material(this);
    }
}
