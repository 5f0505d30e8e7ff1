using System.Collections.Generic;

namespace DisableEffect;

/// <summary>
///     What a line is, and how it is displayed.
///     <para>
///         Everything here is a magic SKILL, because that is all the game itself uses the word for
///         (its skill / cooldown panel has exactly six slots). A spell's visual effects are separate
///         prefabs from the spell's own entity, and the game bundles them loosely, so hiding is done
///         from three sides and reported as: the ACTION LIST (which casts are skipped), the EFFECT
///         LIST (what shows), and a DIRECT hide on objects already alive.
///     </para>
/// </summary>
internal sealed class Entry
{
    public string Id;
    public string Name;
    /// <summary>
    /// For spells this is the same value as School (see S).
    /// </summary>
    public int Category;             // the school index
    public bool IsSpell;

    // Only meaningful for spell entries.
    public bool Projectile;
    public bool Barrier;

    /// <summary>Learned proof, if any: who really cast it. Never a guess.</summary>
    public Who Who;

    /// <summary>The stored checkbox, shared with every entry of the same skill.</summary>
    public bool Hide;

    /// <summary>Whether <see cref="Hide"/> came from you (the file) rather than this session's defaults.</summary>
    public bool Decided;

    /// <summary>Added to the list by hand. Never removed automatically and kept in the file.</summary>
    public bool Mine;

    /// <summary>How many currently-alive effects are in this bucket. 0 = seen before but not now.</summary>
    public int Live;

    public int Order;                // the spell's place in the game's own order
    public int School = -1;          // 0..5, or -1 for this session's discoveries
    public string Why = "";          // what decided its school (a tag: cast: / proj: / name: / match:)
    public string Sample = "";       // last effect in this bucket
    public string Kind = "";         // the KIND of effect: "Cast:" / "Projectile:" / "Barrier:" / "Utility:"
    public float LastSeen = -1;      // seconds, game time
    /// <summary>
    /// Entries built by S always have at least one alias; an empty alias string becomes { "" }.
    /// </summary>
    public string[] Aliases = System.Array.Empty<string>();
}

/// <summary>
///     The magic skills, in the game's own order (the skill / cooldown panel), by school. The name
///     words match the bundle asset names. Each spell is one entry under its own school.
///     <para>
///         Flags mark the spells whose projectile is a part of the same effect as its cast stuff: the
///         projectile lines list those parts first, so a spell's protections land with its cast
///         effects (or, in <c>PartOnly</c>, its cast effects land with their projectile).
///     </para>
/// </summary>
internal static class SpellDb
{
    /// <summary>The school names EXACTLY as they read in the client files (asset/identifier words).</summary>
    public static readonly string[] Schools =
        { "Blood Magic", "Chaos Magic", "Unholy Magic", "Illusion Magic", "Frost Magic", "Storm Magic" };

    /// <summary>
    /// Same index order as Schools; the index is the school number 0..5 used by S and Entry.School.
    /// </summary>
    public static readonly string[] SchoolWords = { "Blood", "Chaos", "Unholy", "Illusion", "Frost", "Storm" };

    /// <summary>
    ///     School names whose first word is not a magic school, so they read as blood magic in the
    ///     cooldown text (SkillActionScheme_* caster archetypes, Creature_Blood_Type).
    /// </summary>
    public static readonly string[] NotSchoolBlood =
    {
        "Scholar", "Warrior", "Rogue", "Brute", "Creature", "Worker", "Mutant", "Draculin", "Immortal",
        "Corruption", "Type",
    };

    // Flags after the name: P = the group's projectile is part of the whole effect (its casts are
    // reported as that skill's casts), B = its projectile mode is barrier.
    private static void S(List<Entry> l, int school, string name, string flags = "",
                          string aliases = "")
    {
        // Order is the list position before the add, so it follows the order of the S calls in
        // Build. The Id keeps the display name; for example school 1 and "Veil of Chaos" give
        // "spell:chaos/Veil of Chaos", which normalizes to "spellchaosveilofchaos".
        l.Add(new Entry
        {
            Id = "spell:" + SchoolWords[school].ToLowerInvariant() + "/" + name,
            Name = name,
            Category = school,
            School = school,
            IsSpell = true,
            Projectile = flags.IndexOf('P') >= 0,
            Barrier = flags.IndexOf('B') >= 0,
            Aliases = aliases.Split(','),
            Order = l.Count,
        });
    }

    /// <summary>
    ///     Lowercased letters and digits only, so "Veil of Blood", "VeilOfBlood" and
    ///     "veil_of_blood" all become "veilofblood".
    /// </summary>
    public static string Normalize(string s)
    {
        // A null input throws here. Punctuation drops out, so "Serpent's Kiss" becomes
        // "serpentskiss" and "Mosquito (Spell)" becomes "mosquitospell".
        var sb = new System.Text.StringBuilder(s.Length);
        foreach (var c in s)
            if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
        return sb.ToString();
    }

    /// <summary>
    ///     The skill a normalized key names (a <see cref="SpellDb.Normalize"/>d action identifier,
    ///     or the spell's visual name), or null if it names none. Several skill aliases can be
    ///     contained in the same string; the LONGEST hit wins.
    /// </summary>
    public static Entry Match(string normalizedKey)
    {
        // The key must already be normalized, because Contains is case-sensitive and the aliases
        // are lowercase.
        Entry best = null;
        var bestLen = 0;
        foreach (var e in Spells)
            foreach (var a in e.Aliases)
                if (a.Length > bestLen && normalizedKey.Contains(a))
                {
                    best = e;
                    bestLen = a.Length;
                }

        return best;
    }

