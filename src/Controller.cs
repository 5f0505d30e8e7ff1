using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using Il2CppInterop.Runtime.InteropTypes;
using ProjectM;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;
using Object = UnityEngine.Object;

namespace DisableEffect;

// The beating heart: find spell effects as the game spawns them, remember every distinct effect,
// and hide the ones the player has switched off. Everything runs from the update with plain Unity searches.
internal static class Controller
{
    /// <summary>
    /// Indices 0 to 5 are the six schools and line up with Buckets and SpellDb.Schools; 6, 7 and 8
    /// are the categories Classify gives to effects that match no spell.
    /// </summary>
    public static readonly string[] Categories =
    {
        "Blood Magic", "Chaos Magic", "Unholy Magic", "Illusion Magic", "Frost Magic", "Storm Magic",
        "Barriers & Shields", "Weapons & melee", "Other effects",
    };

    /// <summary>
    /// Keyed by Entry.Id. It holds the spell entries, the six school catch-alls and every "kind:"
    /// entry made as new effects are seen; this code never removes any of them.
    /// </summary>
    internal static readonly Dictionary<string, Entry> Entries = new();

    // One placeholder per school, so an effect that matches no known spell still gets a sensible home.
    private static readonly Entry[] Buckets = new Entry[SpellDb.Schools.Length];

    private static readonly Binding ToggleBinding = new();
    private static readonly Binding MenuBinding = new();

    /// <summary>
    /// Keyed by Unity instance id. A null value means the object was excluded, so it is not walked
    /// again.
    /// </summary>
    private static readonly Dictionary<int, Inst> ByInstance = new();
    /// <summary>
    /// These lists hold only what this code disabled, so restoring never turns on something the
    /// game switched off itself.
    /// </summary>
    private static readonly List<HiddenRenderer> HiddenRenderers = new();
    private static readonly List<HiddenBehaviour> HiddenEffects = new();

    // What the player chose, keyed by effect id.
    private static readonly Dictionary<string, bool> RuleHide = new();
    private static readonly HashSet<string> RuleMine = new();
    /// <summary>
    /// Discovered entries are numbered from 2000 in the order they are first met, so a category
    /// lists them in discovery order after the catch-alls (1000 to 1005).
    /// </summary>
    private static int _order = 2000;

    private static string RulesPath => Path.Combine(Paths.ConfigPath, "local.disableeffect.rules.txt");

    private static string[] _keepWords = Array.Empty<string>();
    private static string[] _keepShaders = Array.Empty<string>();
    private static string[] _enemyWords = Array.Empty<string>();
    private static string[] _skip = Array.Empty<string>();
    private static Key[] _actionKeys = Array.Empty<Key>();

    private static readonly string[] BarrierWords = { "Shield", "Barrier" };
    private static readonly string[] ProjectileWords = { "Projectile", "Missile" };
    private static readonly string[] MeleeWords = { "Melee", "Weapon" };

    /// <summary>
    /// Splits on anything not a letter or digit and before a capital that follows a lowercase
    /// letter or digit, so "ChaosVolley_Projectile" gives Chaos, Volley, Projectile.
    /// </summary>
    private static readonly Regex WordSplit = new(@"[^A-Za-z0-9]+|(?<=[a-z0-9])(?=[A-Z])", RegexOptions.Compiled);
    /// <summary>
    /// Strips a trailing copy number: "Spark (12)" and "Burst_03" lose it, but so does a digit that
    /// is part of the name ("Spell2" becomes "Spell").
    /// </summary>
    private static readonly Regex TrailingNumber = new(@"[\s_\-]*\(?\d+\)?$", RegexOptions.Compiled);

    // Names that say nothing about what an effect is.
    private static readonly string[] GenericNames =
    {
        "root", "container", "effects", "vfx", "fx", "spawned", "instances", "holder", "manager", "world",
        "scene", "global", "dynamic", "pooled", "parent", "particles", "objects", "gameobject", "game",
        "main", "level", "gameplay", "client", "clientworld", "default", "temp", "tmp", "dontdestroyonload",
        "cameraparent",
    };

    private static string _settingsKey;
    private static readonly HashSet<string> Failed = new();

    private static bool _inited;
    private static bool _applied;            // whether hiding was on during the last tick
    private static bool _greeted;
    private static bool _rulesDirty;
    private static bool _savePending;
    private static int _logged;
    private static float _nextScan;
    private static float _lastAction;
    private static float _nextSave;

