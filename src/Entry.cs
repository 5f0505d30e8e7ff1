/*
 * Holds the one record type shared by the spell table and runtime effect tracking. The fields from
 * Id to Aliases describe a menu level, and those below change while the game runs. SpellDb.Sp
 * fills Id, Name, Category, School, the flags, Aliases and Order for each built-in spell.
 */
namespace DisableEffect
{
    // An Entry is one level that can be ticked. Either a whole magic school, or a single
    // spell; spells are matched against an effect's name/path, so each one knows several
    // spellings.
    internal sealed class Entry
    {
        public string Id;
        public string Name;
        public int Category;             // 0..5 colour / grouping
        public bool IsSpell;
        public bool Projectile;          // flies somewhere or hits moving things
        public bool Barrier;             // shields
        public bool NoProjectileKeep;
        public bool VBlood;              // the whole entry is one VBlood boss
        public string[] Aliases = new string[0];

        // runtime state
        public Who Who;
        public bool Hide;
        public bool Decided;
        public bool Mine;
        public int Live;                 // effects of this kind in the world right now
        public int Order;                // discovery order, oldest first
        /// <summary>
        /// Stays -1 unless set; SpellDb sets it to 0..5.
        /// </summary>
        public int School = -1;
        public string Why = "";
        public string Sample = "";     // first path seen for it
        public string Kind = "";
        public float LastSeen = -1f;
    }
}
