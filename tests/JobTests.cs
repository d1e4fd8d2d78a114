/*
 * Runs the mod through the Setup helpers and Host with one Fact per feature: startup def changes,
 * world biome choice, ocean map terrain and ores, building and running the fish farm, the deep-sea
 * portal, pawn hazards, the grace period, and save and load. Most tests start with OceanMap, which
 * loads the mod, starts a 200-tile game and makes a map on the first ocean tile. Results are read
 * back from static state such as Log.lines, Messages.sent, CameraJumper.lastTarget and the
 * DefDatabase, so the tests must not run side by side.
 */
using System.IO;
using System.Linq;
using OceanMod;
using RimWorld;
using Verse;
using Xunit;
using static Setup;

// One test for each job of the mod
public class JobTests
{
    [Fact]
    public void J1_StartUpAppendsOceanGenStepsOnce()
    {
        Host.LoadMod(typeof(OceanModInit).Assembly);
        var steps = DefDatabase<MapGeneratorDef>.GetNamed("Base_Player").genSteps.Select(s => s.defName).ToList();
        // The two ocean steps must come last in Base_Player's list, and comparing the count with
        // the Distinct count catches a step that was added twice.
        Assert.Equal(new[] { "OceanTerrain", "OceanRocks" }, steps.Skip(steps.Count - 2));
        Assert.Equal(steps.Count, steps.Distinct().Count());
        Assert.Contains("Message: [OceanMod] Ocean Biome mod loaded successfully.", Log.lines);
        // Any Warning or Error line written during this load fails the test.
        Assert.DoesNotContain(Log.lines, l => !l.StartsWith("Message"));
        Assert.NotNull(Def("OceanDeepSeaPortal").uiIcon);

        // Without the core data there is no Base_Player def to extend, and the test expects a
        // warning in the log, not an exception.
        Host.LoadMod(typeof(OceanModInit).Assembly, withCore: false);
        Assert.Contains("Warning: [OceanMod] Could not find Base_Player MapGeneratorDef.", Log.lines);
    }

    [Fact]
    public void J2_WorldGivesOceanToDeepWaterTiles()
    {
        OceanMap();
        // A tile must have the Ocean biome exactly when it is water covered and below -500, e.g.
        // elevation -600 gives Ocean and -300 does not.
        Assert.All(Find.WorldGrid.tiles, t => Assert.Equal(t.WaterCovered && t.elevation < -500f, t.biome.defName == "Ocean"));
        // At least one tile must stay non-ocean, which the land maps in other tests need.
        Assert.Contains(Find.WorldGrid.tiles, t => t.biome.defName != "Ocean");
    }

    [Fact]
    public void J3_OceanMapHasWaterBandsAndSandWithoutRockOrRoofs()
    {
        Map map = OceanMap();
        foreach (IntVec3 c in map.AllCells)
        {
            // This is the distance to the nearest edge of the 40-cell map: cell (3, 20) gives 3
            // and must be deep water, (8, 20) gives 8 and must be shallow, and (20, 20) gives 19
            // and must be sand or gravel.
            int edge = new[] { c.x, c.z, 39 - c.x, 39 - c.z }.Min();
            string terrain = map.terrainGrid.TerrainAt(c).defName;
            if (edge < 6) Assert.Equal("OceanDeepWater", terrain);
            else if (edge < 12) Assert.Equal("OceanShallowWater", terrain);
            else Assert.Contains(terrain, new[] { "OceanSandFloor", "OceanGravel" });
            Assert.False(c.Roofed(map));
        }
        int gravel = map.AllCells.Count(c => map.terrainGrid.TerrainAt(c).defName == "OceanGravel");
        // Gravel must appear but stay sparse, between 10 and 50 of the 256 inner cells whose edge
        // distance is 12 or more.
        Assert.InRange(gravel, 10, 50);
        Assert.DoesNotContain(map.things, t => t.def.defName == "Granite");

        // A forest map is the control: it keeps plain soil and roofed Granite, so the ocean checks
        // above cannot pass just because generation produced nothing.
        Map land = Host.MakeMap(FirstTile("TemperateForest"), 40);
        Assert.All(land.AllCells, c => Assert.Equal("Soil", land.terrainGrid.TerrainAt(c).defName));
        Assert.Contains(land.things, t => t.def.defName == "Granite" && t.Position.Roofed(land));
    }

    [Fact]
    public void J4_OresStandInClustersAwayFromTheEdges()
    {
        Map map = OceanMap(60);
        foreach (string ore in new[] { "MineableCoralOre", "MineablePearlOre", "MineableSeaCrystal" })
        {
            var placed = map.things.Where(t => t.def.defName == ore).ToList();
            Assert.NotEmpty(placed);
            // Each ore must lie at least 18 cells from every edge of the 60-cell map, so a cell at
            // (17, 30) would fail.
            Assert.All(placed, t => Assert.InRange(new[] { t.Position.x, t.Position.z, 59 - t.Position.x, 59 - t.Position.z }.Min(), 18, 59));
            Assert.All(placed, t => Assert.Contains(map.terrainGrid.TerrainAt(t.Position).defName, new[] { "OceanSandFloor", "OceanGravel" }));
        }
    }

    [Fact]
    public void J5_FishFarmIsBuiltOnlyOnTheOcean()
    {
        Map map = OceanMap();
        Assert.NotNull(Farm(map));
        // On a forest map the build must return null and post the refusal message.
        Assert.Null(Farm(Host.MakeMap(FirstTile("TemperateForest"), 40)));
        Assert.Equal("바다 바이옴에서만 건설할 수 있습니다.", Messages.sent.Last());
    }

