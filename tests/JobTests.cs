/*
 * Each test starts a fresh game through Run, writes config and rule lines, loads the plug-in,
 * spawns particle effects and plays frames. It then checks whether their renderers are enabled, or
 * what the log or the screen shows. Rule lines are a word and a key separated by a tab: hide marks
 * an effect to hide, and mine marks one the player has cast.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static DisableEffect.Tests.Game;

namespace DisableEffect.Tests;

public class JobTests
{
    [Fact]
    public void LoadingBindsSettingsAndGreets() => Run(dir =>
    {
        // MenuKey in the file overrides its default, while the toggle key keeps its default of F8.
        var log = Load(dir, "[General]", "MenuKey = F10");
        Assert.Contains("Info Disable effect loaded. Menu key: F10, toggle key: F8", log);
        // The greeting is drawn by the sweeper's OnGUI, so it shows that the component runs.
        Assert.Contains("F10 opens the effects menu, F8 turns hiding on/off", GUI.Texts);
    });

    [Fact]
    public void TickedSpellHidesOnceYouCastIt() => Run(dir =>
    {
        Rules(dir, "hide\tspell:frost/Ice Nova");
        Load(dir);
        var before = Spawn("IceNova(Clone)");
        Engine.Run(0.5f);
        Assert.True(before.enabled);                 // an Ice Nova you never cast may be an enemy's

        // Cast presses Q, a default action key, before spawning, so this Ice Nova counts as yours.
        var cast = Cast("IceNova(Clone)");
        var unticked = Spawn("ColdSnap(Clone)");
        Engine.Run(0.5f);
        Assert.False(cast.enabled);
        Assert.False(before.enabled);                // marked by name, so the earlier one goes too
        Assert.True(unticked.enabled);
    });

    [Fact]
    public void OnlyInputWithinTheActionWindowCountsAsCasting() => Run(dir =>
    {
        Rules(dir, "hide\tspell:frost/Ice Nova", "hide\tspell:frost/Cold Snap");
        Load(dir, "[Advanced]", "ActionKeys = X");
        Press(Key.Q);                                // no longer an action key
        var notCast = Spawn("IceNova");
        Engine.Run(0.5f);
        Engine.Click();
        Engine.Run(1.2f);                            // past ActionWindowSeconds
        // The last click came more than a second earlier, outside the window, so this effect stays
        // visible.
        var late = Spawn("IceNovaLate");
        Engine.Run(0.5f);
        Engine.Click();                              // a mouse button always counts
        var clicked = Spawn("ColdSnap");
        Engine.Run(0.5f);
        Assert.True(notCast.enabled);
        Assert.True(late.enabled);
        Assert.False(clicked.enabled);
    });

    [Fact]
    public void ToggleKeyBringsBackAllItHidAndHidesAgain() => Run(dir =>
    {
        // The mine line lets Ice Nova hide with no cast in this run.
        Rules(dir, "hide\tspell:frost/Ice Nova", "mine\tspell:frost/Ice Nova");
        Load(dir);
        var fx = Spawn("IceNova");
        Engine.Run(0.5f);
        Assert.False(fx.enabled);
        Press(Key.F8);
        // F8 restores the effect within the frame of the key press, without waiting for a scan.
        Assert.True(fx.enabled);
        Assert.Contains("Disable effect: OFF", GUI.Texts);
        Press(Key.F8);
        Engine.Run(0.5f);
        Assert.False(fx.enabled);
    });

    [Fact]
    public void MenuTicksAndCastsAreSavedAndLoadedOnTheNextStart()
    {
        var dir = Run(dir =>
        {
            Load(dir);
            Tick("Frost Magic", "Ice Nova");
            var fx = Cast("IceNova");
            Assert.False(fx.enabled);
            Assert.Empty(SavedRules(dir));           // written half a second after the last change
            // 0.6 seconds passes the half-second delay, so the rules file now holds both the tick
            // and the cast.
            Engine.Run(0.6f);
            Assert.Equal(new[] { "hide\tspell:frost/Ice Nova", "mine\tspell:frost/Ice Nova" }, SavedRules(dir));
        });
        // The second start shares the folder, so it sees only what the first one saved to the
        // rules file.
        Run(dir =>
        {
            Load(dir);
            var fx = Spawn("IceNova");
            Engine.Run(0.5f);
            Assert.False(fx.enabled);
        }, dir);
    }

    [Fact]
    public void LogDiscoveriesWritesALinePerNewEffect() => Run(dir =>
    {
        var log = Load(dir, "[Advanced]", "LogDiscoveries = true");
        // The expected line below treats the AimPreview shader as an indicator and drops (Clone)
        // from both the key and the path.
        Spawn("VFX/ChaosVolley(Clone)/Projectile", "Custom/AimPreview");
        Spawn("Dust");
        Engine.Run(1f);
        var lines = log.Where(l => l.StartsWith("Info effect [")).ToList();
        Assert.Equal(2, lines.Count);
        Assert.Contains("Info effect [particle] -> Chaos Volley (Chaos Magic) INDICATOR(shader AimPreview) key=ChaosVolley path=VFX/ChaosVolley/Projectile |  | Custom/AimPreview {Transform,ParticleSystem,ParticleSystemRenderer}", lines);
    });
}