    internal static void Init()
    {
        if (_inited) return;
        _inited = true;
        foreach (var e in SpellDb.Spells) Entries[e.Id] = e;
        for (int s = 0; s < Buckets.Length; s++)
        {
            // Catch-alls count as spells, so OnlyHideSpellsYouCast and the mine mark apply to them
            // too.
            var b = new Entry
            {
                Id = "school:" + SpellDb.SchoolWords[s].ToLowerInvariant(),
                Name = "Other " + SpellDb.Schools[s].Replace(" Magic", "") + " effects (not matched to a spell)",
                Category = s, School = s, IsSpell = true, Order = 1000 + s,
            };
            Buckets[s] = b;
            Entries[b.Id] = b;
        }
        // Loaded after all fixed entries exist, so saved decisions can attach to them.
        LoadRules();
    }

    // Never let one bad effect take the rest of the pass with it - and say when something cannot be read.
    internal static void Fail(string where, Exception e)
    {
        // Each place logs only its first failure, so an error repeating every frame writes one
        // warning with at most six stack frames.
        if (!Failed.Add(where)) return;
        var frames = (e.StackTrace ?? "").Split('\n');
        var shown = Math.Min(frames.Length, 6);
        var sb = new StringBuilder();
        for (int i = 0; i < shown; i++) sb.Append(" | ").Append(frames[i].Trim());
        Plugin.Logger.LogWarning("Disable effect: '" + where + "' failed: " + e.GetType().Name + ": " + e.Message + sb);
    }

    internal static void Tick()
    {
        try { TickCore(); }
        catch (Exception e) { Fail("update", e); }
    }

    private static void TickCore()
    {
        Init();
        var now = Time.unscaledTime;
        PollKeys();

        // Saves are held back half a second after the last change, so several quick clicks write
        // the file once.
        if (_savePending && now >= _nextSave) { _savePending = false; SaveRules(); }

        if (_rulesDirty)
        {
            // Turning it off, or turning a barrier back on, has to bring those back immediately.
            ReleaseUnhidden();
            _rulesDirty = false;
        }

        var open = Ui.IsOpen;
        // With hiding off but the menu open, scanning still runs so counts stay live; ShouldHide
        // refuses everything while disabled, so nothing new is hidden.
        if (!Plugin.Enabled.Value && !open)
        {
            // Restores only on the switch from on to off, not every tick.
            if (_applied) { RestoreAll(); _applied = false; }
            return;
        }
        _applied = Plugin.Enabled.Value;

        if (now < _nextScan) return;
        // Never more than 20 scans a second: an interval of 0 or less becomes 0.05 s.
        _nextScan = now + Math.Max(0.05f, Plugin.ScanInterval.Value);
        Sweep(now, open);
    }

    // ------------------------------------------------------------------ keys

    private static void PollKeys()
    {
        if (!_greeted)
        {
            _greeted = true;
            Say(Plugin.MenuKey.Value + " opens the effects menu, " + Plugin.ToggleKey.Value + " turns hiding on/off", 6f);
        }
        var kb = Keyboard.current;
        if (kb == null) return;
        // Order matters: a key being captured must not also act as a hotkey, and both hotkeys are
        // checked before the open menu takes the keyboard.
        if (_listening) { ListenForNewKey(kb); return; }
        if (MenuBinding.Pressed(kb, Plugin.MenuKey.Value)) { ToggleMenu(); return; }
        if (ToggleBinding.Pressed(kb, Plugin.ToggleKey.Value)) { ToggleEnabled(); return; }
        // Once the menu is open it owns the keyboard.
        if (Ui.IsOpen) { Ui.HandleKeys(kb); return; }
        // Only reached with the menu closed, so clicks in the menu are never taken for casting.
        LearnInput(kb);
    }

    internal static void ToggleMenu()
    {
        if (!Plugin.EnableMenu.Value)
        {
            Say("The menu is switched off in the config (General / EnableMenu)", 4f);
            return;
        }
        Ui.SetOpen(!Ui.IsOpen);
    }

    internal static void ToggleEnabled()
    {
        Plugin.Enabled.Value = !Plugin.Enabled.Value;
        _rulesDirty = true;
        Plugin.Logger.LogInfo("Disable effect: " + (Plugin.Enabled.Value ? "ON" : "OFF"));
        Say("Disable effect: " + (Plugin.Enabled.Value ? "ON" : "OFF"), 2f);
    }

    internal static void Flip(ConfigEntry<bool> option)
    {
        option.Value = !option.Value;
        // These decide what is kept visible, so the effects already hidden have to be re-examined.
        _rulesDirty = true;
    }

