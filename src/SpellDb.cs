/*
 * Builds the fixed list of spell levels and provides the text helpers that map effect names onto
 * it. Spells is filled once by its initializer calling Build, which calls Sp for each spell in
 * school order, so Order equals list position. Normalize reduces text to lower-case letters and
 * digits. Match searches a key for every alias of every spell, so callers must normalize the key
 * first for a match to be found. The list reference is readonly, but its Entry objects carry
 * mutable runtime fields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DisableEffect
{
    // The table of levels in the menu, built in code (one place to fix a spelling).
    internal static class SpellDb
    {
        /// <summary>
        /// Indexed by the school number 0..5 passed to Sp, in the same order as SchoolWords.
        /// </summary>
        public static readonly string[] Schools =
        {
            "Blood Magic", "Chaos Magic", "Unholy Magic", "Illusion Magic", "Frost Magic", "Storm Magic"
        };
        /// <summary>
        /// Sp lower-cases these to form the school segment of each Id, e.g. "spell:frost/Ice Nova".
        /// </summary>
        public static readonly string[] SchoolWords = { "Blood", "Chaos", "Unholy", "Illusion", "Frost", "Storm" };
        public static readonly string[] NotSchoolBlood = { "Scholar", "Warrior", "Rogue", "Brute", "Creature", "Worker", "Mutant", "Draculin", "Immortal", "Corruption", "Type" };

        /// <summary>
        /// Build runs here, once, before SpellDb is first used.
        /// </summary>
        public static readonly List<Entry> Spells = Build();

        private static List<Entry> Build()
        {
            var l = new List<Entry>();
            // ---------------- Blood ----------------
            Sp(l, 0, "Veil of Blood", "", "veilofblood,bloodveil");
            Sp(l, 0, "Blood Fountain", "", "bloodfountain");
            Sp(l, 0, "Sanguine Coil", "P", "sanguinecoil,bloodcoil");
            Sp(l, 0, "Carrion Swarm", "P", "carrionswarm");
            Sp(l, 0, "Shadowbolt", "P", "shadowbolt");
            Sp(l, 0, "Blood Rite", "", "bloodrite");
            Sp(l, 0, "Blood Rage", "", "bloodrage");
            Sp(l, 0, "Crimson Beam", "", "crimsonbeam");
            Sp(l, 0, "Heart Strike", "", "heartstrike");
            Sp(l, 0, "Blood Storm", "P", "bloodstorm");
            // ---------------- Chaos ----------------
            Sp(l, 1, "Veil of Chaos", "", "veilofchaos,chaosveil");
            Sp(l, 1, "Chaos Volley", "P", "chaosvolley,partchaosprojectile");
            Sp(l, 1, "Power Surge", "", "powersurge,chaossurge");
            Sp(l, 1, "Aftershock", "", "aftershock");
            Sp(l, 1, "Void", "N", "chaosvoid,implosion");
            Sp(l, 1, "Chaos Barrier", "B", "chaosbarrier,chaosshield");
            Sp(l, 1, "Rain of Chaos", "N", "rainofchaos");
            Sp(l, 1, "Merciless Charge", "", "mercilesscharge");
            Sp(l, 1, "Chaos Barrage", "P", "chaosbarrage");
            Sp(l, 1, "Voidquake Vortex", "", "voidquake");
            // ---------------- Unholy ----------------
            Sp(l, 2, "Veil of Bones", "", "veilofbones,bonesveil,unholyveil");
            Sp(l, 2, "Corrupted Skull", "P", "corruptedskull,unholyskull,partunholyprojectile");
            Sp(l, 2, "Ward of the Damned", "B", "wardofthedamned,unholyward");
            Sp(l, 2, "Bone Explosion", "", "boneexplosion,corpseexplosion");
            Sp(l, 2, "Death Knight", "", "deathknight");
            Sp(l, 2, "Soulburn", "", "soulburn");
            Sp(l, 2, "Unholy Chains", "P", "chainsofdeath,unholychains");
            Sp(l, 2, "Army Of The Dead", "", "armyofthedead");
            Sp(l, 2, "Volatile Arachnid", "", "unstablearachnid,volatilearachnid,arachnid");
            Sp(l, 2, "Summon Fallen Angel", "", "fallenangel");
            // ---------------- Illusion ----------------
            Sp(l, 3, "Veil of Illusion", "", "veilofillusion,illusionveil");
            Sp(l, 3, "Spectral Wolf", "P", "spectralwolf");
            Sp(l, 3, "Phantom Aegis", "", "phantomaegis");
            Sp(l, 3, "Wraith Spear", "P", "wraithspear");
            Sp(l, 3, "Mosquito (Spell)", "", "mosquito");
            Sp(l, 3, "Mist Trance", "", "misttrance");
            Sp(l, 3, "Curse", "P", "illusioncurse");
            Sp(l, 3, "Spectral Guardian", "", "spectralguardian");
            Sp(l, 3, "Wisp Dance", "P", "wispdance");
            Sp(l, 3, "Serpent's Kiss", "P", "serpentskiss,serpentkiss,illusionserpent");
            // ---------------- Frost ----------------
            Sp(l, 4, "Veil of Frost", "", "veiloffrost,frostveil");
            Sp(l, 4, "Frost Bat", "P", "frostbat");
            Sp(l, 4, "Cold Snap", "", "coldsnap");
            Sp(l, 4, "Ice Nova", "", "icenova");
            Sp(l, 4, "Crystal Lance", "P", "crystallance,icebolt");
            Sp(l, 4, "Frost Barrier", "B", "frostbarrier,frostshield");
            Sp(l, 4, "Arctic Storm", "", "arcticstorm");
            Sp(l, 4, "Ice Block", "", "iceblock");
            // ---------------- Storm ----------------
            Sp(l, 5, "Veil of Storm", "", "veilofstorm,stormveil");
            Sp(l, 5, "Cyclone", "P", "cyclone");
            Sp(l, 5, "Discharge", "", "discharge");
            Sp(l, 5, "Ball Lightning", "", "balllightning");
            Sp(l, 5, "Polarity Shift", "", "polarityshift,polarity");
            Sp(l, 5, "Lightning Curtain", "", "lightningcurtain,lightningwall");
            Sp(l, 5, "Lightning Tendrils", "P", "lightningtendrils");
            Sp(l, 5, "Raging Tempest", "", "ragingtempest");
            Sp(l, 5, "Lightning Typhoon", "", "lightningtyphoon");
            Sp(l, 5, "Eye Of The Storm", "", "eyeofthestorm");
            return l;
        }

        /// <summary>
        /// Flags are letters in any order: P sets Projectile, B sets Barrier, N sets
        /// NoProjectileKeep, and an empty string sets none. For (1, "Chaos Barrier", "B",
        /// "chaosbarrier,chaosshield") the Id is "spell:chaos/Chaos Barrier", Category and School
        /// are 1, and only Barrier is true.
        /// </summary>
        private static void Sp(List<Entry> l, int school, string name, string flags, string aliases)
        {
            // Split does not trim, so each alias must already be lower-case letters and digits
            // with no spaces, or Match, which compares against normalized keys, never finds it.
            // Order is read before Add, so the first spell gets 0 and each later one gets its
            // index in the list.
            l.Add(new Entry
            {
                Id = "spell:" + SchoolWords[school].ToLowerInvariant() + "/" + name,
                Name = name, Category = school, School = school, IsSpell = true,
                Projectile = flags.IndexOf('P') >= 0, Barrier = flags.IndexOf('B') >= 0,
                NoProjectileKeep = flags.IndexOf('N') >= 0,
                Aliases = aliases.Split(','),
                Order = l.Count
            });
        }

        // lower-case letters and digits only, so spellings merge across keys/spaces/colons
        public static string Normalize(string s)
        {
            // Punctuation and spaces are dropped rather than replaced: "Serpent's Kiss" becomes
            // "serpentskiss", which matches its alias. Letters outside ASCII also pass
            // IsLetterOrDigit and stay.
            var b = new StringBuilder(s.Length);
            foreach (char c in s) if (char.IsLetterOrDigit(c)) b.Append(char.ToLowerInvariant(c));
            return b.ToString();
        }

        // Longest matching alias wins.
        public static Entry Match(string normalizedKey)
        {
            // The strict > keeps the earlier spell when lengths are equal. In
            // "spellchaosvoidquake", both "chaosvoid" (Void) and "voidquake" (Voidquake Vortex)
            // fit at nine letters, and Void, listed first, wins. If no alias fits, the result is
            // null.
            Entry best = null; int bestLen = 0;
            // Each call tests every alias of every spell, so its cost grows with the whole table.
            foreach (var e in Spells)
                foreach (var a in e.Aliases)
                    if (a.Length > bestLen && normalizedKey.Contains(a)) { best = e; bestLen = a.Length; }
            return best;
        }
    }
}
