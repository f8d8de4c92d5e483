// Part of the stand-in for Unity's engine: renderers, mesh filters and the texts shown on screen
// (Renderer, MeshRenderer, MeshFilter, LineRenderer, TextMesh, GUIElement, GUIText, GUI, RenderSettings,
// UI.Text). Nothing is drawn; they keep their state so the game runs and the host can print texts.
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // The renderer that made each material instance, kept outside the component so copies of it
        // make their own instances, as Unity does.
        static readonly ConditionalWeakTable<Material, Renderer> owners = new ConditionalWeakTable<Material, Renderer>();

        // Stands for the engine's default material, used by renderers whose layout names none.
        static readonly Material defaultMaterial = new Material { name = "Default-Material" };

        public bool enabled = true;
        public Material[] sharedMaterials = { defaultMaterial };

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { var m = sharedMaterials.Length > 0 ? (Material[])sharedMaterials.Clone() : new Material[1]; m[0] = value; sharedMaterials = m; }
        }

        public Material material { get => materials.FirstOrDefault(); set => sharedMaterial = value; }

        public Material[] materials
        {
            get
            {
                Material[] m = sharedMaterials.Select(Own).ToArray();
                if (!m.SequenceEqual(sharedMaterials)) sharedMaterials = m;
                return (Material[])m.Clone();
            }
            set => sharedMaterials = (Material[])value.Clone();
        }

        Material Own(Material m)
        {
            if (m == null || owners.TryGetValue(m, out Renderer r) && ReferenceEquals(r, this)) return m;
            var copy = new Material(m);
            owners.Add(copy, this);
            return copy;
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = f.sharedMesh.bounds;
                return Collider.WorldBounds(transform, b.center, b.size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        // Positions past the end grow the line instead of failing; the array is replaced, never
        // changed in place, so a copied component keeps its own line.
        public void SetPosition(int index, Vector3 position)
        {
            var p = new Vector3[Math.Max(positions.Length, index + 1)];
            positions.CopyTo(p, 0);
            p[index] = position;
            positions = p;
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public enum TextAlignment { Left, Center }

    public class TextMesh : Component
    {
        public string text = "";
        public TextAlignment alignment = TextAlignment.Left;
        public Color color = Color.white;
    }

    public class GUIElement : Behaviour
    {
        public virtual Rect GetScreenRect() => new Rect(0, 0, 0, 0);

        public bool HitTest(Vector3 screenPosition) => GetScreenRect().Contains(screenPosition);
    }

    public class GUIText : GUIElement
    {
        public string text = "";
        public Vector2 pixelOffset;
        public int fontSize;
        Material fontMaterial;

        public Material material { get => fontMaterial ??= new Material(); set => fontMaterial = value; }

        // The upper-left corner sits at the transform's x, y as a point of the screen (0..1) plus
        // pixelOffset; the size is estimated from the characters and the font size (16 px when 0).
        public override Rect GetScreenRect()
        {
            float w = Screen.width, h = Screen.height;
            float size = fontSize > 0 ? fontSize : 16;
            string[] lines = (text ?? "").Replace("\t", "    ").Split('\n');
            float width = lines.Max(l => l.Length) * size * 0.6f, height = lines.Length * size * 1.15f;
            Vector3 p = transform.position;
            return new Rect(p.x * w + pixelOffset.x, p.y * h + pixelOffset.y - height, width, height);
        }
    }

    public static class GUI
    {
        public static int depth;
        public static Color color = Color.white;
        static GUI() => Engine.Resetting += () => { depth = 0; color = Color.white; };
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class RenderSettings
    {
        public static bool fog;
        static RenderSettings() => Engine.Resetting += () => fog = false;
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
