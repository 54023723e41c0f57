// Stand-in for Unity's Input System keyboard (Unity can't be had here): a key pressed through
// Press reads wasPressedThisFrame during exactly the next frame.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket,
        RightBracket, Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape = 60,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        F1 = 94, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        internal int pressedFrame = -1;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
    }
}

namespace UnityEngine.InputSystem
{
    using Controls;

    public sealed class Keyboard
    {
        readonly Dictionary<Key, KeyControl> keys = new();

        public static Keyboard current { get; set; } = new();

        public KeyControl this[Key key] => keys.TryGetValue(key, out var control) ? control : keys[key] = new KeyControl();
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];

        /// <summary>The stand-in's own entry: the key goes down for the next frame only.</summary>
        public void Press(Key key) => this[key].pressedFrame = Time.frameCount + 1;
    }
}
