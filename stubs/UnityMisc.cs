// Stand-in for the Unity engine's time, input, screen, application, log, textures, audio,
// attributes and JsonUtility: only the members that the game's scripts and the example call,
// with plain behaviour (textures keep real pixels; no renderer). Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, F1, F2, F3, F4, F5
    }

    /// <summary>Input of the current frame, set by the host for one frame.</summary>
    public static class Input
    {
        private static HashSet<KeyCode> m_setPendingKeys = new HashSet<KeyCode>(), m_setKeys = new HashSet<KeyCode>();
        private static HashSet<int> m_setPendingButtons = new HashSet<int>(), m_setButtons = new HashSet<int>();
        private static Vector2 m_v2PendingWheel;

        /// <summary>
        /// Settable here so the host can place the pointer, while Unity's mousePosition is
        /// read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKeyDown => m_setKeys.Count > 0 || m_setButtons.Count > 0;
        public static bool GetKeyDown(KeyCode k) => m_setKeys.Contains(k);
        public static bool GetMouseButtonDown(int i) => m_setButtons.Contains(i);

        public static void PressKey(KeyCode k) => m_setPendingKeys.Add(k);
        public static void PressMouseButton(int i) => m_setPendingButtons.Add(i);
        public static void Scroll(float fY) => m_v2PendingWheel = new Vector2(0, fY);

        internal static void Reset()
        {
            m_setPendingKeys.Clear(); m_setKeys.Clear(); m_setPendingButtons.Clear(); m_setButtons.Clear();
            m_v2PendingWheel = Vector2.zero; mouseScrollDelta = Vector2.zero; mousePosition = Vector3.zero;
        }
        internal static void BeginFrame()
        {
            m_setKeys = m_setPendingKeys; m_setPendingKeys = new HashSet<KeyCode>();
            m_setButtons = m_setPendingButtons; m_setPendingButtons = new HashSet<int>();
            mouseScrollDelta = m_v2PendingWheel; m_v2PendingWheel = Vector2.zero;
        }
        internal static void EndFrame()
        {
            m_setKeys.Clear(); m_setButtons.Clear(); mouseScrollDelta = Vector2.zero;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; private set; }

        private static (int w, int h, bool bFullScreen)? m_pending;

        internal static void Reset() { width = 1920; height = 1200; fullScreen = false; m_pending = null; }

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void SetResolution(int w, int h, bool bFullScreen) { m_pending = (w, h, bFullScreen); }

        /// <summary>A change of size resizes the canvases and tells the active UIBehaviours.</summary>
        internal static void ApplyPending()
        {
            if (m_pending == null) return;
            var (w, h, bFullScreen) = m_pending.Value;
            m_pending = null;
            fullScreen = bFullScreen;
            if (w == width && h == height) return;
            width = w;
            height = h;
            foreach (Canvas c in EngineHost.Roots.SelectMany(r => r.GetComponents<Canvas>()).ToList())
            {
                RectTransform rt = (RectTransform)c.transform;
                rt.sizeDelta = new Vector2(w, h);
                rt.localPosition = new Vector3(w / 2f, h / 2f, 0);
            }
            EngineHost.SendToActive<EventSystems.UIBehaviour>("OnRectTransformDimensionsChange");
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = "";
        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.WriteLog(message == null ? "Null" : message.ToString());
        public static void print(object message) => Log(message);
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static Texture2D current { get; private set; }
        /// <summary>
        /// Only records the texture and ignores the hotspot and mode.
        /// </summary>
        public static void SetCursor(Texture2D tex, Vector2 v2Hotspot, CursorMode mode) { current = tex; }
        internal static void Reset() { current = null; }
    }

    // ---- attributes the scripts carry
    public class PropertyAttribute : Attribute { public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These constructors drop their arguments, so unlike Unity's attributes they expose no height,
    /// header, tooltip or min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float h = 8) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string s) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string s) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string strText) { text = strText; }
    }

    // ---- textures, with real pixels
    public enum TextureFormat { RGB24, RGBA32, ARGB32 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        /// <summary>The pixels, row by row from the bottom; null while every pixel is m_cFill.</summary>
        internal Color[] m_arrPixels;
        internal Color m_cFill;

        internal Color Pixel(int x, int y)
        {
            if (m_arrPixels == null) return m_cFill;
            // Out-of-range coordinates are clamped to the edge, whereas Unity's default Repeat
            // wrap mode would wrap them around.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_arrPixels[y * width + x];
        }

        internal Color[] Pixels()
        {
            if (m_arrPixels == null) m_arrPixels = Enumerable.Repeat(m_cFill, width * height).ToArray();
            return m_arrPixels;
        }
    }

    public class Texture2D : Texture
    {
        private readonly TextureFormat m_format;

        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, true) { }
        public Texture2D(int w, int h, TextureFormat format, bool bMipChain)
        {
            width = w;
            height = h;
            m_format = format;
            m_cFill = format == TextureFormat.RGB24 ? Color.black : Color.clear;
        }

        private Color Stored(Color c) => m_format == TextureFormat.RGB24 ? new Color(c.r, c.g, c.b, 1) : c;

        public Color GetPixel(int x, int y) => Pixel(x, y);
        public Color[] GetPixels(int iMip = 0) => (Color[])Pixels().Clone();
        public void SetPixels(Color[] arr, int iMip = 0)
        {
            Color[] arrPixels = Pixels();
            // An array shorter than the texture fills only its own length and leaves the remaining
            // pixels unchanged, while Unity rejects an array smaller than width times height.
            for (int i = 0; i < arrPixels.Length && i < arr.Length; i++) arrPixels[i] = Stored(arr[i]);
        }
        public void Apply() { }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color c0 = Pixel(x0, y0) * (1 - fx) + Pixel(x0 + 1, y0) * fx;
            Color c1 = Pixel(x0, y0 + 1) * (1 - fx) + Pixel(x0 + 1, y0 + 1) * fx;
            return c0 * (1 - fy) + c1 * fy;
        }

        /// <summary>Copies from RenderTexture.active, or from the screen, a blank buffer.</summary>
        public void ReadPixels(Rect source, int iDestX, int iDestY, bool bRecalculateMipMaps = true)
        {
            // No scene is rendered, so without an active render texture this copies black rather
            // than the drawn frame that Unity would copy.
            Texture src = RenderTexture.active;
            if ((src == null || src.m_arrPixels == null) && iDestX == 0 && iDestY == 0 && source.width >= width && source.height >= height)
            {
                m_arrPixels = null;
                m_cFill = Stored(src == null ? Color.black : src.m_cFill);
                return;
            }
            Color[] arrPixels = Pixels();
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int dx = iDestX + x, dy = iDestY + y;
                    if (dx >= width || dy >= height) continue;
                    arrPixels[dy * width + dx] = Stored(src != null ? src.Pixel((int)source.x + x, (int)source.y + y) : Color.black);
                }
            }
        }

        private int BytesPerPixel => m_format == TextureFormat.RGB24 ? 3 : 4;

        public byte[] GetRawTextureData()
        {
            int n = BytesPerPixel;
            byte[] arr = new byte[width * height * n];
            for (int i = 0; i < width * height; i++)
            {
                Color32 c = m_arrPixels == null ? m_cFill : m_arrPixels[i];
                // Writes the bytes as R, G, B, A for every four-byte format, though Unity lays out
                // ARGB32 as A, R, G, B. No mip levels follow, even for a texture made with a mip
                // chain.
                arr[i * n] = c.r; arr[i * n + 1] = c.g; arr[i * n + 2] = c.b;
                if (n == 4) arr[i * n + 3] = c.a;
            }
            return arr;
        }

        public void LoadRawTextureData(byte[] arr)
        {
            int n = BytesPerPixel;
            Color[] arrPixels = Pixels();
            // Expects the same byte order as GetRawTextureData here, with no mip data.
            if (arr == null || arr.Length < arrPixels.Length * n) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < arrPixels.Length; i++)
            {
                arrPixels[i] = new Color32(arr[i * n], arr[i * n + 1], arr[i * n + 2], n == 4 ? arr[i * n + 3] : (byte)255);
            }
        }
    }

    public class UnityException : Exception { public UnityException(string s) : base(s) { } }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int w, int h, int iDepth)
        {
            width = w;
            height = h;
            m_cFill = Color.clear;
        }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, so there is no pooling
        /// as in Unity.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int iDepth) => new RenderTexture(w, h, iDepth);
        public static void ReleaseTemporary(RenderTexture rt) { }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader { get; }
        public Material(Shader s) { shader = s; }
    }

    public static class Graphics
    {
        /// <summary>Copies the pixels, scaled to the target's size; no shader runs.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            dest.m_arrPixels = null;
            dest.m_cFill = source.m_cFill;
            if (source.m_arrPixels == null) return;
            dest.Pixels();
            // Takes the source pixel at the scaled-down coordinates with no filtering: a source 4
            // pixels wide copied into a target 2 wide takes columns 0 and 2.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.m_arrPixels[y * dest.width + x] = source.Pixel(x * source.width / dest.width, y * source.height / dest.height);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// Keeps neither the pivot nor the pixels-per-unit argument.
        /// </summary>
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 v2Pivot, float fPixelsPerUnit = 100) =>
            new Sprite { texture = tex, rect = rect, name = tex == null ? "" : tex.name };
    }

    public class Camera : Behaviour { }

    public static class GUIUtility
    {
        public static Vector2 GUIToScreenPoint(Vector2 v) => v;
    }

    public static class RectTransformUtility
    {
        /// <summary>The point relative to the rect's centre; an overlay canvas always reaches it.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 v2Screen, Camera cam, out Vector2 v2Local)
        {
            // Ignores the rect's pivot, scale and rotation.
            v2Local = v2Screen - (Vector2)rect.position;
            return true;
        }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    // ---- audio
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    /// <summary>Plays nothing; keeps which clip plays, how loud and until when.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        private float m_fEnd = -1;
        public bool isPlaying => m_fEnd >= 0 && (loop || Time.time < m_fEnd);
        public void Play() { m_fEnd = Time.time + (clip == null ? 0 : clip.length); }
        public void Stop() { m_fEnd = -1; }
    }

    /// <summary>Public and [SerializeField] fields as JSON, through System.Text.Json.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions m_options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        private static void FieldsOnly(JsonTypeInfo ti)
        {
            if (ti.Kind != JsonTypeInfoKind.Object) return;
            ti.Properties.Clear();
            foreach (FieldInfo fi in ti.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Unlike Unity, this also writes and reads readonly fields and fields whose class
                // type lacks [Serializable].
                if (!(fi.IsPublic || fi.GetCustomAttribute<SerializeField>() != null) || fi.IsNotSerialized) continue;
                JsonPropertyInfo pi = ti.CreateJsonPropertyInfo(fi.FieldType, fi.Name);
                pi.Get = o => fi.GetValue(o);
                pi.Set = (o, v) => fi.SetValue(o, v);
                ti.Properties.Add(pi);
            }
        }

        public static string ToJson(object o) => JsonSerializer.Serialize(o, o.GetType(), m_options);

        public static T FromJson<T>(string strJson)
        {
            try { return JsonSerializer.Deserialize<T>(strJson, m_options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
