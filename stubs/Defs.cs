// Plain stand-in for the RimWorld game, not the game: defs and the def database.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string description;
    }

    // Every loaded def, of every type, in load order
    public static class DefDatabase<T> where T : Def
    {
        /// <summary>
        /// Every type filters one shared list, so a def also appears in the database of each base
        /// type it derives from; the game keeps a separate list for each def type.
        /// </summary>
        public static IEnumerable<T> AllDefs => Host.defs.OfType<T>();

        public static void Add(T def) => Host.defs.Add(def);

        public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);

        public static T GetNamed(string defName)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null) Log.Error($"Could not find {typeof(T).Name} named {defName}");
            return def;
        }
    }

    public enum ThingCategory { None, Item, Building, Pawn }
    public enum Traversability { Standable, PassThroughOnly, Impassable }
    public enum Intelligence { Animal, ToolUser, Humanlike }

    public class BuildableDef : Def
    {
        public Traversability passability;
        public GraphicData graphicData;
        public List<Type> placeWorkers = new List<Type>();
        public Texture2D uiIcon;
    }

    public class ThingDef : BuildableDef
    {
        public Type thingClass = typeof(Thing);
        public ThingCategory category;
        public BuildingProperties building;
        public bool mineable;
        public int stackLimit = 1;
        public List<CompProperties> comps = new List<CompProperties>();
        public RaceProperties race;
    }

    public class TerrainDef : BuildableDef { }
    public class HediffDef : Def { }
    public class RoofDef : Def { }

    public class GenStepDef : Def
    {
        public GenStep genStep;
        public float order;
    }

    public class MapGeneratorDef : Def
    {
        public List<GenStepDef> genSteps;
    }

    public class GraphicData
    {
        public string texPath;
    }

    public class BuildingProperties { }

    public class RaceProperties
    {
        public Intelligence intelligence;
        public bool Humanlike => intelligence == Intelligence.Humanlike;
    }
}

namespace RimWorld
{
    public class BiomeDef : Def
    {
        public Type workerClass;
        private BiomeWorker worker;
        public BiomeWorker Worker => worker ??= (BiomeWorker)Activator.CreateInstance(workerClass);
    }

    public class MessageTypeDef : Def { }

    // Filled by name after loading, as the game fills its DefOf classes
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef PositiveEvent;
        public static MessageTypeDef RejectInput;
    }
}
