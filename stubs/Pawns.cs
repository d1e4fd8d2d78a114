// Plain stand-in for the RimWorld game, not the game: pawns, their apparel and ailments.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RimWorld;

namespace Verse
{
    public class Pawn : ThingWithComps
    {
        public Pawn_ApparelTracker apparel = new Pawn_ApparelTracker();
        public Pawn_HealthTracker health = new Pawn_HealthTracker();

        public RaceProperties RaceProps => def.race;
        public bool Dead { get; private set; }

        /// <summary>
        /// Only sets Dead, whereas the game's Kill also despawns the pawn and leaves a corpse, so
        /// here the pawn stays in the map's things.
        /// </summary>
        public void Kill() => Dead = true;

        // Apparel is saved as def names, ailments as def name and severity
        public override void ExposeData()
        {
            base.ExposeData();
            string worn = string.Join(",", apparel.WornApparel.Select(a => a.def.defName));
            string ailments = string.Join(",", health.hediffSet.hediffs.Select(h => h.def.defName + ":" + h.Severity.ToString(CultureInfo.InvariantCulture)));
            Scribe_Values.Look(ref worn, "apparel", "");
            Scribe_Values.Look(ref ailments, "hediffs", "");
            if (Scribe.mode != LoadSaveMode.LoadingVars) return;
            foreach (string name in worn.Split(',').Where(s => s != ""))
            {
                apparel.Wear((Apparel)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(name)));
            }
            foreach (string[] pair in ailments.Split(',').Where(s => s != "").Select(s => s.Split(':')))
            {
                Hediff hediff = HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamed(pair[0]), this);
                hediff.Severity = float.Parse(pair[1], CultureInfo.InvariantCulture);
                health.AddHediff(hediff);
            }
        }
    }

    public class Pawn_ApparelTracker
    {
        public List<Apparel> WornApparel = new List<Apparel>();

        /// <summary>
        /// Adds without checks, whereas the game's Wear first removes worn apparel that conflicts
        /// with the new piece.
        /// </summary>
        public void Wear(Apparel apparel) => WornApparel.Add(apparel);
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();

        public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);
        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public float Severity { get; set; }
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn) => new Hediff { def = def, pawn = pawn };
    }
}

namespace RimWorld
{
    public class Apparel : Verse.ThingWithComps { }
}
