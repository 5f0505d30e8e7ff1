/*
 * Checks each frame whether a configured key name was just pressed, parsing the name only when the
 * passed text differs from the last one and logging a warning for an unknown name.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DisableEffect;

/// <summary>
/// A key name, resolved again whenever the text changes.
/// </summary>
internal sealed class Binding
{
    private string _text;
    private Key _key;
    private bool _ok;

    public bool Pressed(Keyboard kb, string text)
    {
        // A null text equals the initial null _text, so it is never parsed and Pressed returns
        // false.
        if (text != _text)
        {
            _text = text;
            // Key.None is treated as invalid, like an unparsable name.
            _ok = Enum.TryParse(text, true, out _key) && _key != Key.None;
            if (!_ok) Plugin.Logger.LogWarning("Disable effect: '" + text + "' is not a key name " + "(use e.g. F8, F9, Backquote)");
        }
        return _ok && kb[_key].wasPressedThisFrame;
    }
}
