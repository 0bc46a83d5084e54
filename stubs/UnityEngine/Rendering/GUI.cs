// Stand-in for UnityEngine.GUI and Event (engine): immediate-mode draws recorded per frame, no pixels.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum EventType
    {
        Repaint = 7
    }

    public sealed class Event
    {
        // A Repaint event from the end of Update (OnGUI runs after LateUpdate) until the next frame; null otherwise.
        public static Event current { get; set; }

        public EventType type { get; set; }
    }

    public class GUI
    {
        public readonly struct DrawCall
        {
            public DrawCall(Rect position, Texture texture, Color color)
            {
                Position = position;
                Texture = texture;
                Color = color;
            }

            public Rect Position { get; }
            public Texture Texture { get; }
            public Color Color { get; }
        }

        // What OnGUI drew in the last frame (cleared before each frame's OnGUI).
        public static readonly List<DrawCall> DrawnThisFrame = new();

        public static Color color { get; set; } = Color.white;

        public static int depth { get; set; }

        public static void DrawTexture(Rect position, Texture image)
        {
            if (image == null)
            {
                Debug.LogError("Texture is null");
                return;
            }
            if (Event.current != null && Event.current.type == EventType.Repaint)
            {
                DrawnThisFrame.Add(new DrawCall(position, image, color));
            }
        }

        [ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.EarlyUpdate += () => Event.current = null;
            EngineLoop.PostUpdate += () =>
            {
                DrawnThisFrame.Clear();
                Event.current = new Event { type = EventType.Repaint };
            };
            EngineLoop.Resetting += () =>
            {
                DrawnThisFrame.Clear();
                Event.current = null;
                color = Color.white;
            };
        }
    }
}
