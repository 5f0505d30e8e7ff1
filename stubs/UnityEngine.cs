// Stand-in for Unity's engine (no registry serves it): live objects and components, the IMGUI
// calls the plug-in makes, and Engine, which plays the game's frames. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4 }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public class Object : Il2CppObjectBase
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>
        /// Destruction is immediate here, whereas Unity destroys the object after the current
        /// frame's Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.Kill();
            else if (obj is Component c) { c.gameObject.Components.Remove(c); c.WasCollected = true; }
            else if (obj != null) obj.WasCollected = true;
        }

        /// <summary>Every live component of type T.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.Live)
                foreach (var c in go.Components)
                    if (c is T t) found.Add(t);
            return found.ToArray();
        }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static bool IsNull(Object o) => o is null || o.WasCollected;
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => _id;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();
        internal readonly List<Component> Components = new();

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Live.Add(this);
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)Components[0];

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        internal T Attach<T>(T component) where T : Component
        {
            component.Owner = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in Components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        internal void Kill()
        {
            foreach (var child in transform.Children.ToArray()) child.gameObject.Kill();
            transform.parent = null;
            foreach (var c in Components) c.WasCollected = true;
            WasCollected = true;
            Live.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;

        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;
        public override string name { get => Owner.name; set => Owner.name = value; }

        public T GetComponent<T>() => Owner.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public bool CompareTag(string tag) => Owner.tag == tag;
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new();

        public Transform parent
        {
            get => _parent;
            set { _parent?.Children.Remove(this); _parent = value; value?.Children.Add(this); }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour(IntPtr ptr) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public class ParticleSystem : Component { }
    public class ParticleSystemRenderer : Renderer { }

    /// <summary>
    /// Find never gives null here, whereas Unity returns null for a shader name it doesn't know.
    /// </summary>
    public class Shader : Object
    {
        private Shader() { }
        /// <summary>Every shader name is known here.</summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        private readonly int _width;
        internal readonly byte[] Pixels;

        /// <summary>
        /// Format, mip count and linear are ignored: four bytes per pixel and no mipmaps whatever
        /// is asked, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, int mipCount, bool linear)
        {
            _width = width;
            Pixels = new byte[width * height * 4];
        }

        public void LoadRawTextureData(Il2CppStructArray<byte> data)
        {
            if (data.Items.Length < Pixels.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided");
            Array.Copy(data.Items, Pixels, Pixels.Length);
        }

        public void SetPixel(int x, int y, Color c)
        {
            var o = (y * _width + x) * 4;
            Pixels[o] = (byte)(c.r * 255f); Pixels[o + 1] = (byte)(c.g * 255f); Pixels[o + 2] = (byte)(c.b * 255f); Pixels[o + 3] = (byte)(c.a * 255f);
        }

        /// <summary>
        /// Does nothing, while Unity's Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public static class Time
    {
        /// <summary>
        /// Advances by exactly FrameSeconds per frame here, unlike Unity, where it follows real
        /// time.
        /// </summary>
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920, while Unity reports the window's actual width.
        /// </summary>
        public static int width => 1920;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new();
    }

    /// <summary>
    /// Records the text and textures drawn in the current frame, and lets a caller click a button or
    /// toggle by its text in the next frame.
    /// </summary>
    public static class GUI
    {
        private static string _click;
        private static readonly List<string> DrawnTexts = new();
        private static readonly List<Texture> DrawnTextures = new();

        public static IReadOnlyList<string> Texts => DrawnTexts;
        public static IReadOnlyList<Texture> Textures => DrawnTextures;

        /// <summary>Clicks the first button or toggle with this text in the next frame.</summary>
        public static void Click(string text) => _click = text;

        public static void Box(Rect position, string text) => Draw(text);
        public static void Label(Rect position, string text) => Draw(text);
        public static void Label(Rect position, string text, GUIStyle style) => Draw(text);
        public static bool Button(Rect position, string text) => Draw(text) && Take(text);
        public static bool Toggle(Rect position, bool value, string text) => Draw(text) && Take(text) ? !value : value;
        public static void DrawTexture(Rect position, Texture image) => DrawnTextures.Add(image);
        /// <summary>
        /// Returns the position it was given, so the list never scrolls here; Unity returns the
        /// position after the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }

        private static bool Draw(string text)
        {
            if (!string.IsNullOrEmpty(text)) DrawnTexts.Add(text);
            return true;
        }

        private static bool Take(string text)
        {
            if (_click != text) return false;
            _click = null;
            return true;
        }

        internal static void BeginFrame() { DrawnTexts.Clear(); DrawnTextures.Clear(); }
        internal static void EndFrame() => _click = null;
    }

    /// <summary>
    /// Not a Unity type: plays the game's frames. Each frame advances the clock, makes the keys and
    /// mouse button given since the last frame pressed in it, then calls Update and OnGUI on every
    /// enabled MonoBehaviour on a live object.
    /// </summary>
    public static class Engine
    {
        public const float FrameSeconds = 1f / 30f;
        private static readonly HashSet<Key> PendingKeys = new();
        private static int _pendingButton = -1;

        public static void Press(Key key) => PendingKeys.Add(key);
        public static void Click(int button = 0) => _pendingButton = button;

        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledTime += FrameSeconds;
            Keyboard.current.Down.Clear();
            Keyboard.current.Down.UnionWith(PendingKeys);
            Mouse.current.Button = _pendingButton;
            PendingKeys.Clear();
            _pendingButton = -1;
            Call("Update");
            GUI.BeginFrame();
            Call("OnGUI");
            GUI.EndFrame();
        }

        public static void Run(float seconds)
        {
            for (var end = Time.unscaledTime + seconds; Time.unscaledTime < end;) Frame();
        }

        private static void Call(string method)
        {
            foreach (var b in Object.FindObjectsOfType<MonoBehaviour>())
                if (b.enabled && b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is MethodInfo m)
                    m.Invoke(b, null);
        }
    }
}