    // Any key or click shortly before new effects show up is taken to have caused them.
    private static void LearnInput(Keyboard kb)
    {
        bool action = false;
        var mouse = Mouse.current;
        if (mouse != null && (mouse.leftButton.wasPressedThisFrame || mouse.rightButton.wasPressedThisFrame || mouse.middleButton.wasPressedThisFrame))
            action = true;
        foreach (var k in _actionKeys)
        {
            // A key this keyboard cannot index throws; it is ignored so the remaining keys still
            // count.
            try { if (kb[k].wasPressedThisFrame) action = true; }
            catch (Exception) { }
        }
        if (action) _lastAction = Time.unscaledTime;
    }

    // ------------------------------------------------------------------ rebinding

    private static bool _listening;
    private static ConfigEntry<string> _listenTarget;
    private static string _listenLabel;
    private static int _listenFrame;
    private static float _listenUntil;

    internal static bool Listening => _listening;

    internal static void StartListening(ConfigEntry<string> target, string label)
    {
        _listening = true;
        _listenTarget = target;
        _listenLabel = label;
        _listenFrame = Time.frameCount;
        _listenUntil = Time.unscaledTime + 10f;
        Say("Press the new " + label + " (Esc cancels)", 10f);
    }

    private static void ListenForNewKey(Keyboard kb)
    {
        if (Time.frameCount == _listenFrame) return; // the click that opened the editor
        if (Time.unscaledTime > _listenUntil || kb.escapeKey.wasPressedThisFrame)
        {
            _listening = false;
            Say("Key not changed", 2f); return;
        }
        // Remembering one key as the other would leave nothing that opens the menu at all.
        var other = ReferenceEquals(_listenTarget, Plugin.ToggleKey) ? Plugin.MenuKey.Value : Plugin.ToggleKey.Value;
        // The first pressed key in enum order wins.
        foreach (Key k in Enum.GetValues(typeof(Key)))
        {
            if (k == Key.None || k == Key.IMESelected) continue;
            bool pressed;
            try { pressed = kb[k].wasPressedThisFrame; }
            catch (Exception) { continue; }
            // Bindings are stored as key names, so the other binding is compared by name, ignoring
            // case.
            if (!pressed || string.Equals(k.ToString(), other, StringComparison.OrdinalIgnoreCase)) continue;
            _listenTarget.Value = k.ToString();
            _listening = false;
            Say(_listenLabel + " is now " + k, 3f);
            return;
        }
    }

    // All effects belonging to a category: the named spells plus the catch-alls of that school.
    internal static List<Entry> EntriesOf(int cat)
    {
        var list = new List<Entry>();
        // Schools: their spells plus the school's catch-all, and nothing discovered.
        if (cat >= 0 && cat < Buckets.Length)
        {
            foreach (var e in SpellDb.Spells) if (e.School == cat) list.Add(e);
            // Matches nothing by name - still hidden as a whole if you ask for the whole school.
            list.Add(Buckets[cat]);
            return list;
        }
        // Barriers also take the discovered barrier entries added below; categories 7 and 8 hold
        // only discovered entries.
        if (cat == 6) foreach (var e in SpellDb.Spells) if (e.Barrier) list.Add(e);
        var other = new List<Entry>();
        foreach (var e in Entries.Values) if (!e.IsSpell && e.Category == cat) other.Add(e);
        other.Sort((a, b) => a.Order.CompareTo(b.Order));
        // At most 300 discovered entries are listed, the earliest seen kept since the list is
        // sorted by Order.
        if (other.Count > 300) other.RemoveRange(300, other.Count - 300);
        list.AddRange(other);
        return list;
    }

    // Entries that stay visible whatever the player picks: enemies, and indicators, projectiles
    // and barriers while the options keep them.
    internal static bool IsLocked(Entry e)
    {
        if (e.Who == Who.Enemy) return true;                                   // never ours
        if (e.Who == Who.Indicator && Plugin.KeepIndicators.Value) return true;
        // In PartOnly mode the entry stays hideable; only instances marked ProjPart are spared, in
        // ShouldHide.
        if (e.Projectile && Plugin.KeepProjectiles.Value && !PartOnly) return true;
        // Discovered entries in category 6 are the ones Classify filed under the barrier words.
        if (Plugin.KeepBarriers.Value && (e.Barrier || (!e.IsSpell && e.Category == 6))) return true;
        return false;
    }

    // 'PartOnly' means the travelling part is kept and the rest of a projectile can still be hidden.
    private static bool PartOnly => string.Equals(Plugin.ProjectileMode.Value, "PartOnly",
        StringComparison.OrdinalIgnoreCase);

