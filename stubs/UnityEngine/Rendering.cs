// Stand-in for the Unity engine: rendering, animation, audio, particles and physics, all plain
// (stored values, no output). Camera maps points with a simple orthographic projection; rays hit
// box colliders only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0 }
}

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float m_OrthographicSize = 5f;

        /// <summary>
        /// Unity picks the first enabled camera tagged MainCamera; with no tags here, the first
        /// enabled live camera outside a blank group wins.
        /// </summary>
        public static Camera main
        {
            get
            {
                // A camera made blank for a prefab's field (one its code sets in Awake) is not
                // the scene's.
                foreach (Component c in Engine.LiveComponents())
                    if (c is Camera cam && cam.enabled && !(cam.transform.parent != null && cam.transform.parent.gameObject.m_BlankGroup)) return cam;
                return null;
            }
        }

        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float aspect { get { return PixelWidth / (float)PixelHeight; } }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Render draws nothing here.
        /// </summary>
        public void Render() { }

        private int PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private int PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The camera always maps points as an orthographic one, even where a Unity camera
            // would use a perspective projection. Example: with a 1920 by 1080 screen and a size
            // of 5, a point at the centre of the screen gives local x and y of zero, and the right
            // edge gives about 8.9 units.
            Vector3 local = new Vector3((p.x / PixelWidth - 0.5f) * 2f * m_OrthographicSize * aspect, (p.y / PixelHeight - 0.5f) * 2f * m_OrthographicSize, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / (2f * m_OrthographicSize * aspect) + 0.5f) * PixelWidth, (local.y / (2f * m_OrthographicSize) + 0.5f) * PixelHeight, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * PixelWidth, p.y * PixelHeight, p.z)); }

        public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)), transform.rotation * Vector3.forward); }
    }

    public class Renderer : Component
    {
        private Material m_Material;
        private Material m_SharedMaterial;
        [SerializeField] private int m_SortingOrder;

        // Its mesh or sprite is blank: a unit box at its position.
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
        public Material material
        {
            get { if (m_Material == null) m_Material = new Material(sharedMaterial); return m_Material; }
            set { m_Material = value; }
        }
        public Material sharedMaterial
        {
            // Unity gives null here when no material is set, but this stub makes a default
            // material instead.
            get { if (m_SharedMaterial == null) m_SharedMaterial = new Material((Shader)null) { name = "Default-Material" }; return m_SharedMaterial; }
            set { m_SharedMaterial = value; }
        }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public bool useLightProbes { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField, BlankFill] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        internal Material() { }
        internal Material(Shader shader) { this.shader = shader; }
        internal Material(Material source)
        {
            if (source == null) return;
            shader = source.shader; name = source.name;
            foreach (KeyValuePair<string, object> p in source.m_Values) m_Values[p.Key] = p.Value;
        }
        public Shader shader { get; set; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { m_Values[name + "_ST_Offset"] = value; }
        private Texture GetTexture(string name) { object v; return m_Values.TryGetValue(name, out v) ? v as Texture : null; }
    }

    public sealed class Shader : Object
    {
        internal Shader() { }
        /// <summary>
        /// Every name gives a new shader here, while Unity returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public void RecalculateNormals() { }
        public Bounds bounds
        {
            get
            {
                if (vertices == null || vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 mn = vertices[0], mx = vertices[0];
                foreach (Vector3 v in vertices)
                {
                    mn = new Vector3(Math.Min(mn.x, v.x), Math.Min(mn.y, v.y), Math.Min(mn.z, v.z));
                    mx = new Vector3(Math.Max(mx.x, v.x), Math.Max(mx.y, v.y), Math.Max(mx.z, v.z));
                }
                return new Bounds((mn + mx) * 0.5f, mx - mn);
            }
        }
    }

    public enum FilterMode { Bilinear = 1 }

    public class Texture : Object
    {
        internal int m_Width = 2, m_Height = 2;
        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        private byte[] m_Encoded = new byte[0];
        internal Texture2D() { }
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }

        // Keeps the bytes and reads the size from a PNG header when there is one.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            m_Encoded = data;
            // No pixels are decoded. Any non-empty data counts as loaded, whereas Unity returns
            // false for data it cannot read. Only a PNG header changes the size.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }

        /// <summary>
        /// The stored bytes come back as they were loaded, not re-encoded, so a texture that never
        /// loaded data gives an empty array.
        /// </summary>
        public byte[] EncodeToPNG() { return (byte[])m_Encoded.Clone(); }
    }

    public sealed class RenderTexture : Texture
    {
        internal RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public static RenderTexture active { get; set; }
        public bool IsCreated() { return true; }
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }

    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// State queries give fixed defaults here. Animation.Play reports false and the audio calls
        /// below play nothing, so isPlaying stays false.
        /// </summary>
        public bool IsName(string name) { return false; }
        public float normalizedTime { get { return 0f; } }
    }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public void SetTrigger(string name) { m_Params[name] = true; }
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public bool GetBool(string name) { object v; return m_Params.TryGetValue(name, out v) && v is bool b && b; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public void SetInteger(string name, int value) { m_Params[name] = value; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
    }

    public sealed class AnimationState
    {
        private AnimationState() { }
        public float speed { get; set; }
    }

    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        // No clips: there is no state to walk over.
        public System.Collections.IEnumerator GetEnumerator() { return new AnimationState[0].GetEnumerator(); }
        public bool Play() { return false; }
        public bool Play(string animation) { return false; }
    }

    public sealed class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public void Play() { }
        public void Clear() { }
    }

    public sealed class AudioClip : Object { internal AudioClip() { } }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public int priority { get; set; } = 128;
        public bool isPlaying { get { return false; } }
        public void Play() { }
        public void PlayDelayed(float delay) { }
        public void Pause() { }
        public void Stop() { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class Collider : Component { }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;
        [SerializeField] private Vector3 m_Center;
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Hits(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        // The live box colliders on the mask's layers that the ray crosses (the board's input plane
        // among them), the nearest first; no other collider shape is hit.
        internal static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Component c in Engine.LiveComponents())
            {
                BoxCollider box = c as BoxCollider;
                if (box == null || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                Vector3 o = box.transform.InverseTransformPoint(ray.origin);
                Vector3 d = box.transform.InverseTransformPoint(ray.origin + ray.direction) - o;
                float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
                float[] min = { box.center.x - box.size.x / 2f, box.center.y - box.size.y / 2f, box.center.z - box.size.z / 2f };
                float[] max = { box.center.x + box.size.x / 2f, box.center.y + box.size.y / 2f, box.center.z + box.size.z / 2f };
                // Starting near at zero means a ray whose origin lies inside a box hits it at
                // distance 0, while Unity does not report a collider that the ray starts inside.
                float near = 0f, far = maxDistance;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (ds[i] == 0f) { if (os[i] < min[i] || os[i] > max[i]) near = far + 1f; continue; }
                    float t1 = (min[i] - os[i]) / ds[i], t2 = (max[i] - os[i]) / ds[i];
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (near <= far) hits.Add(new RaycastHit { collider = box, point = ray.origin + ray.direction * near, distance = near });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }

    public struct LayerMask
    {
        private int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static int NameToLayer(string layerName)
        {
            // Only built-in layer names resolve here; a layer a project defines gives -1 in this
            // stub.
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Component
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_BlocksRaycasts = true;
        public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    public sealed class RectOffset
    {
        public int left { get; set; }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>
        /// This always returns true, while Unity returns false when the screen point's ray misses
        /// the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = cam == null ? new Vector3(screenPoint.x, screenPoint.y, rect.position.z) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return true;
        }
    }

    public sealed class GUIStyle { }
}
