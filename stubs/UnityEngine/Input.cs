// Stands in for the Unity Input System: the keys and mouse controls the game reads, which the host
// sets each frame. No device is read.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal static readonly List<ButtonControl> all = new();
        bool down, before;
        public ButtonControl() => all.Add(this);
        public bool isPressed => down;
        public bool wasPressedThisFrame => down && !before;
        /// <summary>Host side: held or not from now on; a held control counts as pressed anew this frame.</summary>
        public void Press(bool held) { down = held; before = false; }
        internal static void EndFrame() { foreach (var b in all) b.before = b.down; }
    }

    public class Vector2Control
    {
        /// <summary>Host side: what ReadValue returns this frame.</summary>
        public Vector2 value { get; set; }
        public Vector2 ReadValue() => value;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new();
        public ButtonControl wKey { get; } = new();
        public ButtonControl aKey { get; } = new();
        public ButtonControl sKey { get; } = new();
        public ButtonControl dKey { get; } = new();
        public ButtonControl upArrowKey { get; } = new();
        public ButtonControl downArrowKey { get; } = new();
        public ButtonControl leftArrowKey { get; } = new();
        public ButtonControl rightArrowKey { get; } = new();
        public ButtonControl spaceKey { get; } = new();
        public ButtonControl leftShiftKey { get; } = new();
        public ButtonControl rightShiftKey { get; } = new();
        public ButtonControl eKey { get; } = new();
        public ButtonControl rKey { get; } = new();
        public ButtonControl escapeKey { get; } = new();
        public ButtonControl enterKey { get; } = new();
    }

    public class Mouse
    {
        public static Mouse current { get; } = new();
        public ButtonControl rightButton { get; } = new();
        public Vector2Control delta { get; } = new();
    }
}
