// Plays the game's part once through the stand-in host: loads the mod and runs each of its jobs.
// Usage: dotnet run --project example [days] [mapSize] [tiles] [seed]
using System;
using System.Linq;
using System.Reflection;
using OceanMod;
using RimWorld;
using Verse;

int days = args.Length > 0 ? int.Parse(args[0]) : 1;
// The map side never drops below 40: an argument of 20 still gives 40x40 maps.
int size = Math.Max(40, args.Length > 1 ? int.Parse(args[1]) : 60);
int tiles = args.Length > 2 ? int.Parse(args[2]) : 500;
int seed = args.Length > 3 ? int.Parse(args[3]) : 1;

Console.WriteLine("== 1. Loading core data and the mod");
Host.LoadMod(typeof(OceanModInit).Assembly);

Console.WriteLine($"== 2. World of {tiles} tiles, seed {seed}");
Host.NewGame(tiles, seed);
var grid = Find.WorldGrid;
foreach (var g in grid.tiles.GroupBy(t => t.biome.defName)) Console.WriteLine($"{g.Key}: {g.Count()} tiles");

Console.WriteLine($"== 3. Maps of {size}x{size}");
// First throws if no tile came out as Ocean, or on the next line if every tile is water-covered.
int oceanTile = Enumerable.Range(0, grid.TilesCount).First(i => grid[i].biome.defName == "Ocean");
int landTile = Enumerable.Range(0, grid.TilesCount).First(i => !grid[i].WaterCovered);
// Made first, the ocean map gets uniqueID 0 and is saved and reloaded ahead of the land map, which
// step 8 relies on.
Map ocean = Host.MakeMap(oceanTile, size);
Map land = Host.MakeMap(landTile, size);
void PrintTerrain(string name, Map map)
{
    Console.WriteLine($"{name} terrain: " + string.Join(", ", map.AllCells.GroupBy(c => map.terrainGrid.TerrainAt(c).defName).Select(g => $"{g.Key} {g.Count()}")));
}
PrintTerrain($"Ocean map (tile {oceanTile})", ocean);
Console.WriteLine($"Ocean map roofed cells: {ocean.AllCells.Count(c => c.Roofed(ocean))}");
Console.WriteLine("Ocean map things: " + string.Join(", ", ocean.things.GroupBy(t => t.def.defName).Select(g => $"{g.Key} {g.Count()}")));
PrintTerrain($"Land map (tile {landTile})", land);

Console.WriteLine("== 4. Building");
IntVec3 middle = new IntVec3(size / 2, 0, size / 2);
// Build returns null when a place worker refuses, so the refuelling below assumes the ocean map
// accepts the farm.
var farm = (ThingWithComps)Host.Build(DefDatabase<ThingDef>.GetNamed("OceanFishFarm"), middle, ocean);
// Refuel is capped at the def's fuel capacity, and the stub burns fuelConsumptionRate per 60000
// ticks, which is one day of step 7's loop (24 x 2500).
farm.TryGetComp<CompRefuelable>().Refuel(10f);
var portal = (ThingWithComps)Host.Build(DefDatabase<ThingDef>.GetNamed("OceanDeepSeaPortal"), new IntVec3(size / 2 + 3, 0, size / 2), ocean);
Console.WriteLine($"Fish farm and portal built on the ocean map; fish farm on the land map: {Host.Build(farm.def, middle, land)?.ToString() ?? "refused"}");

Console.WriteLine("== 5. Pawns");
Pawn SpawnPawn(IntVec3 cell, params string[] apparel)
{
    var pawn = (Pawn)GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Human")), cell, ocean);
    foreach (string name in apparel) pawn.apparel.Wear((Apparel)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(name)));
    return pawn;
}
Pawn bare = SpawnPawn(new IntVec3(size / 2 - 3, 0, size / 2));
Pawn diver = SpawnPawn(new IntVec3(size / 2 - 3, 0, size / 2 + 2), "OceanDivingSuit", "OceanOxygenTank", "OceanDivingHelmet");
Pawn sheltered = SpawnPawn(new IntVec3(size / 2 - 3, 0, size / 2 - 2));
ocean.roofGrid.SetRoof(sheltered.Position, DefDatabase<RoofDef>.GetNamed("RoofRockThick"));

Console.WriteLine("== 6. Portal");
// First throws if no comp gives a gizmo, and the cast throws if the first gizmo is not a
// Command_Action.
var button = (Command_Action)portal.GetGizmos().First();
button.Click();
Console.WriteLine($"Camera went to tile {CameraJumper.lastTarget?.Tile}");
portal.TryGetComp<CompPowerTrader>().PowerOn = false;
// GetGizmos asks the comps again, so the reason shown follows the power switched off on the line
// above.
Console.WriteLine($"With power off: {((Command_Action)portal.GetGizmos().First()).disabledReason}");

Console.WriteLine($"== 7. {days} day(s) of ticks");
// After LoadGame replaces Current.Game this still points at the old component, so step 8 looks it
// up again.
var grace = Current.Game.components.OfType<OceanGameComponent>().First();
for (int day = 1; day <= days; day++)
{
    for (int hour = 0; hour < 24; hour++) Host.Tick(2500);
    Console.WriteLine($"Day {day}: {farm.GetInspectString()}; grace period active: {grace.IsGracePeriodActive()}");
    foreach (var (name, pawn) in new[] { ("bare", bare), ("diver", diver), ("sheltered", sheltered) })
    {
        Console.WriteLine($"  {name}: " + string.Join(", ", pawn.health.hediffSet.hediffs.Select(h => $"{h.def.label} {h.Severity:0.000}")));
    }
}

Console.WriteLine("== 8. Save and load");
string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ocean-example.xml");
// With one day, the save is made at tick 61000.
Host.Tick(1000);
Host.SaveGame(path);
// The loaded game has new maps and things, while farm, portal, the pawns and grace keep pointing
// at the objects from before the save.
Host.LoadGame(path);
// A name that is not a private instance field makes GetField return null, and GetValue then
// throws.
object Field(object owner, string name) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
var loadedFarm = Find.Maps[0].things.OfType<ThingWithComps>().First(t => t.def.defName == "OceanFishFarm");
Console.WriteLine($"Saved to {path}; after loading: {loadedFarm.GetInspectString()}, map age {Field(Find.Maps[0].components.OfType<OceanHazardMapComponent>().First(), "mapAgeTicks")}, grace timer {Field(Current.Game.components.OfType<OceanGameComponent>().First(), "gracePeriodTicks")}");
