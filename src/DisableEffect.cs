using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DisableEffect;

/// <summary>
/// Per-effect runtime state.
/// </summary>
internal sealed class Inst
{
    public Entry E;
    public bool Indicator;
    public bool Enemy;
    public bool ProjPart;
}

/// <summary>
/// A renderer remembered together with its owning instance.
/// </summary>
internal sealed class HiddenRenderer
{
    public Renderer R;
    public Inst I;
    public HiddenRenderer(Renderer r, Inst i) { R = r; I = i; }
}

/// <summary>Same as HiddenRenderer, for behaviours such as particle emitters.</summary>
internal sealed class HiddenBehaviour
{
    public Behaviour B;
    public Inst I;
    public HiddenBehaviour(Behaviour b, Inst i) { B = b; I = i; }
}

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
        // Parse and warn only when the setting text changes, so a bad name is logged once, not
        // every frame.
        if (text != _text)
        {
            _text = text;
            // Case is ignored, and Key.None is rejected as unbound.
            _ok = Enum.TryParse(text, true, out _key) && _key != Key.None;
            if (!_ok) Plugin.Logger.LogWarning("Disable effect: '" + text + "' is not a key name " + "(use e.g. F8, F9, Backquote)");
        }
        // An unresolved name never reports a press.
        return _ok && kb[_key].wasPressedThisFrame;
    }
}
