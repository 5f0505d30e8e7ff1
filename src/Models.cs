using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using UnityEngine.VFX;
using Object = UnityEngine.Object;

namespace DisableEffect;

// Where an effect comes from, as far as it matters for keeping it visible.
internal enum Who { Other, You, Mine, Enemy, Indicator }

// One distinct effect in the game, with the decision made for it. Persisted in the rules file.
internal sealed class Entry
{
    public string Id;                  // spell entries: the spell id; others: "kind:<name>"
    public string Name;
    public string Kind = "";           // particle / vfx, the first time it was seen
    public string Sample = "";         // where it lived in the hierarchy
    public int Category;               // index into Controller.Categories
    /// <summary>
    /// For the catch-alls School equals Category.
    /// </summary>
    public int School = -1;            // -1 = not tied to a school
    public bool IsSpell;
    public bool Barrier;               // shields/barriers, kept visible while KeepBarriers is on
    public Who Who = Who.Other;        // who it belongs to - see Controller.IsLocked
    public string Why = "";            // the clue why it is an enemy or an indicator
    public bool Projectile;

    /// <summary>
    /// Without Decided it is not written to the rules file.
    /// </summary>
    public bool Hide;                  // current decision
    public bool Decided;               // true once the player has made one
    /// <summary>
    /// Counts every matching instance found, hidden or not.
    /// </summary>
    public int Live;                   // instances alive at the last scan
    public float LastSeen;             // Time.unscaledTime when something matching was last on screen

    // The player fired something matching this just now.
    public bool Mine;

    public int Order = 1000;           // sort order in the list
}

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