    // What an entry is made of, in plain words, for showing next to it.
    internal static string TagsOf(Entry e)
    {
        var tags = new List<string>();
        if (e.Projectile) tags.Add(Plugin.KeepProjectiles.Value ? (PartOnly ? "projectile (its projectile part stays visible)" : "projectile - kept visible") : "projectile");
        if (e.Barrier || (!e.IsSpell && e.Category == 6)) tags.Add(Plugin.KeepBarriers.Value ? "barrier - kept visible" : "barrier");
        if (e.Who == Who.Enemy) tags.Add("enemy - kept visible");
        if (e.Who == Who.Indicator) tags.Add(Plugin.KeepIndicators.Value ? "indicator - kept visible" : "indicator");
        if (e.IsSpell && e.Mine) tags.Add("cast by you");
        // The kind is shown only when nothing more telling applies.
        if (!e.IsSpell && e.Kind.Length > 0 && tags.Count == 0) tags.Add(e.Kind);
        return string.Join(", ", tags.ToArray());
    }

    internal static void Counts(int cat, out int hidden, out int total)
    {
        hidden = 0; total = 0;
        foreach (var e in EntriesOf(cat))
        {
            total++;
            // Locked entries do not count as hidden even when Hide is set, since they stay
            // visible.
            if (e.Hide && !IsLocked(e)) hidden++;
        }
    }

    internal static void ToggleEntry(Entry e)
    {
        // A refused toggle changes nothing and is not saved.
        if (IsLocked(e)) { Say(e.Name + " stays visible (see the options at the top)", 3f); return; }
        e.Hide = !e.Hide;
        e.Decided = true;
        Changed();
    }

    internal static void SetCategoryHidden(int cat, bool hide)
    {
        foreach (var e in EntriesOf(cat))
        {
            // Skipped entries keep their Decided state, so locked and unchanged entries are not
            // written as decisions.
            if (IsLocked(e) || e.Hide == hide) continue;
            e.Hide = hide;
            e.Decided = true;
        }
        Say(hide ? "Hid everything allowed in " + Categories[cat] : "Showing everything in " + Categories[cat], 2.5f);
        Changed();
    }

    private static void Changed()
    {
        _rulesDirty = true;
        _savePending = true;
        _nextSave = Time.unscaledTime + 0.5f;
    }

    internal static string Message => _message != null && Time.unscaledTime < _messageUntil ? _message : null;

    internal static void Say(string text, float seconds)
    {
        if (!Plugin.ShowMessages.Value) return;
        _message = text; _messageUntil = Time.unscaledTime + seconds;
    }

    private static string _message;
    private static float _messageUntil;

    // ------------------------------------------------------------------ rules file

    private static void LoadRules()
    {
        try
        {
            // One rule per line: "hide", "show" or "mine", a tab, then the id. Lines with no tab,
            // a leading tab or an empty id are skipped, and a later line for the same id wins.
            if (!File.Exists(RulesPath)) return;
            foreach (var line in File.ReadAllLines(RulesPath))
            {
                int tab = line.IndexOf('\t');
                if (tab <= 0) continue;
                var what = line.Substring(0, tab);
                var id = line.Substring(tab + 1);
                if (id.Length == 0) continue;
                if (what == "mine") RuleMine.Add(id);
                else if (what == "hide" || what == "show") RuleHide[id] = what == "hide";
            }
            // Effects the player decided on are applied as soon as they show up again.
            foreach (var kv in RuleHide)
            {
                // Ids of fixed entries that no longer exist are dropped. A "kind:" id is recreated
                // under "Other effects" with an empty kind, which the first sighting fills in.
                if (!Entries.TryGetValue(kv.Key, out var e))
                {
                    // A decision about one obscure effect is still worth remembering.
                    if (!kv.Key.StartsWith("kind:")) continue;
                    e = NewDynamic(kv.Key.Substring(5), "", "(not seen yet this session)", 8);
                }
                e.Hide = kv.Value;
                e.Decided = true;
            }
            // Applied after the loop above so recreated entries get their mark too.
            foreach (var id in RuleMine)
                if (Entries.TryGetValue(id, out var e)) e.Mine = true;
        }
        catch (Exception e) { Plugin.Logger.LogWarning("Disable effect: could not read rules: " + e.Message); }
    }

