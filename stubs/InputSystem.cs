// Stand-in for Unity's Input System (no registry serves it): the keyboard and mouse, whose presses
// Engine sets for each frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only some of Unity's keys are listed; a name that Unity has, such as Numpad1, fails to parse
    /// here.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, IMESelected,
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new();
        internal readonly HashSet<Key> Down = new();

        public KeyControl this[Key key] => key is Key.None or Key.IMESelected
            ? throw new ArgumentOutOfRangeException(nameof(key), "not a key of this keyboard")
            : new KeyControl(Down.Contains(key));

        public KeyControl escapeKey => this[Key.Escape];
    }

    public class Mouse
    {
        public static Mouse current { get; } = new();
        /// <summary>
        /// Holds one button per frame, so two can't be down together, unlike a real mouse.
        /// </summary>
        internal int Button = -1;

        public ButtonControl leftButton => new(Button == 0);
        public ButtonControl rightButton => new(Button == 1);
        public ButtonControl middleButton => new(Button == 2);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal ButtonControl(bool pressed) { wasPressedThisFrame = pressed; }
        public bool wasPressedThisFrame { get; }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(bool pressed) : base(pressed) { }
    }
}
