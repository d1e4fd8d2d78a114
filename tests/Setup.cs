using System.Linq;
using System.Reflection;
using OceanMod;
using RimWorld;
using Verse;
using Xunit;

// The host's state is static, as the game's is, so every test runs in one collection
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the stand-in's core data and the mod's Defs, as the game does, and drives the game from there
internal static class Setup
{
    public static Map OceanMap(int size = 40)
    {
        Host.LoadMod(typeof(OceanModInit).Assembly);
        Host.NewGame(200, 1);
        return Host.MakeMap(FirstTile("Ocean"), size);
    }

    public static int FirstTile(string biome) => Enumerable.Range(0, Find.WorldGrid.TilesCount).First(i => Find.WorldGrid[i].biome.defName == biome);

    public static ThingDef Def(string defName) => DefDatabase<ThingDef>.GetNamed(defName);

    public static ThingWithComps Farm(Map map) => (ThingWithComps)Host.Build(Def("OceanFishFarm"), new IntVec3(20, 0, 20), map);

    public static Pawn Pawn(Map map, int x, string race = "Human", params string[] apparel)
    {
        Pawn pawn = (Pawn)GenSpawn.Spawn(ThingMaker.MakeThing(Def(race)), new IntVec3(x, 0, 15), map);
        foreach (string name in apparel) pawn.apparel.Wear((Apparel)ThingMaker.MakeThing(Def(name)));
        return pawn;
    }

    public static Hediff Ailment(Pawn pawn, string defName) => pawn.health.hediffSet.GetFirstHediffOfDef(DefDatabase<HediffDef>.GetNamed(defName));

    public static object Field(object owner, string name) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
}