    private static void SaveRules()
    {
        try
        {
            var lines = new List<string>();
            // Written from the entries, so a line is kept only for entries that exist now, decided
            // ones and those marked as cast by the player.
            foreach (var e in Entries.Values)
            {
                if (e.Decided) lines.Add((e.Hide ? "hide" : "show") + "\t" + e.Id);
                if (e.Mine) lines.Add("mine\t" + e.Id);
            }
            File.WriteAllLines(RulesPath, lines.ToArray());
        }
        catch (Exception e) { Plugin.Logger.LogWarning("Disable effect: could not save rules: " + e.Message); }
    }

    /// <summary>
    /// Returns the existing entry for a known key, so the first caller's kind, sample and category
    /// stay.
    /// </summary>
    private static Entry NewDynamic(string key, string kind, string sample, int category)
    {
        var id = "kind:" + key;
        if (Entries.TryGetValue(id, out var e)) return e;
        e = new Entry { Id = id, Name = key, Kind = kind, Sample = sample, Category = category, Order = _order++ };
        Entries[id] = e;
        return e;
    }

    // ------------------------------------------------------------------ decisions

    private static void RefreshSettings()
    {
        // All settings that feed the parsed lists, joined, so the work below runs only when one of
        // them changes.
        var key = Plugin.KeepPatterns.Value + "|" + Plugin.KeepShaders.Value + "|" + Plugin.EnemyPatterns.Value + "|"
                  + Plugin.ExcludePatterns.Value + "|" + Plugin.ActionKeys.Value + "|" + Plugin.KeyDepth.Value;
        if (key == _settingsKey) return;
        _settingsKey = key;
        _keepWords = SplitList(Plugin.KeepPatterns.Value);
        _keepShaders = SplitList(Plugin.KeepShaders.Value);
        _enemyWords = SplitList(Plugin.EnemyPatterns.Value);
        _skip = SplitList(Plugin.ExcludePatterns.Value);
        var keys = new List<Key>();
        foreach (var w in SplitList(Plugin.ActionKeys.Value))
            if (Enum.TryParse<Key>(w, ignoreCase: true, out var k) && k != Key.None) keys.Add(k);
            else Plugin.Logger.LogWarning("Disable effect: ActionKeys has an unknown key '" + w + "'");
        _actionKeys = keys.ToArray();
        // Judgements made under the old rules must not survive a change of mind.
        ByInstance.Clear();
    }

    private static void Sweep(float now, bool uiOpen)
    {
        RefreshSettings();
        // Example: ActionWindow 0.5 and a click at 10.0 s; an effect first classified at 10.4 s
        // counts as the player's, one at 10.6 s does not. Only the first sighting of an instance
        // is judged, so the scan interval shifts this too.
        bool actionRecent = !uiOpen && now - _lastAction <= Math.Max(0.1f, Plugin.ActionWindow.Value);
        // Reset here and recounted over both searches below.
        foreach (var e in Entries.Values) e.Live = 0;

        // ParticleSystemRenderer derives from Renderer, so hiding the renderer stops the particles
        // from rendering while keeping the system alive, its timing intact and any sound still playing.
        if (ByInstance.Count > 20000) ByInstance.Clear(); // memory across very long sessions
        foreach (var ps in Object.FindObjectsOfType<ParticleSystem>())
        {
            var r = ps.GetComponent<ParticleSystemRenderer>();
            // A particle system without its renderer has nothing to switch off, so it is not
            // classified.
            if (r == null) continue;
            var inst = InstFor(ps, "particle", r, null, actionRecent);
            if (inst == null) continue;
            inst.E.Live++;
            inst.E.LastSeen = now;
            // Re-checked every time round, so switching something off reaches effects already on screen.
            if (r.enabled && ShouldHide(inst)) { r.enabled = false; HiddenRenderers.Add(new HiddenRenderer(r, inst)); }
        }

        foreach (var fx in Object.FindObjectsOfType<VisualEffect>())
        {
            var inst = InstFor(fx, "vfx", null, fx, actionRecent);
            if (inst == null) continue;
            inst.E.Live++;
            inst.E.LastSeen = now;
            if (fx.enabled && ShouldHide(inst))
            {
                fx.enabled = false;
                HiddenEffects.Add(new HiddenBehaviour(fx, inst));
            }
        }

        Prune();
    }

    // One instance, one judgement: the same object is walked to the top only the first time we see it.
    private static Inst InstFor(Component c, string kind, Renderer r, VisualEffect fx, bool actionRecent)
    {
        var id = c.GetInstanceID();
        if (ByInstance.TryGetValue(id, out var inst)) return inst;

        var shader = r != null ? ShaderName(r) : "";
        var matInfo = r != null ? MaterialInfo(r) : fx != null ? AssetName(fx) : "";
        inst = Classify(c, kind, shader, matInfo, actionRecent);
        ByInstance[id] = inst;
        return inst;
    }

