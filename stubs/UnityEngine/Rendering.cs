// Stand-in for Unity's rendering types (engine, not rebuilt): renderers, materials, textures, sprites,
// cameras and text meshes hold what the game sets; nothing is drawn. Renderer.material(s) gives the
// renderer its own copies as Unity does, so a colour set there stays on that renderer.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { sharedMaterials = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
        public Material material { get { Material[] mats = materials; return mats.Length > 0 ? mats[0] : null; } set { sharedMaterial = value; } }

        // Replaces every material not yet owned by this renderer with its own copy.
        public Material[] materials
        {
            get
            {
                Material[] mats = (Material[])m_Materials.Clone();
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i] != null && mats[i].m_Owner != this)
                        mats[i] = new Material(mats[i]) { m_Owner = this };
                }
                m_Materials = mats;
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Shader : Object { }

    public class Material : Object
    {
        [System.NonSerialized] internal Renderer m_Owner;
        private Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        /// <summary>
        /// The shader argument is dropped and the material has no shader property, whereas a Unity
        /// material keeps the shader it was built with.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            m_Properties = new Dictionary<string, object>(source.m_Properties);
            name = source.name;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_ST", Vector2.one); } set { m_Properties["_MainTex_ST"] = value; } }

        public void SetColor(string name, Color value) { m_Properties[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetTextureOffset(string name, Vector2 value) { m_Properties[name + "_Offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_Offset", Vector2.zero); }

        private T Get<T>(string key, T fallback)
        {
            object value;
            return m_Properties.TryGetValue(key, out value) ? (T)value : fallback;
        }
    }

    public abstract class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Takes the size from a PNG's header; false, with the size kept, when the data is no PNG.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            // Only the width and height in the header are read and no pixels are decoded; Unity
            // decodes the whole image and also accepts JPG data, which this stub turns down with
            // false.
            width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(new System.ReadOnlySpan<byte>(data, 16, 4));
            height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(new System.ReadOnlySpan<byte>(data, 20, 4));
            return true;
        }

        // A PNG of the texture's size, every pixel transparent black (nothing is ever drawn into it).
        public byte[] EncodeToPNG()
        {
            int w = System.Math.Max(1, width), h = System.Math.Max(1, height);
            byte[] raw = new byte[h * (1 + w * 4)];
            var zipped = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(zipped, System.IO.Compression.CompressionLevel.Optimal, true))
                z.Write(raw, 0, raw.Length);
            byte[] header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, w);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(new System.Span<byte>(header, 4, 4), h);
            header[8] = 8; header[9] = 6;
            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", zipped.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(System.IO.Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            byte[] tail = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(tail, ~crc);
            s.Write(tail, 0, 4);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is dropped and the sprite has no pivot property, whereas Unity's
            // Sprite.Create keeps the pivot it is given.
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    // Plain orthographic camera: the conversions are the maths of its transform, size and the Screen.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        /// <summary>
        /// Always the whole Screen, so aspect and ScreenToViewportPoint assume a full-screen
        /// camera; Unity's pixel size follows the camera's viewport rect and its render target.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            return transform.TransformPoint(new Vector3((p.x - 0.5f) * 2f * orthographicSize * aspect, (p.y - 0.5f) * 2f * orthographicSize, p.z));
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
    }

    // Editor-only drawing: holds the colour, draws nothing.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
