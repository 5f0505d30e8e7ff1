/*
 * Checks how the plug-in sorts discovered effects into categories, which effects stay visible even
 * when their spell is ticked, how effect keys are built from object paths, how projectiles are
 * kept, how the rules file is read and rewritten, and how bad key names are reported. Most tests
 * turn on LogDiscoveries and read back the per-effect discovery line through Filed. Rules writes
 * tab-separated action and target lines before Load, and Load returns the log the assertions
 * search.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static DisableEffect.Tests.Game;

namespace DisableEffect.Tests;

public class RuleTests
{
    // The discovery line the plug-in logged for the effect with this key.
    private static string Filed(List<string> log, string key) =>
        log.Single(l => l.StartsWith("Info effect [") && l.Contains(" key=" + key + " path="));

    [Fact]
    public void UnknownEffectsAreFiledByBarrierThenMeleeThenSchoolWord() => Run(dir =>
    {
        var log = Load(dir, "[Advanced]", "LogDiscoveries = true");
        foreach (var name in new[] { "StormShield", "StormWeapon", "StormSpark", "BloodSpark", "BloodWarriorSpark", "Bloodlusting" })
            Spawn(name);
        Engine.Run(0.5f);
        // StormShield and StormWeapon also hold the school word Storm, yet they land in the
        // barrier and melee categories, so those checks come before the school word.
        Assert.Contains("-> StormShield [Barriers & Shields]", Filed(log, "StormShield"));
        Assert.Contains("-> StormWeapon [Weapons & melee]", Filed(log, "StormWeapon"));
        Assert.Contains("-> Other Storm effects (not matched to a spell) (Storm Magic)", Filed(log, "StormSpark"));
        Assert.Contains("-> Other Blood effects (not matched to a spell) (Blood Magic)", Filed(log, "BloodSpark"));
        Assert.Contains("-> BloodWarriorSpark [Other effects]", Filed(log, "BloodWarriorSpark"));   // a vampire's blood
        Assert.Contains("-> Bloodlusting [Other effects]", Filed(log, "Bloodlusting"));             // words only
    });

    [Fact]
    public void EnemiesAndIndicatorsStayVisibleWhenTheirSpellIsTicked() => Run(dir =>
    {
        // A mine line for the same spell is given beside the hide line; with both, the plain
        // IceNova hides while the five protected copies stay visible. KeyDepth 0 keeps parent
        // names in the keys, as 'Unit / IceNova' shows.
        Rules(dir, "hide\tspell:frost/Ice Nova", "mine\tspell:frost/Ice Nova");
        var log = Load(dir, "[Advanced]", "LogDiscoveries = true", "KeyDepth = 0");
        var npc = Spawn("Unit/IceNova", tag: "NPC");
        var boss = Spawn("BossIceNova");
        var circle = Spawn("Unit/IceNovaCircle", hitCircle: true);
        var aim = Spawn("IceNovaAim", "Custom/AimPreview");
        var warning = Spawn("IceNovaWarning");
        var mine = Spawn("IceNova");
        Engine.Run(0.5f);
        // Each copy is protected for a different reason: an NPC tag, the word Boss, a hit-circle
        // component, an AimPreview shader, or the word Warning.
        Assert.Contains("ENEMY(NPC-tagged object)", Filed(log, "Unit / IceNova"));
        Assert.Contains("ENEMY(word Boss)", Filed(log, "BossIceNova"));
        Assert.Contains("INDICATOR(HitCircleParticleComponent)", Filed(log, "Unit / IceNovaCircle"));
        Assert.Contains("INDICATOR(shader AimPreview)", Filed(log, "IceNovaAim"));
        Assert.Contains("INDICATOR(word Warning)", Filed(log, "IceNovaWarning"));
        Assert.All(new[] { npc, boss, circle, aim, warning }, r => Assert.True(r.enabled));
        Assert.False(mine.enabled);
    });

    [Fact]
    public void ExcludedPathsAreIgnored() => Run(dir =>
    {
        Rules(dir, "hide\tspell:frost/Ice Nova", "mine\tspell:frost/Ice Nova");
        var log = Load(dir, "[Protect]", "ExcludePatterns = Portrait", "[Advanced]", "LogDiscoveries = true");
        var excluded = Spawn("IceNova/Portrait");
        var menu = Spawn("IceNova/Menu");                  // no longer excluded
        Engine.Run(0.5f);
        Assert.True(excluded.enabled);
        Assert.False(menu.enabled);
        // The excluded object is skipped before discovery, not just left visible: no log line
        // names its path.
        Assert.DoesNotContain(log, l => l.Contains("path=IceNova/Portrait"));
    });

    [Fact]
    public void KeyDepthCountsMeaningfulNamesFromTheTop() => Run(dir =>
    {
        var log = Load(dir, "[Advanced]", "LogDiscoveries = true", "KeyDepth = 2");
        Spawn("VFX/Storm(Clone)/EffectPool/Spark_03/Flash (2)");
        Spawn("World/Effects");
        Engine.Run(0.5f);
        // The logged path drops the (Clone) suffix, and the key takes the top two meaningful
        // names: VFX and EffectPool are passed over, and Spark_03 is trimmed to Spark.
        Assert.Contains("path=VFX/Storm/EffectPool/Spark_03/Flash (2)", Filed(log, "Storm / Spark"));
        Assert.Contains("path=World/Effects", Filed(log, "Effects"));    // only generic names: its own
    });

    [Fact]
    public void ProjectilesStayVisibleAsTheOptionsSay()
    {
        // In the default mode, a ticked projectile skill such as Chaos Volley keeps even its
        // impact visible; the second Run's PartOnly mode keeps only the projectile part and hides
        // the impact.
        Run(dir =>
        {
            Rules(dir, "hide\tspell:chaos/Chaos Volley", "hide\tspell:chaos/Rain of Chaos");
            Load(dir);
            var impact = Cast("ChaosVolley_Impact");
            var rain = Cast("RainOfChaos_Projectile");
            Assert.True(impact.enabled);               // a projectile skill is kept whole
            Assert.False(rain.enabled);                // its falling bolts are no projectile to keep
        });
        Run(dir =>
        {
            Rules(dir, "hide\tspell:chaos/Chaos Volley");
            Load(dir, "[Protect]", "ProjectileMode = PartOnly");
            var impact = Cast("ChaosVolley_Impact");
            var part = Cast("ChaosVolley_Projectile");
            Assert.False(impact.enabled);
            Assert.True(part.enabled);
        });
    }

    [Fact]
    public void RulesFileLinesThatAreNotRulesAreSkipped() => Run(dir =>
    {
        // Lines split by a space, with an empty action, an empty target or an unknown action are
        // skipped, so Cold Snap and Frost Bat stay visible until ticked.
        Rules(dir, "hide spell:frost/Cold Snap", "\tspell:frost/Frost Bat", "hide\t", "unknown\tspell:frost/Frost Bat",
              "hide\tspell:frost/Ice Nova", "show\tspell:frost/Ice Nova", "hide\tkind:Spark", "hide\tspell:frost/Gone");
        Load(dir, "[Protect]", "OnlyHideSpellsYouCast = false");
        var snap = Spawn("ColdSnap");
        var bat = Spawn("FrostBat");
        var nova = Spawn("IceNova");
        var spark = Spawn("Spark");
        Engine.Run(0.5f);
        Assert.True(snap.enabled);
        Assert.True(bat.enabled);
        Assert.True(nova.enabled);                     // the later line wins
        Assert.False(spark.enabled);                   // a discovered effect is remembered by its key
        Tick("Frost Magic", "Cold Snap");
        Engine.Run(0.6f);
        // The rewritten file holds only valid rules: the malformed lines and the Gone rule are
        // dropped, Ice Nova keeps only its later show line, and Cold Snap's hide comes from the
        // tick.
        Assert.Equal(new[] { "hide\tspell:frost/Cold Snap", "show\tspell:frost/Ice Nova", "hide\tkind:Spark" }, SavedRules(dir));
    });

    [Fact]
    public void BadKeyNamesAreWarnedOnce() => Run(dir =>
    {
        var log = Load(dir, "[General]", "ToggleKey = Nope", "[Advanced]", "ActionKeys = Q,Zap");
        // A full second of frames passes before counting, so each warning is shown to be logged
        // once rather than every frame.
        Engine.Run(1f);
        Assert.Single(log, "Warning Disable effect: 'Nope' is not a key name (use e.g. F8, F9, Backquote)");
        Assert.Single(log, "Warning Disable effect: ActionKeys has an unknown key 'Zap'");
        // An unreadable ToggleKey does not fall back to F8: pressing F8 leaves hiding on.
        Press(Key.F8);
        Assert.True(Plugin.Enabled.Value);
    });
}