    private static Inst Classify(Component c, string kind, string shader, string matInfo, bool actionRecent)
    {
        var path = PathOf(c.transform);
        // Excluded objects get no entry and are never logged.
        if (Matches(path, _skip)) return null;

        var key = KeyOf(c.transform);
        var inst = new Inst();
        string indWhy = "";
        string enemyWhy = "";

        // An indicator is recognised by what it IS - the hit circles the game draws, or a shader or
        // name the player listed as one.
        if (c.GetComponentInParent<HitCircleParticleComponent>() != null) { inst.Indicator = true; indWhy = "HitCircleParticleComponent"; }
        else if (shader.Length > 0 && FirstContained(shader, _keepShaders) is string ks) { inst.Indicator = true; indWhy = "shader " + ks; }
        else if (FirstWordMatch(key, _keepWords) is string kw) { inst.Indicator = true; indWhy = "word " + kw; }

        // Someone else's spell is not the player's to touch. Only whole words count.
        if (HasNpcTag(c.transform)) { inst.Enemy = true; enemyWhy = "NPC-tagged object"; }
        else if (FirstWordMatch(key, _enemyWords) is string ew) { inst.Enemy = true; enemyWhy = "word " + ew; }

        // Fallback order: barrier words before melee words before a school word, so "FrostShield"
        // files as a barrier, not under Frost.
        var spell = SpellDb.Match(SpellDb.Normalize(key));
        if (spell == null)
        {
            var school = SchoolOf(key);
            if (FirstWordMatch(key, BarrierWords) != null) spell = NewDynamic(key, kind, path, 6);
            else if (FirstWordMatch(key, MeleeWords) != null) spell = NewDynamic(key, kind, path, 7);
            else if (school >= 0) spell = Buckets[school];
            else spell = NewDynamic(key, kind, path, 8);
        }

        // The first form an effect shows in is what it is called; never overwrite that.
        if (spell.Kind.Length == 0) spell.Kind = kind;
        if (spell.Sample.Length == 0) spell.Sample = path;

        // Only spell entries mark their travelling part.
        if (spell.IsSpell && FirstWordMatch(key, ProjectileWords) != null) inst.ProjPart = true;

        // Non-spell entries remember whether they are an enemy's effect or an indicator.
        if (!spell.IsSpell)
        {
            // Enemy overrides indicator and then sticks; an entry becomes an indicator only while
            // nothing else has been decided for it.
            if (inst.Enemy) { spell.Who = Who.Enemy; spell.Why = enemyWhy; }
            else if (inst.Indicator && spell.Who == Who.Other) { spell.Who = Who.Indicator; spell.Why = indWhy; }
        }

        // Remember, by NAME not by instance, that it was just fired. A shot at an enemy is not yours to claim.
        if (spell.IsSpell && actionRecent && !inst.Enemy && !inst.Indicator && !spell.Mine)
        {
            spell.Mine = true;
            RuleMine.Add(spell.Id);
            _savePending = true;
            _nextSave = Time.unscaledTime + 0.5f;
        }

        inst.E = spell;

        // Discovery logging stops after 1000 lines per session.
        if (Plugin.LogDiscoveries.Value && _logged < 1000)
        {
            _logged++;
            Plugin.Logger.LogInfo("effect [" + kind + "] -> " + spell.Name + (spell.IsSpell ? " (" + Categories[spell.School] + ")" : " [" + Categories[spell.Category] + "]") + (inst.Indicator ? " INDICATOR(" + indWhy + ")" : "") + (inst.Enemy ? " ENEMY(" + enemyWhy + ")" : "") + (inst.ProjPart ? " PROJECTILE-PART" : "") + " key=" + key + " path=" + path + " | " + matInfo + " {" + ComponentNames(c) + "}");
        }
        return inst;
    }

    private static bool ShouldHide(Inst i)
    {
        // Checked first, so turning hiding off makes ReleaseUnhidden give everything back.
        if (!Plugin.Enabled.Value) return false;
        var e = i.E;
        if (!e.Hide) return false;
        if (i.Enemy) return false;                                           // never an enemy's effects
        if (i.Indicator && Plugin.KeepIndicators.Value) return false;        // the circle under your feet
        if (i.ProjPart && Plugin.KeepProjectiles.Value && !e.NoProjectileKeep) return false; // the bit that travels
        if (IsLocked(e)) return false;                                       // barriers, unless switched off
        // Applies to spell entries and school catch-alls only; discovered effects are not
        // affected.
        if (e.IsSpell && Plugin.OnlyHideSpellsYouCast.Value && !e.Mine) return false;
        return true;
    }

