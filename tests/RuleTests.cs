/*
 * Checks the edge cases behind the feature tests: when the fish farm's timer pauses or resets, how
 * the inspect string splits days and hours, refusals from placement and the portal, ores on ground
 * with no standable cell, the hazard rules for roof, suit, oxygen tank, decompression and exempt
 * pawns, and a save whose grace values were stripped. Several tests change shared defs or world
 * data in place, such as a comp's properties, every tile's biome or the Ocean biome's defName,
 * before running the action under test.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OceanMod;
using RimWorld;
using Verse;
using Xunit;
using static Setup;

// The rules and error paths the jobs rest on
public class RuleTests
{
    [Fact]
    public void FishFarmPausesWithoutPowerOrFuelAndKeepsItsCount()
    {
        ThingWithComps farm = Farm(OceanMap());
        CompFishFarm comp = farm.TryGetComp<CompFishFarm>();
        Host.Tick(100);
        // With no fuel yet, 100 ticks leave the counter at the full 60000.
        Assert.Equal(60000, Field(comp, "ticksUntilProduction"));
        farm.TryGetComp<CompRefuelable>().Refuel(10f);
        Host.Tick(100);
        farm.TryGetComp<CompPowerTrader>().PowerOn = false;
        Host.Tick(100);
        // Only the 100 ticks with both fuel and power count, so 60000 - 100 = 59900; the unpowered
        // ticks neither count down nor reset the counter.
        Assert.Equal(59900, Field(comp, "ticksUntilProduction"));
    }

    [Fact]
    public void FishFarmWithoutProductResetsItsTimer()
    {
        Map map = OceanMap();
        ((CompProperties_FishFarm)Def("OceanFishFarm").comps[0]).producedThingDef = null;
        ThingWithComps farm = Farm(map);
        farm.TryGetComp<CompRefuelable>().Refuel(10f);
        Host.Tick(60000);
        // After a full interval the counter must be back at 60000 and no item may have spawned.
        Assert.Equal(60000, Field(farm.TryGetComp<CompFishFarm>(), "ticksUntilProduction"));
        Assert.DoesNotContain(map.things, t => t.def.category == ThingCategory.Item);
    }

    [Fact]
    public void InspectStringSplitsDaysAndHours()
    {
        Map map = OceanMap();
        ((CompProperties_FishFarm)Def("OceanFishFarm").comps[0]).productionIntervalDays = 1.25f;
        Assert.Equal("다음 생산까지: 1일 6시간", Farm(map).GetInspectString());
    }

    [Fact]
    public void PlacementIsRefusedOnAMapWithoutBiome()
    {
        Map map = OceanMap();
        // A map with no biome must be refused with the same message as a land map, not throw.
        map.Biome = null;
        Assert.Null(Farm(map));
        Assert.Equal("바다 바이옴에서만 건설할 수 있습니다.", Messages.sent.Last());
    }

    [Fact]
    public void PortalRefusesWithoutOceanTileOrOceanBiome()
    {
        Map map = OceanMap();
        var portal = (ThingWithComps)Host.Build(Def("OceanDeepSeaPortal"), new IntVec3(20, 0, 20), map);
        BiomeDef lake = DefDatabase<BiomeDef>.GetNamed("Lake");
        // With every tile set to Lake there is no ocean tile, so the portal must say that no
        // suitable tile was found.
        Find.WorldGrid.tiles.ForEach(t => t.biome = lake);
        ((Command_Action)portal.GetGizmos().Single()).Click();
        Assert.Equal("적합한 해양 타일을 찾을 수 없습니다.", Messages.sent.Last());

        // After the rename no biome is named Ocean, and the portal must report the missing biome
        // instead.
        DefDatabase<BiomeDef>.GetNamed("Ocean").defName = "Sea";
        ((Command_Action)portal.GetGizmos().Single()).Click();
        Assert.Equal("해저 바이옴을 찾을 수 없습니다.", Messages.sent.Last());
        // Neither refusal may move the camera.
        Assert.Null(CameraJumper.lastTarget);
    }

    [Fact]
    public void OresNeedAStandableCell()
    {
        Map map = OceanMap(60);
        TerrainDef deep = DefDatabase<TerrainDef>.GetNamed("OceanDeepWater");
        // With all things destroyed and every cell deep water there is no standable cell, so
        // running the OceanRocks step again must place nothing.
        map.things.ToList().ForEach(t => t.Destroy());
        foreach (IntVec3 c in map.AllCells) map.terrainGrid.SetTerrain(c, deep);
        DefDatabase<GenStepDef>.GetNamed("OceanRocks").genStep.Generate(map, default);
        Assert.Empty(map.things);
    }

    [Fact]
    public void RoofClearsAllButDecompressionAndRestartsExposure()
    {
        Map map = OceanMap();
        Pawn pawn = Pawn(map, 15);
        // Decompression sickness is added by hand to check that the roof leaves it alone while
        // clearing the others.
        pawn.health.AddHediff(HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamed("Ocean_Hediff_DecompressionSickness"), pawn));
        Host.Tick(120 * 26);
        Assert.NotNull(Ailment(pawn, "Ocean_Hediff_Suffocation"));
        map.roofGrid.SetRoof(pawn.Position, DefDatabase<RoofDef>.GetNamed("RoofRockThick"));
        // One check under the roof must strip every hazard except decompression sickness.
        Host.Tick(120);
        Assert.Equal(new[] { "Ocean_Hediff_DecompressionSickness" }, pawn.health.hediffSet.hediffs.Select(h => h.def.defName));

        map.roofGrid.SetRoof(pawn.Position, null);
        // The roof restarts the exposure count: 25 checks after it comes off bring no suffocation,
        // and the 26th brings it, as in J8.
        Host.Tick(120 * 25);
        Assert.Null(Ailment(pawn, "Ocean_Hediff_Suffocation"));
        Host.Tick(120);
        Assert.NotNull(Ailment(pawn, "Ocean_Hediff_Suffocation"));
    }

    [Fact]
    public void SuitBuffFollowsTheSuitWhichLowersPressure()
    {
        Map map = OceanMap();
        Pawn pawn = Pawn(map, 15, "Human", "OceanDivingSuit");
        Host.Tick(120);
        Assert.NotNull(Ailment(pawn, "Ocean_Hediff_DivingSuitBuff"));
        Apparel suit = pawn.apparel.WornApparel[0];
        pawn.apparel.WornApparel.Clear();
        Host.Tick(120);
        Assert.Null(Ailment(pawn, "Ocean_Hediff_DivingSuitBuff"));
        // The buff has gone with the suit; pressure is set by hand so that the next check shows
        // the suit's effect.
        Ailment(pawn, "Ocean_Hediff_WaterPressure").Severity = 0.35f;
        pawn.apparel.Wear(suit);
        Host.Tick(120);
        // One check with the suit back on must lower pressure by 0.01, from 0.35 to 0.34.
        Assert.Equal(0.34f, Ailment(pawn, "Ocean_Hediff_WaterPressure").Severity, 4);
    }

    [Fact]
    public void OxygenTankLowersSuffocationAndRestartsTheGracePeriod()
    {
        Map map = OceanMap();
        Pawn pawn = Pawn(map, 15);
        Host.Tick(120 * 26);
        Ailment(pawn, "Ocean_Hediff_Suffocation").Severity = 0.5f;
        pawn.apparel.Wear((Apparel)ThingMaker.MakeThing(Def("OceanOxygenTank")));
        Host.Tick(120);
        // One check with the tank on must lower suffocation by 0.02, from 0.5 to 0.48.
        Assert.Equal(0.48f, Ailment(pawn, "Ocean_Hediff_Suffocation").Severity, 4);
        pawn.apparel.WornApparel.Clear();
        Host.Tick(120 * 25);
        // Taking the tank off restarts the grace: 25 checks leave 0.48 unchanged, and the 26th
        // adds 0.008 to give 0.488.
        Assert.Equal(0.48f, Ailment(pawn, "Ocean_Hediff_Suffocation").Severity, 4);
        Host.Tick(120);
        Assert.Equal(0.488f, Ailment(pawn, "Ocean_Hediff_Suffocation").Severity, 4);
    }

    [Fact]
    public void DecompressionNeedsTheSuitAndPressureOver040()
    {
        Map map = OceanMap();
        Pawn bare = Pawn(map, 15);
        Pawn lowPressure = Pawn(map, 17, "Human", "OceanDivingSuit");
        Pawn diver = Pawn(map, 19, "Human", "OceanDivingSuit");
        Host.Tick(120);
        HediffDef pressure = DefDatabase<HediffDef>.GetNamed("Ocean_Hediff_WaterPressure");
        // Pressure is added by hand to the suited pawns, since the suit keeps them from gaining
        // it, as J8 shows.
        foreach (Pawn pawn in new[] { lowPressure, diver }) pawn.health.AddHediff(HediffMaker.MakeHediff(pressure, pawn));
        // Each pass resets the pressures and runs one 120-tick check, 200 times: the bare pawn
        // lacks the suit and the other suited pawn sits at exactly 0.40, not above it, so only the
        // diver may get sickness, and its pressure is left alone once sickness appears.
        for (int i = 0; i < 200; i++)
        {
            bare.health.hediffSet.GetFirstHediffOfDef(pressure).Severity = 0.9f;
            lowPressure.health.hediffSet.GetFirstHediffOfDef(pressure).Severity = 0.40f;
            if (Ailment(diver, "Ocean_Hediff_DecompressionSickness") == null) diver.health.hediffSet.GetFirstHediffOfDef(pressure).Severity = 0.9f;
            Host.Tick(120);
        }
        Assert.Null(Ailment(bare, "Ocean_Hediff_DecompressionSickness"));
        Assert.Null(Ailment(lowPressure, "Ocean_Hediff_DecompressionSickness"));
        Assert.InRange(Ailment(diver, "Ocean_Hediff_DecompressionSickness").Severity, 0.30f, 0.60f);
    }

    [Fact]
    public void HazardsLeaveDeadAnimalAndLandPawnsAlone()
    {
        Map map = OceanMap();
        Pawn dead = Pawn(map, 15);
        dead.Kill();
        Pawn animal = Pawn(map, 17, "Muffalo");
        Pawn onLand = Pawn(Host.MakeMap(FirstTile("TemperateForest"), 40), 15);
        Host.Tick(120 * 30);
        // 30 checks go past the 26 that bring suffocation, yet dead pawns, animals and pawns on a
        // land map must have no hediffs.
        Assert.All(new[] { dead, animal, onLand }, p => Assert.Empty(p.health.hediffSet.hediffs));
    }

    [Fact]
    public void GraceTimerLoadsAsOverWhenItsValuesAreMissing()
    {
        OceanMap();
        string path = Path.GetTempFileName();
        Host.SaveGame(path);
        XElement save = XElement.Load(path);
        // The OceanGameComponent's saved element is found by its Class attribute and emptied, so
        // on load its values are missing and the grace period must read as over.
        save.Elements("component").Single(e => (string)e.Attribute("Class") == typeof(OceanGameComponent).FullName).RemoveNodes();
        save.Save(path);
        Host.LoadGame(path);
        Assert.False(Current.Game.components.OfType<OceanGameComponent>().Single().IsGracePeriodActive());
    }
}
