// Stand-in for the Unity engine: nothing is drawn, each control prints one line, and the input of a
// frame (the label clicked, the label under the mouse, the text typed) is set before it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Only null converts to false here, unlike Unity, where a destroyed object also converts
        /// to false.
        /// </summary>
        public static implicit operator bool(Object target) => target != null;
    }

    public class MonoBehaviour : Object { }

    public class GameObject : Object
    {
        public static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            foreach (Type type in components)
            {
                var behaviour = (MonoBehaviour)Activator.CreateInstance(type);
                behaviours.Add(behaviour);
                type.GetMethod("Awake", AnyInstance)?.Invoke(behaviour, null);
            }
        }

        public static void Frame()
        {
            GUI.tooltip = "";
            foreach (MonoBehaviour behaviour in behaviours)
                behaviour.GetType().GetMethod("OnGUI", AnyInstance)?.Invoke(behaviour, null);
            GUI.clicked = GUI.typed = null;
        }
    }

    public class WWW
    {
        readonly string path;

        public WWW(string url) => path = url.Substring("file://".Length);

        public void LoadImageIntoTexture(Texture2D texture)
        {
            // Only names the texture after a file that exists; no pixels are loaded, unlike Unity.
            if (File.Exists(path)) texture.name = Path.GetFileName(path);
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public record struct Rect(float x, float y, float width, float height);
    public record struct Vector2(float x, float y);
    public record struct Color(float r, float g, float b);

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public Vector2 contentOffset;
        public int fontSize;
    }

    public class GUISkin
    {
        readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

        /// <summary>
        /// An unknown name gets a new style that is kept, unlike Unity, which returns null for a
        /// style it does not find.
        /// </summary>
        public GUIStyle FindStyle(string name) => styles.TryGetValue(name, out var style) ? style : styles[name] = new GUIStyle();
    }

    public class GUIContent
    {
        public Texture image;
        public string tooltip;

        public GUIContent(Texture image, string tooltip)
        {
            this.image = image;
            this.tooltip = tooltip;
        }
    }

    public class GUILayoutOption { }

    public enum EventType { Repaint }

    public class Event
    {
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
    }

    /// <summary>
    /// Fixed at 1280, where Unity gives the real screen width.
    /// </summary>
    public static class Screen { public static int width = 1280; }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin;
        public static string tooltip = "", clicked, mouseOver, typed;

        public static bool Button(Rect position, GUIContent content, GUIStyle style) => GUILayout.Button(content);

        public static bool Button(Rect position, string text) => GUILayout.Button(text);

        internal static bool Pressed(string label, string line)
        {
            Console.WriteLine(line);
            if (label != clicked) return false;
            clicked = null;
            return true;
        }
    }

    public static class GUILayout
    {
        public static void Window(int id, Rect position, GUI.WindowFunction function, string title)
        {
            Console.WriteLine($"== {title} ==");
            function(id);
        }

        public static void Label(string text, params GUILayoutOption[] options) => Console.WriteLine(text);

        public static string TextField(string text, int maxLength)
        {
            if (GUI.typed != null) text = GUI.typed.Substring(0, Math.Min(GUI.typed.Length, maxLength));
            Console.WriteLine($"{{{text}}}");
            return text;
        }

        public static bool Button(string text) => GUI.Pressed(text, $"[{text}]");

        public static bool Button(GUIContent content)
        {
            if (content.tooltip == GUI.mouseOver) GUI.tooltip = content.tooltip;
            return GUI.Pressed(content.tooltip, $"[{content.image?.name}|{content.tooltip}]");
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static void BeginHorizontal() { }

        public static void EndHorizontal() { }

        public static void BeginVertical() { }

        public static void EndVertical() { }

        public static void FlexibleSpace() { }
    }
}
