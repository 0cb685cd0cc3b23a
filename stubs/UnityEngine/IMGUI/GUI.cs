// Stand-in for part of the game engine (UnityEngine): immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent, ...).
// Nothing is drawn. Host API (not in the engine):
//   GUI.Press(label)  arms a press: the next GUI.Button/RepeatButton call whose text equals label returns true, and
//                     the press is then cleared (one press per call to Press; pressing twice arms two calls).
//   GUI.Release(label) drops that armed press (null: all of them, and armed drags), e.g. between tests.
//   GUI.Slide(point, value) arms a drag: the next GUI.HorizontalSlider call whose rect holds point returns value
//                     (clamped to its range), and the drag is then cleared.
//   GUI.Drawn         if set, is called with the rect and text of every Label, Box, Button and Window call.
// Otherwise buttons return false; sliders give back their value (clamped to the range).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8
    }

    // The GUI event being handled; the host may set Event.current (none is made by the stand-in).
    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public Vector2 mousePosition { get; set; }

        public void Use()
        {
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static readonly List<string> pressed = new List<string>();
        private static readonly List<KeyValuePair<Vector2, float>> slid = new List<KeyValuePair<Vector2, float>>();
        private static GUISkin s_Skin;

        public static Action<Rect, string> Drawn;

        public static void Press(string label)
        {
            pressed.Add(label);
        }

        public static void Slide(Vector2 point, float value)
        {
            slid.Add(new KeyValuePair<Vector2, float>(point, value));
        }

        public static void Release(string label)
        {
            if (label == null)
            {
                pressed.Clear();
                slid.Clear();
            }
            else
            {
                pressed.Remove(label);
            }
        }

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }

        public static GUISkin skin
        {
            get => s_Skin ??= new GUISkin();
            set => s_Skin = value;
        }

        private static void Draw(Rect position, string text)
        {
            Drawn?.Invoke(position, text ?? "");
        }

        public static void Label(Rect position, string text)
        {
            Draw(position, text);
        }

        public static void Box(Rect position, string text)
        {
            Draw(position, text);
        }

        public static bool Button(Rect position, string text)
        {
            Draw(position, text);
            if (enabled && pressed.Remove(text ?? ""))
            {
                changed = true;
                return true;
            }
            return false;
        }

        public static bool RepeatButton(Rect position, string text)
        {
            return Button(position, text);
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            int i = enabled ? slid.FindIndex(p => position.Contains(p.Key)) : -1;
            if (i >= 0)
            {
                value = slid[i].Value;
                slid.RemoveAt(i);
                changed = true;
            }
            return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        // Calls the window function once, at once, and gives back the rect unchanged.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Draw(clientRect, text);
            func?.Invoke(id);
            return clientRect;
        }
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(Texture image)
        {
            this.image = image;
        }

        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }

        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        // Rough size: 0.6 of the font size (13 when 0) per character of the longest line, 1.2 of it per line.
        public Vector2 CalcSize(GUIContent content)
        {
            float fs = fontSize > 0 ? fontSize : 13;
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(Mathf.Ceil(longest * fs * 0.6f), Mathf.Ceil(lines.Length * fs * 1.2f));
        }

        public float CalcHeight(GUIContent content, float width)
        {
            Vector2 size = CalcSize(content);
            return wordWrap && width > 0f ? size.y * Mathf.Max(1f, Mathf.Ceil(size.x / width)) : size.y;
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter, wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window", alignment = TextAnchor.UpperCenter };
    }

    public static class GUILayoutUtility
    {
        private static Rect s_Last;

        // Reserves the content's rough size (see GUIStyle.CalcSize) at the origin.
        public static Rect GetRect(GUIContent content, GUIStyle style)
        {
            Vector2 size = (style ?? GUI.skin.label).CalcSize(content);
            return s_Last = new Rect(0f, 0f, size.x, size.y);
        }

        public static Rect GetLastRect()
        {
            return s_Last;
        }
    }
}