    [Fact]
    public void J6_FishFarmDropsFishEveryInterval()
    {
        ThingWithComps farm = Farm(OceanMap());
        farm.TryGetComp<CompRefuelable>().Refuel(10f);
        // A fresh fueled farm shows one whole day; after 2500 ticks, one in-game hour, it shows 0
        // days 23 hours.
        Assert.Equal("다음 생산까지: 1일 0시간", farm.GetInspectString());
        Host.Tick(2500);
        Assert.Equal("다음 생산까지: 0일 23시간", farm.GetInspectString());
        // 2500 + 57499 = 59999 ticks, one short of the 60000-tick day, so no fish may exist yet;
        // the next tick must drop a stack of 20.
        Host.Tick(57499);
        Assert.DoesNotContain(farm.Map.things, t => t.def.defName == "OceanRawFish");
        Host.Tick(1);
        Thing fish = farm.Map.things.Single(t => t.def.defName == "OceanRawFish");
        Assert.Equal(20, fish.stackCount);
        // A squared distance of 1 or 2 means the fish lies on one of the eight cells next to the
        // farm.
        Assert.InRange(fish.Position.DistanceToSquared(farm.Position), 1, 2);
        Assert.Equal("양식장에서 생선이 생산되었습니다!", Messages.sent.Last());
    }

    [Fact]
    public void J7_PortalPansToTheFirstOceanTile()
    {
        Map map = OceanMap();
        var portal = (ThingWithComps)Host.Build(Def("OceanDeepSeaPortal"), new IntVec3(20, 0, 20), map);
        var button = (Command_Action)portal.GetGizmos().Single();
        Assert.Equal("심해 탐험", button.defaultLabel);
        button.Click();
        // FirstTile gives the lowest tile index with the Ocean biome, and the camera target must
        // be exactly that tile.
        Assert.Equal(FirstTile("Ocean"), CameraJumper.lastTarget.Value.Tile.tileId);
        Assert.StartsWith("심해 포탈이 활성화되었습니다!", Messages.sent.Last());

        // With power off the portal still offers its one button, but disabled and carrying the
        // reason text.
        portal.TryGetComp<CompPowerTrader>().PowerOn = false;
        button = (Command_Action)portal.GetGizmos().Single();
        Assert.True(button.disabled);
        Assert.Equal("전력이 필요합니다.", button.disabledReason);
    }

    [Fact]
    public void J8_HazardsFollowRoofAndGear()
    {
        Map map = OceanMap();
        Pawn bare = Pawn(map, 15);
        Pawn diver = Pawn(map, 17, "Human", "OceanDivingSuit", "OceanDivingHelmet");
        Pawn sheltered = Pawn(map, 19);
        map.roofGrid.SetRoof(sheltered.Position, DefDatabase<RoofDef>.GetNamed("RoofRockThick"));
        // 120 * 26 = 3120 ticks, which is 26 hazard checks of 120 ticks each.
        Host.Tick(120 * 26);

        Assert.Equal(0.5f, Ailment(bare, "Ocean_Hediff_Underwater").Severity);
        // Pressure must start at 0.010 and gain 0.003 on each of the other 25 checks, giving
        // 0.085, while suffocation appears only at the 26th check, at 0.010.
        Assert.Equal(0.010f + 25 * 0.003f, Ailment(bare, "Ocean_Hediff_WaterPressure").Severity, 4);
        Assert.Equal(0.010f, Ailment(bare, "Ocean_Hediff_Suffocation").Severity, 4);
        // The suited diver must have only Underwater and the suit buff, in this order, with no
        // pressure or suffocation.
        Assert.Equal(new[] { "Ocean_Hediff_Underwater", "Ocean_Hediff_DivingSuitBuff" }, diver.health.hediffSet.hediffs.Select(h => h.def.defName));
        Assert.Empty(sheltered.health.hediffSet.hediffs);
    }

    [Fact]
    public void J9_GracePeriodLasts15000Ticks()
    {
        OceanMap();
        var grace = Current.Game.components.OfType<OceanGameComponent>().Single();
        // After 14999 ticks the 15000-tick grace is still on; the 15000th tick ends it.
        Host.Tick(14999);
        Assert.True(grace.IsGracePeriodActive());
        Host.Tick(1);
        Assert.False(grace.IsGracePeriodActive());
    }

    [Fact]
    public void J10_SaveAndLoadCarryOnTheTimers()
    {
        ThingWithComps farm = Farm(OceanMap());
        farm.TryGetComp<CompRefuelable>().Refuel(10f);
        Host.Tick(1000);
        string path = Path.GetTempFileName();
        Host.SaveGame(path);
        Host.LoadGame(path);

        // The load replaces the game, so the map and farm are looked up again instead of reusing
        // the old references.
        Map map = Find.Maps.Single();
        farm = map.things.OfType<ThingWithComps>().Single(t => t.def.defName == "OceanFishFarm");
        // After 1000 ticks the restored timers must read 60000 - 1000 = 59000 for the farm, 1000
        // for the map age and 15000 - 1000 = 14000 for the grace period.
        Assert.Equal(59000, Field(farm.TryGetComp<CompFishFarm>(), "ticksUntilProduction"));
        Assert.Equal(1000, Field(map.components.OfType<OceanHazardMapComponent>().Single(), "mapAgeTicks"));
        Assert.Equal(14000, Field(Current.Game.components.OfType<OceanGameComponent>().Single(), "gracePeriodTicks"));
        // Ticking the remaining 59000 shows that the loaded farm keeps producing.
        Host.Tick(59000);
        Assert.Contains(map.things, t => t.def.defName == "OceanRawFish");
    }
}
