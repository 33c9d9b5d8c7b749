// Stand-in for Unity's engine services: Input, Time, Debug, Application, Screen, Resources, JsonUtility,
// the serialization attributes, and the rendering types (Mesh, Material, Renderer, Texture2D, Camera).
// There is no renderer and no physics engine: these only keep the values the scripts set and read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    // Read from the state that the player loop sets for the current frame.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static bool leftButton;
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Unlike Unity, where GetKeyDown is true only in the frame a key goes down, this reads the
        /// same set of keys for the frame as GetKey.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && leftButton;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        internal static void EndFrame() { keysDown.Clear(); axes.Clear(); leftButton = false; }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds, unlike Unity, where deltaTime is the measured time of the last
        /// frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        internal static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.Raise(text, Environment.StackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        public static string dataPath => Directory.GetCurrentDirectory();
        public static string persistentDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvolutionVisualizer");
    }

    public struct Resolution { public int width, height; }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080, unlike Unity, which reports the monitor's current mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        /// <summary>
        /// The full-screen mode is ignored; Unity applies it along with the size.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; }
    }

    // Loads the .asset files shipped under Resources/ next to the program, in file-name order.
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (!Directory.Exists(dir)) return Array.Empty<T>();
            return Directory.GetFiles(dir, "*.asset").OrderBy(f => f, StringComparer.Ordinal)
                .Select(LoadAsset).OfType<T>().ToArray();
        }

        static Object LoadAsset(string file)
        {
            var values = new Dictionary<string, string>();
            foreach (var line in File.ReadLines(file).Where(l => l.StartsWith("  ") && !l.StartsWith("   ")))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) values[line.Substring(2, colon - 2)] = line.Substring(colon + 1).Trim();
            }
            var id = values["m_EditorClassIdentifier"].Split("::");
            var type = Type.GetType($"{id[1]}, {id[0]}", true);
            var asset = ScriptableObject.CreateInstance(type);
            asset.name = values["m_Name"];
            foreach (var (key, value) in values.Where(kv => !kv.Key.StartsWith("m_")))
            {
                var field = Player.FindField(type, key);
                field?.SetValue(asset, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }
            return asset;
        }
    }

    public static class JsonUtility
    {
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions { IncludeFields = true, WriteIndented = pretty };
        public static string ToJson(object obj, bool prettyPrint = false) => JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options(false));
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Returns a new shader for any name, unlike Unity, which gives null when no shader of that
        /// name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) : this(source.shader)
        {
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }
        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetVector(string property, Vector4 value) => vectors[property] = value;
        public override string ToString() =>
            $"{shader?.name} color={color}" + string.Concat(floats.Select(f => $" {f.Key}={Player.Format(f.Value)}")) +
            string.Concat(vectors.Select(v => $" {v.Key}={v.Value}"));
    }

    public class Mesh : Object
    {
        Vector3[] verts = Array.Empty<Vector3>();
        public int[] triangles = Array.Empty<int>();
        public Color[] colors = Array.Empty<Color>();
        public Vector3[] normals = Array.Empty<Vector3>();
        public Bounds bounds;
        public Vector3[] vertices
        {
            get => verts;
            set { verts = value; RecalculateBounds(); }
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var min = verts[0]; var max = verts[0];
            foreach (var v in verts)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        public void RecalculateNormals()
        {
            var sum = new System.Numerics.Vector3[verts.Length];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                var n = System.Numerics.Vector3.Cross(verts[triangles[t + 1]].N - verts[triangles[t]].N, verts[triangles[t + 2]].N - verts[triangles[t]].N);
                for (int k = 0; k < 3; k++) sum[triangles[t + k]] += n;
            }
            normals = sum.Select(n => n == System.Numerics.Vector3.Zero ? Vector3.zero : Vector3.From(System.Numerics.Vector3.Normalize(n))).ToArray();
        }
    }

    public class MeshFilter : Component
    {
        Mesh current;
        public Mesh mesh { get => current ??= new Mesh(); set => current = value; }
        internal override string Describe() =>
            $"mesh: {mesh.vertices.Length} vertices, {mesh.triangles.Length / 3} triangles, {mesh.colors.Length} colors (first {mesh.colors.FirstOrDefault()}), bounds {mesh.bounds}";
    }

    public class Renderer : Component
    {
        bool ownMaterial;
        public Material sharedMaterial;
        // Like Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
                ownMaterial = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }
        internal override string Describe() => $"material={sharedMaterial}";
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = Array.Empty<Vector3>();
        public float widthMultiplier = 1f;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        internal override string Describe() => $"{base.Describe()} width={Player.Format(widthMultiplier)} points={string.Join(" ", points)}";
    }

    public class Collider : Component { }
    public class SphereCollider : Collider { public float radius = 0.5f; }

    public struct RaycastHit { public Vector3 point; }
    public static class Physics
    {
        // No physics engine: a ray hits nothing.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            return false;
        }
    }
    public static class LayerMask
    {
        /// <summary>
        /// Returns -1 for every name; Unity gives -1 only for names that are not defined layers.
        /// </summary>
        public static int NameToLayer(string layerName) => -1;
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Does nothing; in Unity, Apply uploads pixel changes to the GPU, while here SetPixel and
        /// SetPixels already store them.
        /// </summary>
        public void Apply() { }
        public override string ToString() =>
            $"{width}x{height} " + string.Join(" ", pixels.GroupBy(p => p.ToString()).OrderByDescending(g => g.Count()).Select(g => $"{g.Key}:{g.Count()}"));
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        internal override string Describe() =>
            $"rect={rect} pixelRect={pixelRect} fieldOfView={Player.Format(fieldOfView)} farClipPlane={Player.Format(farClipPlane)}";
    }
}
