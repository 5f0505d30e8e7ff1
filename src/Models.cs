using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using UnityEngine.VFX;
using Object = UnityEngine.Object;

namespace DisableEffect;

// Where an effect comes from, as far as it matters for keeping it visible.
internal enum Who { Other, You, Mine, Enemy, Indicator }

// What an observed instance was: its judgement, made once per instance.
internal sealed class Inst
{
    /// <summary>
    /// Set for every instance Classify returns; excluded objects get no Inst at all.
    /// </summary>
    public Entry E;
    public bool Enemy;
    public bool Indicator;
    public bool ProjPart;
}

// Records exactly which renderer WE disabled, so we can give it back.
internal sealed class HiddenRenderer
{
    public HiddenRenderer(Renderer r, Inst i) { R = r; I = i; }
    public Renderer R;
    public Inst I;
}

/// <summary>
/// Like HiddenRenderer, for VisualEffect components.
/// </summary>
internal sealed class HiddenBehaviour
{
    public HiddenBehaviour(Behaviour b, Inst i) { B = b; I = i; }
    public Behaviour B;                // the VisualEffect we switched off
    public Inst I;
}
