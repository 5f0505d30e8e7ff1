/*
 * Drives the plug-in's in-game menu with simulated key presses and menu clicks, then checks what
 * was drawn (GUI.Texts, GUI.Textures), whether spawned effects are enabled, and which rules were
 * saved under dir. Each scenario runs inside Run, and Load comes before any key press or click,
 * since the config lines passed to it decide what the menu allows.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static DisableEffect.Tests.Game;

namespace DisableEffect.Tests;

public class MenuTests
{
    [Fact]
    public void MenuKeyOpensTheMenuAndEscClosesIt()
    {
        Run(dir =>
        {
            Load(dir);
            Press(Key.F9);
            Menu("Frost Magic");
            Assert.Contains("Hiding is ON", GUI.Texts);
            Assert.Contains("Ice Nova", GUI.Texts);
            Assert.Contains("0 / 9 hidden", GUI.Texts);
            Assert.NotEmpty(GUI.Textures);             // the spells' icons
            Press(Key.Escape);
            Assert.DoesNotContain("Hiding is ON", GUI.Texts);
        });
        // The second Run loads a config with EnableMenu off, so F9 draws only a notice naming the
        // setting instead of opening the menu.
        Run(dir =>
        {
            Load(dir, "[General]", "EnableMenu = false");
            Press(Key.F9);
            Assert.DoesNotContain("Hiding is ON", GUI.Texts);
            Assert.Contains("The menu is switched off in the config (General / EnableMenu)", GUI.Texts);
        });
    }

    [Fact]
    public void TickingAnEntryHidesItsLiveEffectAndUntickingBringsItBack() => Run(dir =>
    {
        // Turning OnlyHideSpellsYouCast off lets this merely spawned, never cast effect be hidden
        // by a tick.
        Load(dir, "[Protect]", "OnlyHideSpellsYouCast = false");
        var fx = Spawn("IceNova");
        // Half a second lets the plug-in discover the effect before the tick, and another half
        // second lets the tick take effect; unticking is checked with no time advanced, so the
        // effect comes back at once.
        Engine.Run(0.5f);
        Tick("Frost Magic", "Ice Nova");
        Engine.Run(0.5f);
        Assert.False(fx.enabled);
        Tick("Frost Magic", "Ice Nova");
        Assert.True(fx.enabled);
    });

    [Fact]
    public void AnEnemysEntryIsRefused() => Run(dir =>
    {
        Load(dir);
        var fx = Spawn("BossSlam");
        Engine.Run(0.5f);
        Press(Key.F9);
        Menu("Other effects", "BossSlam");
        Assert.Contains("BossSlam stays visible (see the options at the top)", GUI.Texts);
        // The entry is labelled as an enemy, and ticking it only shows the refusal text.
        Assert.Contains("enemy - kept visible", GUI.Texts);
        Press(Key.Escape);
        // The wait after closing matches the wait used before SavedRules elsewhere, so the empty
        // result means no rule was written for the refused enemy.
        Engine.Run(0.6f);
        Assert.True(fx.enabled);
        Assert.Empty(SavedRules(dir));
    });

    [Fact]
    public void HideAllHidesWhatACategoryAllows() => Run(dir =>
    {
        Load(dir);
        var spark = Spawn("Spark");
        var boss = Spawn("BossSlam");
        Engine.Run(0.5f);
        Press(Key.F9);
        Menu("Other effects", "Hide all");
        Engine.Frame();                                // the counts are drawn before the button
        Assert.Contains("Hid everything allowed in Other effects", GUI.Texts);
        // Two effects in the category, one hidden: Spark is hidden and BossSlam is refused as an
        // enemy, so only the kind:Spark rule reaches the file.
        Assert.Contains("1 / 2 hidden", GUI.Texts);
        Press(Key.Escape);
        Engine.Run(0.6f);
        Assert.False(spark.enabled);
        Assert.True(boss.enabled);
        Assert.Equal(new[] { "hide\tkind:Spark" }, SavedRules(dir));
    });

    [Fact]
    public void KeepBarriersFlippedInTheMenuLetsATickedBarrierHide() => Run(dir =>
    {
        // The hide rule for the barrier is already in the rules file, yet the barrier stays
        // visible until the Keep barriers visible option is flipped off in the menu; flipping it
        // back restores the effect within one frame.
        Rules(dir, "hide\tspell:chaos/Chaos Barrier");
        Load(dir, "[Protect]", "OnlyHideSpellsYouCast = false");
        var fx = Spawn("ChaosBarrier");
        Engine.Run(0.5f);
        Assert.True(fx.enabled);
        Press(Key.F9);
        Menu("Keep barriers visible");
        Engine.Run(0.5f);
        Assert.False(fx.enabled);
        Menu("Keep barriers visible");
        Engine.Frame();
        Assert.True(fx.enabled);
    });

    [Fact]
    public void MenuKeyIsChangedInTheMenu() => Run(dir =>
    {
        Load(dir);
        Press(Key.F9);
        Menu("Change menu key");
        Assert.Contains("Waiting for a key (Esc cancels)", GUI.Texts);
        Press(Key.F8);                                 // the toggle key's own key is refused
        // F8 pressed while waiting for a key neither becomes the menu key nor toggles hiding.
        Assert.True(Plugin.Enabled.Value);
        Press(Key.F10);
        Assert.Contains("menu key is now F10", GUI.Texts);
        Menu("Change toggle key");
        // Esc cancels the toggle-key change and keeps F8.
        Press(Key.Escape);
        Assert.Contains("Key not changed", GUI.Texts);
        Assert.Equal("F8", Plugin.ToggleKey.Value);
        // F10 is now the menu key, so pressing it closes the open menu.
        Press(Key.F10);
        Assert.DoesNotContain("Hiding is ON", GUI.Texts);
    });
}
