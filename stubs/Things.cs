// Plain stand-in for the RimWorld game, not the game: things, comps, spawning and placing.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public enum DestroyMode { Vanish }
    public enum ThingPlaceMode { Near }

    public class Thing
    {
        public ThingDef def;
        public int thingIDNumber;
        public int stackCount = 1;
        public IntVec3 Position;
        public Map Map;

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad) { }

        /// <summary>
        /// Only takes the thing off its map, whereas the game's Destroy also marks it destroyed and
        /// runs its comps' destroy hooks.
        /// </summary>
        public void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Map != null)
            {
                Map.things.Remove(this);
                Position.GetThingList(Map).Remove(this);
                Map = null;
            }
        }

        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref thingIDNumber, "id");
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            Scribe_Values.Look(ref Position.x, "x");
            Scribe_Values.Look(ref Position.z, "z");
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();

        public T TryGetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            foreach (ThingComp comp in comps) comp.PostSpawnSetup(respawningAfterLoad);
        }

        public IEnumerable<Gizmo> GetGizmos() => comps.SelectMany(c => c.CompGetGizmosExtra());

        public string GetInspectString() => string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => !string.IsNullOrEmpty(s)));

        public override void ExposeData()
        {
            base.ExposeData();
            foreach (ThingComp comp in comps) comp.PostExposeData();
        }
    }

    public class Building : ThingWithComps { }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void CompTick() { }
        public virtual void PostExposeData() { }
        public virtual string CompInspectStringExtra() => null;
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() => Enumerable.Empty<Gizmo>();
    }

    public static class ThingMaker
    {
        private static int nextID;

        // Makes the def's thingClass with a comp for each of its comps' properties
        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.thingIDNumber = ++nextID;
            if (thing is ThingWithComps withComps)
            {
                foreach (CompProperties props in def.comps)
                {
                    ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
            }
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map, bool respawningAfterLoad = false)
        {
            thing.Position = cell;
            thing.Map = map;
            map.things.Add(thing);
            // The thing is listed only in this one cell, whereas the game lists a thing bigger
            // than one cell in every cell it covers.
            cell.GetThingList(map).Add(thing);
            thing.SpawnSetup(map, respawningAfterLoad);
            return thing;
        }
    }

    public static class GenPlace
    {
        // Near: the closest standable cell holding no other item
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
        {
            foreach (IntVec3 c in map.AllCells.OrderBy(c => c.DistanceToSquared(center)))
            {
                if (c.Standable(map) && !c.GetThingList(map).Any(t => t.def.category == ThingCategory.Item))
                {
                    GenSpawn.Spawn(thing, c, map);
                    return true;
                }
            }
            return false;
        }
    }

    public struct AcceptanceReport
    {
        public bool Accepted;
        public string Reason;

        public AcceptanceReport(string reason)
        {
            Accepted = false;
            Reason = reason;
        }

        public static AcceptanceReport WasAccepted => new AcceptanceReport { Accepted = true };
    }

    public abstract class PlaceWorker
    {
        public virtual AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map, Thing thingToIgnore = null, Thing thing = null)
        {
            return AcceptanceReport.WasAccepted;
        }
    }
}

namespace RimWorld
{
    public class CompProperties_Power : CompProperties { }

    // On when built; a switch turns it off and on
    public class CompPowerTrader : ThingComp
    {
        /// <summary>
        /// Starts on and stays on with no power net behind it, whereas in the game it is on only
        /// while its net supplies enough power.
        /// </summary>
        public bool PowerOn { get; set; } = true;
    }

    public class CompProperties_Refuelable : CompProperties
    {
        public float fuelCapacity = 1f;
        // Fuel burnt per day
        public float fuelConsumptionRate = 1f;

        public CompProperties_Refuelable()
        {
            compClass = typeof(CompRefuelable);
        }
    }

    // Starts empty, as a new building does, and burns fuel every tick
    public class CompRefuelable : ThingComp
    {
        private float fuel;

        public CompProperties_Refuelable Props => (CompProperties_Refuelable)props;
        public bool HasFuel => fuel > 0f;

        public void Refuel(float amount) => fuel = Math.Min(fuel + amount, Props.fuelCapacity);

        /// <summary>
        /// Burns whatever the switch or power, whereas the game's comp can skip burning when the
        /// building is switched off, unpowered or set to burn only when used, as its properties
        /// say.
        /// </summary>
        public override void CompTick() => fuel = Math.Max(0f, fuel - Props.fuelConsumptionRate / 60000f);

        public override void PostExposeData() => Scribe_Values.Look(ref fuel, "fuel", 0f);
    }
}
