using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace DisableEffect;

/// <summary>
/// BepInEx names the config file after this GUID. Changing the GUID starts from a fresh file and
/// leaves the saved settings behind.
/// </summary>
[BepInPlugin("local.disableeffect", "Disable effect", "0.7.0")]
[BepInProcess("VRising.exe")]
public class Plugin : BasePlugin
{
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
    internal static ConfigEntry<string> ExcludePatterns;

    internal static ConfigEntry<int> KeyDepth;
    internal static ConfigEntry<string> ActionKeys;
    internal static ConfigEntry<float> ActionWindow;
    internal static ConfigEntry<float> ScanInterval;
    internal static ConfigEntry<bool> LogDiscoveries;

    public override void Load()
    {
        // Stored in a static field so that static code outside the plugin instance can log. Set it
        // first, before anything that might log.
        Logger = Log;

        // Each setting is identified by its section and key in the file. The default applies only
        // when the key is absent, so renaming a key drops the user's saved value.
        Enabled = Config.Bind("General", "Enabled", true,
            "Master switch. When off, nothing is hidden (the menu still works). The toggle key flips this.");
        ToggleKey = Config.Bind("General", "ToggleKey", "F8",
            "Key that turns hiding on/off (a UnityEngine.InputSystem key name). Also changeable in the menu.");
        MenuKey = Config.Bind("General", "MenuKey", "F9",
            "Key that opens/closes the menu. Also changeable in the menu.");
        EnableMenu = Config.Bind("General", "EnableMenu", true,
            "Allow the F9 window. Set to false to run without it (hiding still works with the saved choices and the toggle key).");
        ShowMessages = Config.Bind("General", "ShowMessages", true,
            "Show short on-screen messages (toggled, key changed, ...).");

        KeepIndicators = Config.Bind("Protect", "KeepIndicators", true,
            "Never hide circle / aim / telegraph indicators (yours and enemies').");
        KeepProjectiles = Config.Bind("Protect", "KeepProjectiles", true,
            "Keep projectile skills visible (Shadowbolt, Sanguine Coil, Carrion Swarm, Chaos Volley, ... see the menu).");
        KeepBarriers = Config.Bind("Protect", "KeepBarriers", true,
            "Keep barrier / shield skills visible (Chaos Barrier, Ward of the Damned, Frost Barrier, and generic shields).");
        ProjectileMode = Config.Bind("Protect", "ProjectileMode", "All",
            "All = a projectile skill's every effect stays visible. PartOnly = only its projectile part stays visible, so its cast / hit effects can be hidden.");
        OnlyHideSpellsYouCast = Config.Bind("Protect", "OnlyHideSpellsYouCast", true,
            "A ticked spell is only hidden once you have cast it yourself (seen right after your cast key), so an enemy using a spell you never cast stays visible.");
        KeepPatterns = Config.Bind("Protect", "KeepPatterns", "Warning,Marker,Telegraph,Indicator",
            "Comma-separated WORDS in an effect's name that mark it as an indicator (matched at the start of each CamelCase / underscore word).");
        KeepShaders = Config.Bind("Protect", "KeepShaders", "AimPreview",
            "Comma-separated text; effects drawn with a shader whose name contains it are indicators (the game's aim previews use 'AimPreview').");
        EnemyPatterns = Config.Bind("Protect", "EnemyPatterns", "VBlood,Boss,Enemy,Npc",
            "Words that mark an effect as an enemy effect (also anything under an object tagged NPC). Enemy effects are never hidden.");
        ExcludePatterns = Config.Bind("Protect", "ExcludePatterns", "UI,Canvas,Menu,Loading,Cursor",
            "Comma-separated text. Effects whose path contains any of these are ignored completely.");

        KeyDepth = Config.Bind("Advanced", "KeyDepth", 1,
            "How an effect's name is built for the lists. 1 = top-most meaningful object name, 2 = the first two, 0 = the whole path.");
        ActionKeys = Config.Bind("Advanced", "ActionKeys", "Q,E,R,C,T,Space,LeftShift",
            "Keys that count as 'you just cast something' (any mouse button always counts). Used for OnlyHideSpellsYouCast.");
        ActionWindow = Config.Bind("Advanced", "ActionWindowSeconds", 0.9f,
            "How long after a cast key / click new effects are credited to you.");
        ScanInterval = Config.Bind("Advanced", "ScanIntervalSeconds", 0.2f,
            "How often effects are looked for (minimum 0.05). Lower hides new effects sooner but costs more CPU.");
        LogDiscoveries = Config.Bind("Advanced", "LogDiscoveries", false,
            "Log each new effect (which spell it was filed under, protections, path, material, components) to the BepInEx log (max 1000).");

        // The managed type must be registered with the IL2CPP runtime before it can be added as a
        // component, so this line has to come before AddComponent.
        ClassInjector.RegisterTypeInIl2Cpp<EffectSweeper>();
        // The component is what drives Controller each frame. Without it, nothing runs after Load.
        AddComponent<EffectSweeper>();
        Log.LogInfo("Disable effect loaded. Menu key: " + MenuKey.Value + ", toggle key: " + ToggleKey.Value);
    }
}

/// <summary>
///     Host component for the work loop and the menu (OnGUI).
/// </summary>
public class EffectSweeper : MonoBehaviour
{
    /// <summary>
    /// Il2CppInterop constructs injected types through this pointer constructor to wrap the native
    /// object, so it has to stay.
    /// </summary>
    public EffectSweeper(IntPtr ptr) : base(ptr)
    {
    }

    public void Update()
    {
        // Unity calls this once per frame, so all periodic work is paced from Controller.Tick.
        Controller.Tick();
    }

    public void OnGUI()
    {
        // Unity can call OnGUI several times per frame (layout, repaint and input events), so
        // Controller.OnGui may run more often than Tick.
        Controller.OnGui();
    }
}
