// Stand-in for the rest of the Unity engine that the scripts call: time, input, screen, application,
// PlayerPrefs (in memory), logging, the orthographic camera, renderers, materials, textures, sprites,
// Animator (plays nothing), ParticleSystem and the attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds in this stub, unlike Unity, where deltaTime is the time the last
        /// frame took.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>The host sets the pointer (screen pixels) and the button; a press counts for the frame it starts in.</summary>
    public static class Input
    {
        internal static bool held, wasHeld;
        public static Vector3 mousePosition { get; private set; }

        public static void Set(Vector2 screenPoint, bool buttonHeld)
        {
            mousePosition = screenPoint;
            held = buttonHeld;
        }

        /// <summary>
        /// Only button 0 ever counts as pressed in this stub, unlike Unity, which also reports
        /// buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
        public static bool GetMouseButton(int button) => button == 0 && held;
        /// <summary>
        /// Ignores its index and returns the pointer, where Unity returns the touch at that index.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { position = mousePosition };
    }

    public static class Screen
    {
        public static int width = 1080, height = 1920;
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.Android;
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool quitRequested { get; internal set; }

        public static void Quit()
        {
            Debug.Log("Application.Quit()");
            quitRequested = true;
        }
    }

    public static class PlayerPrefs
    {
        static readonly SortedDictionary<string, int> values = new SortedDictionary<string, int>();
        public static IReadOnlyDictionary<string, int> Stored => values;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();
    }

    public static class Debug
    {
        public static readonly List<string> lines = new List<string>();

        public static void Log(object message)
        {
            lines.Add(message?.ToString());
            Console.WriteLine(message);
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
    }

    /// <summary>Orthographic: maps world and screen from its position, orthographicSize and the screen size.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.CompareTag("MainCamera") && c.enabled) return c;
                return null;
            }
        }

        float PixelsPerUnit => Screen.height / (2 * orthographicSize);

        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(
            (p.x - transform.position.x) * PixelsPerUnit + Screen.width / 2f,
            (p.y - transform.position.y) * PixelsPerUnit + Screen.height / 2f, p.z - transform.position.z);

        public Vector3 ScreenToWorldPoint(Vector3 s) => new Vector3(
            (s.x - Screen.width / 2f) / PixelsPerUnit + transform.position.x,
            (s.y - Screen.height / 2f) / PixelsPerUnit + transform.position.y, transform.position.z + s.z);
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Checks only the rect's size, not its position, so an offset rect that runs past the
            // texture passes here, while Unity throws for it.
            if (texture == null || rect.size.x > texture.width || rect.size.y > texture.height)
                throw new ArgumentException("Could not create sprite: the rect lies outside the texture");
            return new Sprite { name = texture.name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal object owner;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;

        public Material(string name) => this.name = name;

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.white;
        public void SetColor(string property, Color value) => colors[property] = value;
    }

    /// <summary>Reading material gives this renderer its own copy of the shared one, as the engine does.</summary>
    public class Renderer : Component
    {
        Material m_material;
        public bool enabled = true;
        public Material sharedMaterial { get => m_material; set => m_material = value; }

        public Material material
        {
            get
            {
                if (m_material == null || !ReferenceEquals(m_material.owner, this)) m_material = new Material(m_material) { owner = this };
                return m_material;
            }
            set => m_material = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] points) => Array.Copy(points, positions, Math.Min(points.Length, positions.Length));
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
        public void Update(float deltaTime) { }
    }

    public class ParticleSystem : Component { }

    public class GUIStyle { }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName;
    }
}
