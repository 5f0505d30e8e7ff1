// Stand-in for Unity's VFX Graph and the game's ProjectM assembly (no registry serves either):
// only the types the plug-in looks for.
using System;
using UnityEngine;

namespace UnityEngine.VFX
{
    public class VisualEffectAsset : Object { }

    public class VisualEffect : Behaviour
    {
        public VisualEffectAsset visualEffectAsset { get; set; }
    }
}

namespace ProjectM
{
    /// <summary>The game's component on its hit-circle indicators.</summary>
    public class HitCircleParticleComponent : MonoBehaviour
    {
        public HitCircleParticleComponent() : base(IntPtr.Zero) { }
    }
}