    /// <summary>
    /// Static fields initialize in textual order, and Build calls S, which reads SchoolWords. This
    /// field must stay below SchoolWords.
    /// </summary>
    public static readonly List<Entry> Spells = Build();

    /// <summary>
    /// The call order here is the game's panel order and sets Order. Reordering the calls changes
    /// every Order value. The schools have 10, 10, 10, 10, 8 and 10 entries, 58 in all.
    /// </summary>
    private static List<Entry> Build()
    {
        var l = new List<Entry>();
        // Blood Magic
        S(l, 0, "Veil of Blood", "", "veilofblood,bloodveil");
        S(l, 0, "Blood Fountain", "", "bloodfountain");
        S(l, 0, "Sanguine Coil", "P", "sanguinecoil,bloodcoil");
        S(l, 0, "Carrion Swarm", "P", "carrionswarm");
        S(l, 0, "Shadowbolt", "P", "shadowbolt");
        S(l, 0, "Blood Rite", "", "bloodrite");
        S(l, 0, "Blood Rage", "", "bloodrage");
        S(l, 0, "Crimson Beam", "", "crimsonbeam");
        S(l, 0, "Heart Strike", "", "heartstrike");
        S(l, 0, "Blood Storm", "P", "bloodstorm");
        // Chaos Magic
        S(l, 1, "Veil of Chaos", "", "veilofchaos,chaosveil");
        S(l, 1, "Chaos Volley", "P", "chaosvolley,partchaosprojectile");
        S(l, 1, "Power Surge", "", "powersurge,chaossurge");
        S(l, 1, "Aftershock", "", "aftershock");
        // "void" alone is not an alias, so a key like "voidquake" goes to Voidquake Vortex and not
        // here.
        S(l, 1, "Void", "", "chaosvoid,implosion");
        S(l, 1, "Chaos Barrier", "B", "chaosbarrier,chaosshield");
        S(l, 1, "Rain of Chaos", "", "rainofchaos");
        S(l, 1, "Merciless Charge", "", "mercilesscharge");
        S(l, 1, "Chaos Barrage", "P", "chaosbarrage");
        S(l, 1, "Voidquake Vortex", "", "voidquake");
        // Unholy Magic
        S(l, 2, "Veil of Bones", "", "veilofbones,bonesveil,unholyveil");
        S(l, 2, "Corrupted Skull", "P", "corruptedskull,unholyskull,partunholyprojectile");
        S(l, 2, "Ward of the Damned", "B", "wardofthedamned,unholyward");
        S(l, 2, "Bone Explosion", "", "boneexplosion,corpseexplosion");
        S(l, 2, "Death Knight", "", "deathknight");
        S(l, 2, "Soulburn", "", "soulburn");
        S(l, 2, "Unholy Chains", "P", "chainsofdeath,unholychains");
        S(l, 2, "Army Of The Dead", "", "armyofthedead");
        S(l, 2, "Volatile Arachnid", "", "unstablearachnid,volatilearachnid,arachnid");
        S(l, 2, "Summon Fallen Angel", "", "fallenangel");
        // Illusion Magic
        S(l, 3, "Veil of Illusion", "", "veilofillusion,illusionveil");
        S(l, 3, "Spectral Wolf", "P", "spectralwolf");
        S(l, 3, "Phantom Aegis", "", "phantomaegis");
        S(l, 3, "Wraith Spear", "P", "wraithspear");
        S(l, 3, "Mosquito (Spell)", "", "mosquito");
        S(l, 3, "Mist Trance", "", "misttrance");
        S(l, 3, "Curse", "P", "illusioncurse");
        S(l, 3, "Spectral Guardian", "", "spectralguardian");
        S(l, 3, "Wisp Dance", "P", "wispdance");
        S(l, 3, "Serpent's Kiss", "P", "serpentskiss,serpentkiss,illusionserpent");
        // Frost Magic
        S(l, 4, "Veil of Frost", "", "veiloffrost,frostveil");
        S(l, 4, "Frost Bat", "P", "frostbat");
        S(l, 4, "Cold Snap", "", "coldsnap");
        S(l, 4, "Ice Nova", "", "icenova");
        S(l, 4, "Crystal Lance", "P", "crystallance,icebolt");
        S(l, 4, "Frost Barrier", "B", "frostbarrier,frostshield");
        S(l, 4, "Arctic Storm", "", "arcticstorm");
        S(l, 4, "Ice Block", "", "iceblock");
        // Storm Magic
        S(l, 5, "Veil of Storm", "", "veilofstorm,stormveil");
        S(l, 5, "Cyclone", "P", "cyclone");
        S(l, 5, "Discharge", "", "discharge");
        S(l, 5, "Ball Lightning", "", "balllightning");
        S(l, 5, "Polarity Shift", "", "polarityshift,polarity");
        S(l, 5, "Lightning Curtain", "", "lightningcurtain,lightningwall");
        S(l, 5, "Lightning Tendrils", "P", "lightningtendrils");
        S(l, 5, "Raging Tempest", "", "ragingtempest");
        S(l, 5, "Lightning Typhoon", "", "lightningtyphoon");
        S(l, 5, "Eye Of The Storm", "", "eyeofthestorm");
        return l;
    }
}
