/*
 * Registers the mod with the BepInEx IL2CPP loader, binds its settings and attaches a per-frame
 * driver. Load binds every option into static ConfigEntry fields, which other code reads through
 * Plugin for current values. It then injects EffectSweeper into the IL2CPP runtime and adds it as
 * a component. EffectSweeper keeps no state and forwards Update and OnGUI to Controller. All
 * static fields stay null until Load has run.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace DisableEffect
{
    /// <summary>
    /// The GUID identifies the plugin to the loader, and BepInProcess limits loading to the named
    /// executable.
    /// </summary>
    [BepInPlugin("local.disableeffect", "Disable effect", "0.8.0")]
    [BepInProcess("VRising.exe")]
    public class Plugin : BasePlugin
    {
        /// <summary>
        /// Copied from the instance's Log in Load so static code can write to the log.
        /// </summary>
        internal static ManualLogSource Logger;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> ToggleKey;
        internal static ConfigEntry<string> MenuKey;
        internal static ConfigEntry<bool> ShowMessages;
        internal static ConfigEntry<bool> EnableMenu;
        internal static ConfigEntry<bool> KeepIndicators;
        internal static ConfigEntry<bool> KeepProjectiles;
        internal static ConfigEntry<bool> KeepBarriers;
        internal static ConfigEntry<string> ProjectileMode;
        internal static ConfigEntry<bool> OnlyHideSpellsYouCast;
        internal static ConfigEntry<string> KeepPatterns;
        internal static ConfigEntry<string> KeepShaders;
        internal static ConfigEntry<string> EnemyPatterns;
        internal static ConfigEntry<string> VBloodKeepWords;
        internal static ConfigEntry<string> ExcludePatterns;
        internal static ConfigEntry<int> KeyDepth;
        internal static ConfigEntry<string> ActionKeys;
        internal static ConfigEntry<float> ActionWindow;
        internal static ConfigEntry<float> ScanInterval;
        internal static ConfigEntry<bool> LogDiscoveries;

        public override void Load()
        {
            Logger = Log;
            // Bind returns the saved value when the section/key pair already exists in the config
            // file, and otherwise writes the default with its description. Renaming a section or
            // key therefore abandons what users saved.
            Enabled = Config.Bind("General", "Enabled", true, "Master switch. When off, nothing is hidden (the menu still works). The toggle key flips this.");
            ToggleKey = Config.Bind("General", "ToggleKey", "F8", "Key that turns hiding on/off (a UnityEngine.InputSystem key name). Also changeable in the menu.");
            MenuKey = Config.Bind("General", "MenuKey", "F9", "Key that opens/closes the menu. Also changeable in the menu.");
            EnableMenu = Config.Bind("General", "EnableMenu", true, "Allow the F9 window. Set to false to run without it (hiding still works with the saved choices and the toggle key).");
            ShowMessages = Config.Bind("General", "ShowMessages", true, "Show short on-screen messages (toggled, key changed, ...).");

            KeepIndicators = Config.Bind("Protect", "KeepIndicators", true, "Never hide circle / aim / telegraph indicators (yours and enemies').");
            KeepProjectiles = Config.Bind("Protect", "KeepProjectiles", true, "Keep projectile skills visible (Shadowbolt, Sanguine Coil, Carrion Swarm, Chaos Volley, ... see the menu).");
            KeepBarriers = Config.Bind("Protect", "KeepBarriers", true, "Keep barrier / shield skills visible (Chaos Barrier, Ward of the Damned, Frost Barrier, and generic shields).");
            ProjectileMode = Config.Bind("Protect", "ProjectileMode", "All", "All = a projectile skill's every effect stays visible. PartOnly = only its projectile part stays visible, so its cast / hit effects can be hidden.");
            OnlyHideSpellsYouCast = Config.Bind("Protect", "OnlyHideSpellsYouCast", true, "A ticked spell is only hidden once you have cast it yourself (seen right after your cast key), so an enemy using a spell you never cast stays visible.");
            KeepPatterns = Config.Bind("Protect", "KeepPatterns", "Warning,Marker,Telegraph,Indicator", "Comma-separated WORDS in an effect's name that mark it as an indicator (matched at the start of each CamelCase / underscore word).");
            KeepShaders = Config.Bind("Protect", "KeepShaders", "AimPreview", "Comma-separated text; effects drawn with a shader whose name contains it are indicators (the game's aim previews use 'AimPreview').");
            EnemyPatterns = Config.Bind("Protect", "EnemyPatterns", "VBlood,Boss,Enemy,Npc", "Words that mark an effect as an enemy effect (also anything under an object tagged NPC). Enemy effects are never hidden.");
            VBloodKeepWords = Config.Bind("Protect", "VBloodKeepWords", "Projectile,Missile,Bolt,Arrow,Orb", "Words in a VBlood boss effect's name that keep it visible even when you hide that boss (its projectiles). Needs KeepProjectiles on.");
            ExcludePatterns = Config.Bind("Protect", "ExcludePatterns", "UI,Canvas,Menu,Loading,Cursor", "Comma-separated text. Effects whose path contains any of these are ignored completely.");

            // The ranges given in these descriptions are not enforced by Bind, so a KeyDepth of 5
            // or a ScanInterval under 0.05 is stored as entered.
            KeyDepth = Config.Bind("Advanced", "KeyDepth", 1, "How an effect's name is built for the lists. 1 = top-most meaningful object name, 2 = the first two, 0 = the whole path.");
            ActionKeys = Config.Bind("Advanced", "ActionKeys", "Q,E,R,C,T,Space,LeftShift", "Keys that count as 'you just cast something' (any mouse button always counts). Used for OnlyHideSpellsYouCast.");
            ActionWindow = Config.Bind("Advanced", "ActionWindowSeconds", 0.9f, "How long after a cast key / click new effects are credited to you.");
            ScanInterval = Config.Bind("Advanced", "ScanIntervalSeconds", 0.2f, "How often effects are looked for (minimum 0.05). Lower hides new effects sooner but costs more CPU.");
            LogDiscoveries = Config.Bind("Advanced", "LogDiscoveries", false, "Log each new effect (which spell it was filed under, protections, path, material, components) to the BepInEx log (max 1000).");

            // Injection must come before AddComponent: until RegisterTypeInIl2Cpp runs, the IL2CPP
            // runtime has no class for EffectSweeper and cannot create it.
            ClassInjector.RegisterTypeInIl2Cpp<EffectSweeper>();
            // The component created here is what makes Unity call Update and OnGUI each frame.
            AddComponent<EffectSweeper>();
            Log.LogInfo($"Disable effect loaded. Menu key: {MenuKey.Value}, toggle key: {ToggleKey.Value}");
        }
    }

    /// <summary>
    /// Passes Unity's per-frame calls on to the static Controller methods and holds no fields of
    /// its own.
    /// </summary>
    public class EffectSweeper : MonoBehaviour
    {
        /// <summary>
        /// Il2CppInterop wraps native objects through this pointer constructor; an injected type
        /// without it cannot be instantiated.
        /// </summary>
        public EffectSweeper(IntPtr ptr) : base(ptr) { }

        public void Update() { Controller.Tick(); }
        /// <summary>
        /// Unity's IMGUI calls OnGUI for each GUI event, often several times per frame, so
        /// Controller.OnGui can run more often than Tick.
        /// </summary>
        public void OnGUI() { Controller.OnGui(); }
    }
}