    // ------------------------------------------------------------------ restoring

    private static void ReleaseUnhidden()
    {
        // Walked backwards so RemoveAt does not skip the next record. Records that should still be
        // hidden stay in the list.
        for (int i = HiddenRenderers.Count - 1; i >= 0; i--)
        {
            var h = HiddenRenderers[i];
            if (ShouldHide(h.I)) continue;
            // A wrapper whose native object is gone cannot be re-enabled; its record is dropped
            // either way.
            try { if (h.R != null && !h.R.WasCollected) h.R.enabled = true; } catch (Exception) { }
            HiddenRenderers.RemoveAt(i);
        }
        for (int i = HiddenEffects.Count - 1; i >= 0; i--)
        {
            var h = HiddenEffects[i];
            if (ShouldHide(h.I)) continue;
            try { if (h.B != null && !h.B.WasCollected) h.B.enabled = true; } catch (Exception) { }
            HiddenEffects.RemoveAt(i);
        }
    }

    private static void RestoreAll()
    {
        foreach (var h in HiddenRenderers) { try { if (h.R != null && !h.R.WasCollected) h.R.enabled = true; } catch (Exception) { } }
        foreach (var h in HiddenEffects) { try { if (h.B != null && !h.B.WasCollected) h.B.enabled = true; } catch (Exception) { } }
        HiddenRenderers.Clear();
        HiddenEffects.Clear();
    }

    // Objects that were destroyed cannot be re-enabled; dropping our references lets them go.
    private static void Prune()
    {
        // Only cleaned up once 2000 records build up, so lists are not walked every sweep.
        if (HiddenRenderers.Count + HiddenEffects.Count < 2000) return;
        HiddenRenderers.RemoveAll(h => IsDead(h.R));
        HiddenEffects.RemoveAll(h => IsDead(h.B));
    }

    private static bool IsDead(Object o) { try { return o == null || o.WasCollected; } catch (Exception) { return true; } }

    // ------------------------------------------------------------------ drawing

