// Stands in for the Unity engine's immediate-mode GUI: nothing is drawn on a screen. Each OnGUI pass
// records the texts it draws, in order, for the host to read; the host clicks a button by its text
// and sets the slider's value for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new();
        public GUIStyle button { get; } = new();
    }

    public static class GUI
    {
        /// <summary>Host side: the texts of the last OnGUI pass, buttons in [brackets].</summary>
        public static readonly List<string> drawn = new();
        /// <summary>Host side: the first button drawn whose text starts with this is clicked, once.</summary>
        public static string click;
        /// <summary>Host side: the value a slider returns this frame, when set.</summary>
        public static float? slide;
        public static GUISkin skin { get; } = new();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.Scale(Vector3.one);
        public static void DrawTexture(Rect position, Texture2D image) { }
        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            drawn.Add("[" + text + "]");
            if (click == null || !text.StartsWith(click)) return false;
            click = null; return true;
        }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => slide is float v ? Mathf.Clamp(v, leftValue, rightValue) : value;
    }
}