    internal static void OnGui()
    {
        try
        {
            if (Ui.IsOpen) { Ui.Draw(); return; }
            if (Message == null) return;
            // Built once on the first toast and reused.
            if (_toastStyle == null) { _toastStyle = new GUIStyle { fontSize = 20, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } }; }
            float w = 700, h = 42;
            // A 700 by 42 box, centred horizontally, 60 pixels from the top.
            var r = new Rect((Screen.width - w) / 2f, 60, w, h);
            GUI.Box(r, "");
            GUI.Label(r, Message, _toastStyle);
        }
        catch (Exception e) { Fail("draw", e); }
    }

    private static GUIStyle _toastStyle;

    // ------------------------------------------------------------------ helpers

    private static string KeyOf(Transform t)
    {
        // Up to ten names from the object upwards, outermost first; generic ones are skipped.
        var names = new List<string>();
        // Example: "Projectile (2)" under "ChaosVolley(Clone)" under "VFX" gives VFX, ChaosVolley,
        // Projectile; VFX is generic, so KeyDepth 1 keys it "ChaosVolley" and KeyDepth 0
        // "ChaosVolley / Projectile".
        for (var p = t; p != null && names.Count < 10; p = p.parent) names.Insert(0, CleanName(p.name));
        // Counted from the outermost meaningful name; 0 or less keeps all of them.
        int keep = Plugin.KeyDepth.Value;
        var kept = new List<string>();
        foreach (var n in names)
        {
            if (n.Length == 0 || IsGeneric(n)) continue;
            kept.Add(n);
            if (keep > 0 && kept.Count >= keep) break;
        }
        // When every name is generic, the object's own cleaned name is used, or "(unnamed)".
        if (kept.Count == 0 && names.Count > 0) kept.Add(names[names.Count - 1].Length > 0 ? names[names.Count - 1] : "(unnamed)");
        return kept.Count == 0 ? "(unnamed)" : string.Join(" / ", kept.ToArray());
    }

    private static string CleanName(string n)
    {
        n = n.Replace("(Clone)", "").Trim();
        n = TrailingNumber.Replace(n, "");
        return n.Trim('_', '-', ' ');
    }

    private static bool IsGeneric(string n)
    {
        var low = n.ToLowerInvariant();
        // Any name containing "pool" counts as generic, whatever surrounds it.
        if (low.Contains("pool")) return true;
        foreach (var g in GenericNames) if (low == g) return true;
        return false;
    }

    // Walks up to ten parents looking for the NPC tag; a lookup that throws counts as no.
    private static bool HasNpcTag(Transform t)
    {
        int n = 0;
        for (var p = t; p != null && n < 10; p = p.parent, n++)
        {
            try { if (p.CompareTag("NPC")) return true; }
            catch (Exception) { return false; }
        }
        return false;
    }

    private static int SchoolOf(string key)
    {
        // Words only: 'blood' must not answer for 'bloodlusting'.
        string[] words = WordSplit.Split(key);
        for (int i = 0; i < SpellDb.SchoolWords.Length; i++)
        {
            bool has = false;
            foreach (var w in words) if (string.Equals(w, SpellDb.SchoolWords[i], StringComparison.OrdinalIgnoreCase)) has = true;
            if (!has) continue;
            // 'Blood' is also a vampire power; only count it as the school when nothing else is meant.
            if (i == 0)
            {
                bool vampire = false;
                foreach (var w in words) foreach (var nb in SpellDb.NotSchoolBlood)
                        if (string.Equals(w, nb, StringComparison.OrdinalIgnoreCase)) vampire = true;
                if (vampire) continue;
            }
            // With several school words present, the first in SchoolWords order wins.
            return i;
        }
        return -1;
    }

    private static string PathOf(Transform t)
    {
        var sb = new StringBuilder();
        int n = 0;
        // Raw names, up to ten levels, innermost last; used for exclude patterns and as the sample
        // shown.
        for (var p = t; p != null && n < 10; p = p.parent, n++)
        {
            if (sb.Length > 0) sb.Insert(0, '/');
            sb.Insert(0, p.name);
        }
        return sb.ToString().Replace("(Clone)", "");
    }

    private static bool Matches(string path, string[] patterns)
    {
        // Plain substring match anywhere in the path, unlike FirstWordMatch.
        foreach (var p in patterns) if (path.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0) return true;
        return false;
    }

    private static string FirstContained(string text, string[] patterns)
    {
        foreach (var p in patterns) if (text.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0) return p;
        return null;
    }

    // Whole words only. A pattern matches a word when the word starts with it, so 'Flag' catches
    // 'FlagMarker' without 'Lag' catching 'Flag'.
    private static string FirstWordMatch(string text, string[] patterns)
    {
        foreach (var w in WordSplit.Split(text))
        {
            if (w.Length == 0) continue;
            // Returns the pattern, not the word; words are tried left to right and patterns in
            // list order.
            foreach (var p in patterns) if (w.StartsWith(p, StringComparison.OrdinalIgnoreCase)) return p;
        }
        return null;
    }

    private static string ShaderName(Renderer r)
    {
        // sharedMaterial is read, not material, which would create a per-renderer copy.
        try { var m = r.sharedMaterial; return m != null && m.shader != null ? m.shader.name : ""; }
        catch (Exception) { return ""; }
    }

    private static string MaterialInfo(Renderer r)
    {
        try
        {
            var m = r.sharedMaterial;
            if (m == null) return "";
            var s = m.name;
            if (m.shader != null) s += " | " + m.shader.name;
            var tx = m.mainTexture;
            if (tx != null) s += " | " + tx.name;
            return s;
        }
        catch (Exception) { return ""; }
    }

    private static string AssetName(VisualEffect fx)
    {
        try { var a = fx.visualEffectAsset; return a == null ? "" : a.name; } catch (Exception) { return ""; }
    }

    // For discovery logging: which components the object carries.
    private static string ComponentNames(Component c)
    {
        try
        {
            var sb = new StringBuilder();
            foreach (var x in c.gameObject.GetComponents<Component>())
            {
                if (sb.Length > 0) sb.Append(',');
                sb.Append(x.GetType().Name);
            }
            return sb.ToString();
        }
        catch (Exception) { return "?"; }
    }

    /// <summary>
    /// Comma-separated, each part trimmed, empty parts dropped; null or blank text gives an empty
    /// list.
    /// </summary>
    private static string[] SplitList(string text)
    {
        var list = new List<string>();
        if (!string.IsNullOrWhiteSpace(text))
            foreach (var part in text.Split(','))
            {
                var p = part.Trim();
                if (p.Length > 0) list.Add(p);
            }
        return list.ToArray();
    }
}
