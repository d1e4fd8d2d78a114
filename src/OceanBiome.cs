/*
 * Implements an ocean biome on top of RimWorld extension points. A building comp counts down ticks
 * and drops a stack of fish, while a placement rule and a world-tile scorer are keyed to the
 * biome. Two map generation steps repaint terrain and scatter ore clusters, and they only run
 * because a startup class appends them to the player map generator; each step checks the map's
 * biome name itself. A portal button searches the world grid for an ocean tile by reflection and
 * pans the camera there. A map component, every 120 ticks, applies or clears ocean ailments on
 * humanlike pawns by roof cover and worn gear, and a game component counts down a separate grace
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace OceanMod
{
    // ─────────────────────────────────────────────
    // Fish Farm Component
    // ─────────────────────────────────────────────
    public class CompProperties_FishFarm : CompProperties
    {
        /// <summary>
        /// A null def disables output: the comp still counts down and resets its timer, but
        /// ProduceFish returns before making anything.
        /// </summary>
        public ThingDef producedThingDef;
        /// <summary>
        /// Converted to ticks at 60000 ticks per day, so the default 1 gives a 60000-tick cycle and
        /// 0.5 gives 30000; the int cast truncates any fractional tick.
        /// </summary>
        public float productionIntervalDays = 1f;
        /// <summary>
        /// Assigned directly as the stack count of the one thing made per cycle.
        /// </summary>
        public int productionCount = 20;

        public CompProperties_FishFarm()
        {
            // Ties these properties to CompFishFarm, so a def listing this properties class gets
            // that comp attached.
            compClass = typeof(CompFishFarm);
        }
    }

    public class CompFishFarm : ThingComp
    {
        /// <summary>
        /// Remaining ticks in the current cycle; it is saved with the game and decremented only on
        /// ticks where the power and fuel checks pass.
        /// </summary>
        private int ticksUntilProduction;

        public CompProperties_FishFarm Props => (CompProperties_FishFarm)props;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            // On a fresh spawn the timer starts at a full interval; on load it keeps the value
            // restored by PostExposeData.
            if (!respawningAfterLoad)
            {
                ticksUntilProduction = (int)(Props.productionIntervalDays * 60000);
            }
        }

        public override void CompTick()
        {
            base.CompTick();

            // 전력 체크
            CompPowerTrader power = parent.TryGetComp<CompPowerTrader>();
            // A missing power comp counts as powered; only an existing comp that is off pauses the
            // countdown, which keeps its value rather than resetting.
            if (power != null && !power.PowerOn)
                return;

            // 냉각수 체크 (연료로 대체)
            CompRefuelable fuel = parent.TryGetComp<CompRefuelable>();
            // Same rule for fuel: with no refuelable comp there is no fuel requirement, and an
            // empty tank pauses the countdown.
            if (fuel != null && !fuel.HasFuel)
                return;

            ticksUntilProduction--;
            // The timer is reset before producing, so a null def still starts a new cycle.
            // Example: with a 1-day interval, the counter reaches 0 after 60000 counted ticks,
            // goes back to 60000, then 20 fish are placed.
            if (ticksUntilProduction <= 0)
            {
                ticksUntilProduction = (int)(Props.productionIntervalDays * 60000);
                ProduceFish();
            }
        }

        private void ProduceFish()
        {
            if (Props.producedThingDef == null) return;

            Thing fish = ThingMaker.MakeThing(Props.producedThingDef);
            fish.stackCount = Props.productionCount;

            // Near mode places the stack on or around the farm's own cell.
            GenPlace.TryPlaceThing(fish, parent.Position, parent.Map, ThingPlaceMode.Near);
            
            if (parent.Map != null)
            {
                Messages.Message(
                    "양식장에서 생선이 생산되었습니다!",
                    parent, MessageTypeDefOf.PositiveEvent, true);
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            // The default of 60000, one day, applies when the saved value is absent, regardless of
            // productionIntervalDays.
            Scribe_Values.Look(ref ticksUntilProduction, "ticksUntilProduction", 60000);
        }

        public override string CompInspectStringExtra()
        {
            // Integer division splits the remaining ticks into days of 60000 and hours of 2500,
            // dropping leftover minutes. Example: 75000 ticks gives 1 day and 15000 / 2500 = 6
            // hours.
            int days = ticksUntilProduction / 60000;
            int hours = (ticksUntilProduction % 60000) / 2500;
            return $"다음 생산까지: {days}일 {hours}시간";
        }
    }

    // ─────────────────────────────────────────────
    // PlaceWorker - Ocean Only
    // ─────────────────────────────────────────────
    public class PlaceWorker_OceanOnly : PlaceWorker
    {
        public override AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map, Thing thingToIgnore = null, Thing thing = null)
        {
            // Accepts every cell when the map's biome def is named Ocean; location, rotation and
            // def are not inspected, and a null biome is rejected with the message.
            if (map.Biome != null && map.Biome.defName == "Ocean")
            {
                return AcceptanceReport.WasAccepted;
            }
            return new AcceptanceReport("바다 바이옴에서만 건설할 수 있습니다.");
        }
    }

    // ─────────────────────────────────────────────
    // GenSteps - Ocean Terrain & Rocks
    // ─────────────────────────────────────────────
    // 가장자리 가까이는 물, 안쪽은 모래/자갈을 배치함
    public class GenStep_OceanTerrain : GenStep
    {
        /// <summary>
        /// Mixed into the map seed for this step; kept distinct from the rocks step's value.
        /// </summary>
        public override int SeedPart => 827394621; // 고유 시드값

        public override void Generate(Map map, GenStepParams parms)
        {
            // Both ocean steps are appended to the generic player map generator, so this
            // biome-name check is what leaves other maps untouched.
            if (map.Biome == null || map.Biome.defName != "Ocean") return;

            TerrainDef sandDef = DefDatabase<TerrainDef>.GetNamedSilentFail("OceanSandFloor");
            TerrainDef gravelDef = DefDatabase<TerrainDef>.GetNamedSilentFail("OceanGravel");
            TerrainDef deepDef = DefDatabase<TerrainDef>.GetNamedSilentFail("OceanDeepWater");
            TerrainDef shallowDef = DefDatabase<TerrainDef>.GetNamedSilentFail("OceanShallowWater");

            // Sand is the fallback terrain, so without it the step does nothing; the other three
            // defs are optional and their bands are skipped when missing.
            if (sandDef == null) return;

            // Seeded by the map's unique ID rather than the step seed, so the gravel scatter
            // depends only on that ID.
            System.Random rand = new System.Random(map.uniqueID);
            IntVec3 sz = map.Size;

            // 모든 기존 자연물/바위/암석 파괴
            var thingsToRemove = new List<Thing>();
            // Collects first and destroys afterward, so the per-cell thing lists are not changed
            // while they are being walked.
            foreach (var cell in map.AllCells)
            {
                var things = cell.GetThingList(map);
                for (int i = things.Count - 1; i >= 0; i--)
                {
                    var t = things[i];
                    // Removes anything that is a building, has building properties, is mineable,
                    // or has a def name containing one of these substrings, which clears natural
                    // rock and any other structures present at this stage.
                    if (t.def.category == ThingCategory.Building ||
                        t.def.building != null ||
                        t.def.mineable ||
                        t.def.defName.Contains("Wall") ||
                        t.def.defName.Contains("Rock") ||
                        t.def.defName.Contains("Granite") ||
                        t.def.defName.Contains("Limestone") ||
                        t.def.defName.Contains("Marble") ||
                        t.def.defName.Contains("Sandstone") ||
                        t.def.defName.Contains("Slate"))
                    {
                        thingsToRemove.Add(t);
                    }
                }
            }
            foreach (var t in thingsToRemove)
            {
                // Each destroy failure is swallowed, so one bad thing does not stop the rest.
                try { t.Destroy(DestroyMode.Vanish); } catch { }
            }

            // 지형 생성 - 가장자리에 가까운 곳은 물, 안쪽은 기본 모래
            for (int x = 0; x < sz.x; x++)
            {
                for (int z = 0; z < sz.z; z++)
                {
                    IntVec3 c = new IntVec3(x, 0, z);
                    // 가장자리로부터 거리 계산
                    float distToEdge = Math.Min(Math.Min(x, sz.x - 1 - x), Math.Min(z, sz.z - 1 - z));
                    
                    TerrainDef selected;

                    // Bands: distance 0–5 is deep, 6–11 is shallow, and the interior is about 10%
                    // gravel, otherwise sand. If the deep def is missing, the first band falls
                    // through to shallow; if both are missing, edge cells get gravel or sand.
                    if (distToEdge < 6 && deepDef != null)
                    {
                        selected = deepDef;
                    }
                    else if (distToEdge < 12 && shallowDef != null)
                    {
                        selected = shallowDef;
                    }
                    else if (gravelDef != null && rand.NextDouble() < 0.1)
                    {
                        selected = gravelDef;
                    }
                    else
                    {
                        selected = sandDef;
                    }

                    if (selected != null)
                    {
                        // Every cell is then unroofed, which matters because the hazard component
                        // treats unroofed cells as outdoors.
                        map.terrainGrid.SetTerrain(c, selected);
                    }

                    // 지붕 완전 제거
                    map.roofGrid.SetRoof(c, null);
                }
            }
        }
    }

    public class GenStep_OceanRocks : GenStep
    {
        public override int SeedPart => 827394622;

        public override void Generate(Map map, GenStepParams parms)
        {
            if (map.Biome == null || map.Biome.defName != "Ocean") return;

            // Offset by one from the terrain step's seed, so the ore layout does not reuse the
            // terrain step's random sequence.
            System.Random rand = new System.Random(map.uniqueID + 1);

            // Rates are fractions of map area that set the number of cluster centers, not the
            // number of ore cells.
            var ores = new (string defName, float rate)[]
            {
                ("MineableCoralOre",    0.006f),
                ("MineablePearlOre",    0.002f),
                ("MineableSeaCrystal",  0.0015f)
            };

            foreach (var (name, rate) in ores)
            {
                ThingDef ore = DefDatabase<ThingDef>.GetNamedSilentFail(name);
                if (ore == null) continue;

                // Example: a 250x250 map has 62500 cells, so coral gets 375 centers, pearl 125,
                // and crystal 93 after truncating 93.75.
                int clusterCount = (int)(map.Size.x * map.Size.z * rate);
                // Each center makes this many placement attempts: 5 for coral and 3 for the other
                // ores.
                int attemptsPerCluster = name == "MineableCoralOre" ? 5 : 3;

                for (int i = 0; i < clusterCount; i++)
                {
                    // Centers stay at least 20 cells from each edge, since the upper bound is
                    // exclusive; this range needs each map axis to be at least 40 cells.
                    int baseX = rand.Next(20, map.Size.x - 20);
                    int baseZ = rand.Next(20, map.Size.z - 20);

                    for (int p = 0; p < attemptsPerCluster; p++)
                    {
                        // Offsets range from -2 to 2, so a cluster fits in a 5x5 square; attempts
                        // that land on the same cell are skipped by the existing-ore check.
                        int x = baseX + rand.Next(-2, 3);
                        int z = baseZ + rand.Next(-2, 3);
                        if (x < 1 || x >= map.Size.x - 1 || z < 1 || z >= map.Size.z - 1) continue;

                        IntVec3 cell = new IntVec3(x, 0, z);
                        // Requires a standable cell that has no ore of this def on it yet.
                        if (cell.Standable(map) && cell.GetFirstThing(map, ore) == null)
                        {
                            // Spawn failures are swallowed, so one failed placement does not end
                            // generation.
                            try
                            {
                                Thing t = ThingMaker.MakeThing(ore);
                                GenSpawn.Spawn(t, cell, map);
                            }
                            catch { }
                        }
                    }
                }
            }
        }
    }

    // ─────────────────────────────────────────────
    // BiomeWorker - Ocean Floor
    // ─────────────────────────────────────────────
    public class BiomeWorker_OceanFloor : BiomeWorker
    {
        public override float GetScore(BiomeDef biome, RimWorld.Planet.Tile tile, RimWorld.Planet.PlanetTile planetTile)
        {
            // Returns 25 for water-covered tiles below elevation -500 and -100 otherwise. Example:
            // water at -600 scores 25, while water at -400 scores -100.
            if (tile.WaterCovered && tile.elevation < -500f)
            {
                return 25f;
            }
            return -100f;
        }
    }

    // ─────────────────────────────────────────────
    // Ocean Portal Component
    // ─────────────────────────────────────────────
    public class CompProperties_OceanPortal : CompProperties
    {
        public CompProperties_OceanPortal()
        {
            // Ties these properties to CompOceanPortal.
            compClass = typeof(CompOceanPortal);
        }
    }

    public class CompOceanPortal : ThingComp
    {
        public CompProperties_OceanPortal Props => (CompProperties_OceanPortal)props;

        /// <summary>
        /// Yields one button each time gizmos are gathered. It is disabled with a reason when an
        /// existing power comp is off; a building with no power comp gets an enabled button.
        /// </summary>
        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            Command_Action command = new Command_Action();
            command.defaultLabel = "심해 탐험";
            command.defaultDesc = "심해 포탈을 활성화하여 해저 바이옴으로 이동합니다.";
            // Reuses the parent building's UI icon as the button icon.
            command.icon = parent.def.uiIcon;
            command.action = delegate
            {
                ActivatePortal();
            };

            CompPowerTrader power = parent.TryGetComp<CompPowerTrader>();
            if (power != null && !power.PowerOn)
            {
                command.Disable("전력이 필요합니다.");
            }

            yield return command;
        }

        /// <summary>
        /// Finds the first tile whose biome is named Ocean, writes that biome to it, reports, and
        /// pans the world camera to it; any exception is logged and shown as a failure message.
        /// </summary>
        private void ActivatePortal()
        {
            try
            {
                // The def lookup serves both as a presence check and as the value passed to
                // SetTileBiome.
                BiomeDef oceanBiome = DefDatabase<BiomeDef>.GetNamedSilentFail("Ocean");
                if (oceanBiome == null)
                {
                    Messages.Message("해저 바이옴을 찾을 수 없습니다.", MessageTypeDefOf.RejectInput, false);
                    return;
                }

                // 해양 타일 찾기
                int oceanTileId = FindOceanTile();
                // FindOceanTile returns -1 when nothing matches. Because it returns a tile already
                // reported as Ocean, the SetTileBiome call that follows writes the same biome it
                // read.
                if (oceanTileId < 0)
                {
                    Messages.Message("적합한 해양 타일을 찾을 수 없습니다.", MessageTypeDefOf.RejectInput, false);
                    return;
                }

                // 타일 바이옴 설정
                SetTileBiome(oceanTileId, oceanBiome);

                Messages.Message(
                    "심해 포탈이 활성화되었습니다! 월드맵에서 해저 타일을 찾아 정착하세요.",
                    MessageTypeDefOf.PositiveEvent, false);
                
                // The int tile index is cast to the planet tile type to build a world target; Pan
                // mode moves the camera over rather than jumping.
                CameraJumper.TryJumpAndSelect(new RimWorld.Planet.GlobalTargetInfo((RimWorld.Planet.PlanetTile)oceanTileId), CameraJumper.MovementMode.Pan);
            }
            catch (Exception ex)
            {
                Log.Error("[OceanMod] Error activating portal: " + ex);
                Messages.Message("포탈 활성화 중 오류가 발생했습니다.", MessageTypeDefOf.RejectInput, false);
            }
        }

        /// <summary>
        /// Tries a public instance field named biome first, then a writable property of that name.
        /// If neither exists, nothing changes and nothing is logged; exceptions become a warning.
        /// </summary>
        private void SetTileBiome(int tileId, BiomeDef biome)
        {
            try
            {
                RimWorld.Planet.SurfaceTile tile = Find.WorldGrid[tileId];
                // The runtime type is used, so members declared on the concrete tile type are
                // found.
                System.Type tileType = tile.GetType();
                
                // biome 필드로 시도
                System.Reflection.FieldInfo biomeField = tileType.GetField("biome", 
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                
                if (biomeField != null)
                {
                    biomeField.SetValue(tile, biome);
                    return;
                }
                
                // 또는 Biome 속성으로 시도
                System.Reflection.PropertyInfo biomeProp = tileType.GetProperty("biome", 
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                
                if (biomeProp != null && biomeProp.CanWrite)
                {
                    biomeProp.SetValue(tile, biome);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[OceanMod] Could not set tile biome: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors SetTileBiome's lookup order. Returns null when neither member exists, when the
        /// value is not a BiomeDef, or when reflection throws.
        /// </summary>
        private BiomeDef GetTileBiome(int tileId)
        {
            try
            {
                RimWorld.Planet.SurfaceTile tile = Find.WorldGrid[tileId];
                System.Type tileType = tile.GetType();
                
                System.Reflection.FieldInfo biomeField = tileType.GetField("biome", 
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                
                if (biomeField != null)
                {
                    return biomeField.GetValue(tile) as BiomeDef;
                }
                
                System.Reflection.PropertyInfo biomeProp = tileType.GetProperty("biome", 
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    
                if (biomeProp != null)
                {
                    return biomeProp.GetValue(tile) as BiomeDef;
                }
            }
            catch { }
            
            return null;
        }

        /// <summary>
        /// Linear scan from index 0 that returns the first Ocean tile, so repeated activations find
        /// the same tile; -1 means none was found or the scan threw.
        /// </summary>
        private int FindOceanTile()
        {
            try
            {
                var worldGrid = Find.WorldGrid;
                int tileCount = worldGrid.TilesCount;
                
                // 해양 타일 찾기
                for (int i = 0; i < tileCount; i++)
                {
                    BiomeDef tileBiome = GetTileBiome(i);
                    if (tileBiome != null && tileBiome.defName == "Ocean")
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[OceanMod] Error finding ocean tile: " + ex.Message);
            }
            return -1;
        }
    }

    // ─────────────────────────────────────────────
    // Ocean Hazards (Suffocation, Pressure, etc)
    // ─────────────────────────────────────────────
    public class OceanHazardMapComponent : MapComponent
    {
        /// <summary>
        /// Counts component ticks since construction and is not saved, so the 120-tick phase
        /// restarts after load; it also seeds the decompression roll.
        /// </summary>
        private int tickCounter = 0;
        /// <summary>
        /// Incremented every tick and persisted in ExposeData.
        /// </summary>
        private int mapAgeTicks = 0;
        /// <summary>
        /// Exposure ticks a pawn without oxygen gear may accumulate outdoors before suffocation
        /// starts. At 120 per update, it begins on the 26th consecutive outdoor update, since 3120
        /// &gt; 3000.
        /// </summary>
        private const int GRACE_PERIOD_TICKS = 3000; // 실외 노출 후 질식 유예

        // 폰별 실외 노출 시간 추적
        private Dictionary<int, int> pawnExposureTicks = new Dictionary<int, int>();

        public OceanHazardMapComponent(Map map) : base(map) { }

        public override void MapComponentTick()
        {
            base.MapComponentTick();
            tickCounter++;
            mapAgeTicks++;

            // Hazards update once per 120 ticks; the biome check comes after the counters, so
            // non-ocean maps still count ticks.
            if (tickCounter % 120 != 0) return; // 2초 간격 업데이트 체크
            if (map.Biome == null || map.Biome.defName != "Ocean") return;

            try
            {
                ApplyOceanHazards();
            }
            catch (Exception ex)
            {
                // ErrorOnce with a fixed key logs only the first failure under that key.
                Log.ErrorOnce("[OceanMod] Error in OceanHazardMapComponent: " + ex.Message, 98765432);
            }
        }

        /// <summary>
        /// Gathers humanlike pawns from the map's spawned-pawn collection, then runs ProcessPawn on
        /// each living one. Hediff defs are looked up once per update and passed down, and a null
        /// def disables only its own hazard.
        /// </summary>
        private void ApplyOceanHazards()
        {
            // AllPawnsSpawned 반사를 통한 동적 획득
            System.Collections.IEnumerable allSpawned = null;
            try
            {
                MapPawns mp = map.mapPawns;
                // Reads AllPawnsSpawned as a public property, else as a public field; a reflection
                // failure or a non-enumerable value skips this update.
                System.Reflection.PropertyInfo prop = mp.GetType().GetProperty("AllPawnsSpawned");
                if (prop != null)
                {
                    allSpawned = prop.GetValue(mp) as System.Collections.IEnumerable;
                }
                else
                {
                    System.Reflection.FieldInfo field = mp.GetType().GetField("AllPawnsSpawned");
                    if (field != null)
                    {
                        allSpawned = field.GetValue(mp) as System.Collections.IEnumerable;
                    }
                }
            }
            catch { return; }
            
            if (allSpawned == null) return;

            HediffDef suffocationDef = DefDatabase<HediffDef>.GetNamedSilentFail("Ocean_Hediff_Suffocation");
            HediffDef waterPressureDef = DefDatabase<HediffDef>.GetNamedSilentFail("Ocean_Hediff_WaterPressure");
            HediffDef decompressionDef = DefDatabase<HediffDef>.GetNamedSilentFail("Ocean_Hediff_DecompressionSickness");
            HediffDef underwaterDef = DefDatabase<HediffDef>.GetNamedSilentFail("Ocean_Hediff_Underwater");
            HediffDef divingSuitBuffDef = DefDatabase<HediffDef>.GetNamedSilentFail("Ocean_Hediff_DivingSuitBuff");

            // Filtered into a separate list first, so processing walks a snapshot rather than the
            // live collection.
            var pawns = new List<Pawn>();
            foreach (object obj in allSpawned)
            {
                Pawn p = obj as Pawn;
                if (p != null && p.RaceProps != null && p.RaceProps.Humanlike) // 인간형만 대상
                {
                    pawns.Add(p);
                }
            }

            foreach (var pawn in pawns)
            {
                if (pawn.Dead) continue;

                try
                {
                    // A failure on one pawn is swallowed, so the remaining pawns are still
                    // processed.
                    ProcessPawn(pawn, suffocationDef, waterPressureDef, decompressionDef, underwaterDef, divingSuitBuffDef);
                }
                catch { }
            }
        }

        /// <summary>
        /// Roofed pawns get every ocean hediff except decompression cleared and their exposure
        /// counter zeroed. Unroofed pawns get the underwater hediff, a suit buff if suited,
        /// pressure changes by suit, suffocation changes by tank or helmet, then a decompression
        /// check.
        /// </summary>
        private void ProcessPawn(Pawn pawn, HediffDef suffocationDef, HediffDef waterPressureDef,
            HediffDef decompressionDef, HediffDef underwaterDef, HediffDef divingSuitBuffDef)
        {
            // Only the roof decides indoor versus outdoor; the terrain step clears roofs, so open
            // seabed counts as outdoors until a roof is built.
            bool isOutdoor = !pawn.Position.Roofed(map);
            bool hasSuit = HasApparelWithDef(pawn, "OceanDivingSuit");
            bool hasTank = HasApparelWithDef(pawn, "OceanOxygenTank");
            bool hasHelmet = HasApparelWithDef(pawn, "OceanDivingHelmet");
            // Either a tank or a helmet counts as oxygen gear; the suit alone does not.
            bool hasOxygenGear = hasTank || hasHelmet;

            int pawnId = pawn.thingIDNumber;

            if (!isOutdoor)
            {
                // 실내(지붕 아래): 모든 해양 내성 질환 즉시 회복 및 유예 초기화
                if (suffocationDef != null) RemoveHediff(pawn, suffocationDef);
                if (waterPressureDef != null) RemoveHediff(pawn, waterPressureDef);
                if (underwaterDef != null) RemoveHediff(pawn, underwaterDef);
                if (divingSuitBuffDef != null) RemoveHediff(pawn, divingSuitBuffDef);

                // Only existing counters are reset; a pawn that was never tracked gets no entry
                // here.
                if (pawnExposureTicks.ContainsKey(pawnId))
                {
                    pawnExposureTicks[pawnId] = 0;
                }
                return;
            }

            // 실외(해수면 활동 중):
            // 1. 해양 환경 질병 부여 및 다이빙 슈트 시각화 버프
            if (underwaterDef != null) AddHediffIfMissing(pawn, underwaterDef);

            if (divingSuitBuffDef != null)
            {
                // The buff is tied to wearing the suit, so taking it off outdoors removes the buff
                // on the next update.
                if (hasSuit) AddHediffIfMissing(pawn, divingSuitBuffDef);
                else RemoveHediff(pawn, divingSuitBuffDef);
            }

            // 2. 수압 부여 (다이빙 슈트 착용 시 회복, 아니면 누적)
            if (waterPressureDef != null)
            {
                if (hasSuit)
                {
                    // 슈트 착용 시 회복
                    Hediff existingP = pawn.health.hediffSet.GetFirstHediffOfDef(waterPressureDef);
                    if (existingP != null)
                    {
                        // Suited recovery is 0.010 per update. Example: severity 0.35 reaches 0.01
                        // and is removed after about 34 updates.
                        existingP.Severity -= 0.010f;
                        if (existingP.Severity <= 0.01f) RemoveHediff(pawn, waterPressureDef);
                    }
                }
                else
                {
                    // 질식 여부와 무관하게 수압 누적
                    Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(waterPressureDef);
                    // Unsuited pressure starts at 0.010 and grows by 0.003 per update, so it
                    // passes 0.40 after about 130 more updates.
                    if (existing == null)
                    {
                        existing = HediffMaker.MakeHediff(waterPressureDef, pawn);
                        existing.Severity = 0.010f;
                        pawn.health.AddHediff(existing);
                    }
                    else
                    {
                        existing.Severity += 0.003f;
                    }
                }
            }

            // 3. 질식 (공기탱크 또는 다이빙 헬멧 소유 시 회복)
            if (suffocationDef != null)
            {
                if (hasOxygenGear)
                {
                    Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(suffocationDef);
                    if (existing != null)
                    {
                        existing.Severity -= 0.020f;
                        if (existing.Severity <= 0.01f) RemoveHediff(pawn, suffocationDef);
                    }
                    // Oxygen gear recovers 0.020 per update and zeroes the counter, so removing
                    // the gear restarts the full grace period.
                    pawnExposureTicks[pawnId] = 0;
                }
                else
                {
                    // Creates the counter on the first unprotected outdoor update, then adds one
                    // update's worth of ticks.
                    if (!pawnExposureTicks.ContainsKey(pawnId)) pawnExposureTicks[pawnId] = 0;
                    pawnExposureTicks[pawnId] += 120;

                    // Past the grace period, suffocation starts at 0.010 and grows by 0.008 per
                    // update.
                    if (pawnExposureTicks[pawnId] > GRACE_PERIOD_TICKS)
                    {
                        Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(suffocationDef);
                        if (existing == null)
                        {
                            existing = HediffMaker.MakeHediff(suffocationDef, pawn);
                            existing.Severity = 0.010f;
                            pawn.health.AddHediff(existing);
                        }
                        else
                        {
                            existing.Severity += 0.008f;
                        }
                    }
                }
            }

            // 4. 감압병 (수압 중증 이상 누적 시 확률 발생)
            if (decompressionDef != null && waterPressureDef != null)
            {
                var pHediff = pawn.health.hediffSet.GetFirstHediffOfDef(waterPressureDef);
                // Decompression can only start while the pawn wears the suit, has pressure above
                // 0.40, and has no decompression hediff yet. Since the suit lowers pressure each
                // update, each update in that window has its own 5% roll.
                if (pHediff != null && pHediff.Severity > 0.40f && hasSuit &&
                    pawn.health.hediffSet.GetFirstHediffOfDef(decompressionDef) == null)
                {
                    // The seed is pawn ID plus tickCounter, which changes every update; the second
                    // draw sets severity between 0.30 and 0.60.
                    System.Random rng = new System.Random(pawn.thingIDNumber + tickCounter);
                    if (rng.NextDouble() < 0.05) // 5% 확률로 감압병 발생
                    {
                        Hediff sickness = HediffMaker.MakeHediff(decompressionDef, pawn);
                        sickness.Severity = 0.30f + (float)(rng.NextDouble() * 0.30);
                        pawn.health.AddHediff(sickness);
                    }
                }
            }
        }

        /// <summary>
        /// Matches worn apparel by def name; a pawn with no apparel tracker returns false.
        /// </summary>
        private bool HasApparelWithDef(Pawn pawn, string defName)
        {
            if (pawn.apparel == null || pawn.apparel.WornApparel == null) return false;
            foreach (var app in pawn.apparel.WornApparel)
            {
                if (app.def != null && app.def.defName == defName) return true;
            }
            return false;
        }

        /// <summary>
        /// Adds at 0.5 severity only when absent, so being called every update keeps one instance
        /// without resetting its severity.
        /// </summary>
        private void AddHediffIfMissing(Pawn pawn, HediffDef hediffDef)
        {
            if (pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef) == null)
            {
                Hediff h = HediffMaker.MakeHediff(hediffDef, pawn);
                h.Severity = 0.5f;
                pawn.health.AddHediff(h);
            }
        }

        /// <summary>
        /// Removes only the first instance of the def and does nothing when it is absent.
        /// </summary>
        private void RemoveHediff(Pawn pawn, HediffDef hediffDef)
        {
            Hediff h = pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef);
            if (h != null)
            {
                pawn.health.RemoveHediff(h);
            }
        }

        /// <summary>
        /// Only mapAgeTicks is saved; tickCounter and the exposure dictionary start fresh after
        /// load.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref mapAgeTicks, "mapAgeTicks", 0);
        }
    }

    // ─────────────────────────────────────────────
    // Static Initialization & Patching
    // ─────────────────────────────────────────────
    [StaticConstructorOnStartup]
    public static class OceanModInit
    {
        /// <summary>
        /// StaticConstructorOnStartup runs this once after defs are loaded; errors are logged, and
        /// the loaded message is printed either way.
        /// </summary>
        static OceanModInit()
        {
            Log.Message("[OceanMod] Ocean Biome mod initializing...");

            try
            {
                // GenSteps 동적 주입 (XML 수정 실패 오류 방지)
                InjectGenStepsIntoMapGenerator();
            }
            catch (Exception ex)
            {
                Log.Error("[OceanMod] Error during initialization: " + ex);
            }
            
            Log.Message("[OceanMod] Ocean Biome mod loaded successfully.");
        }

        /// <summary>
        /// Appends both ocean GenStepDefs to the Base_Player generator; each one is optional and
        /// skipped if its def is missing.
        /// </summary>
        private static void InjectGenStepsIntoMapGenerator()
        {
            try
            {
                MapGeneratorDef mapGenDef = DefDatabase<MapGeneratorDef>.GetNamedSilentFail("Base_Player");
                if (mapGenDef == null)
                {
                    Log.Warning("[OceanMod] Could not find Base_Player MapGeneratorDef.");
                    return;
                }

                GenStepDef terrainStep = DefDatabase<GenStepDef>.GetNamedSilentFail("OceanTerrain");
                GenStepDef rocksStep = DefDatabase<GenStepDef>.GetNamedSilentFail("OceanRocks");
                
                if (terrainStep != null)
                {
                    TryAddGenStep(mapGenDef, terrainStep);
                }
                if (rocksStep != null)
                {
                    TryAddGenStep(mapGenDef, rocksStep);
                }
            }
            catch (Exception ex)
            {
                Log.Error("[OceanMod] Error injecting GenSteps: " + ex);
            }
        }

        private static void TryAddGenStep(MapGeneratorDef mapGenDef, GenStepDef genStep)
        {
            if (mapGenDef.genSteps == null)
            {
                mapGenDef.genSteps = new List<GenStepDef>();
            }

            // The duplicate guard keeps repeated calls from adding a step twice.
            if (mapGenDef.genSteps.Contains(genStep))
                return;

            // genSteps 목록 맨 끝에 주입
            mapGenDef.genSteps.Add(genStep);
            Log.Message($"[OceanMod] GenStep '{genStep.defName}' added to '{mapGenDef.defName}'.");
        }
    }

    // ─────────────────────────────────────────────
    // GameComponent - Global Initialization
    // ─────────────────────────────────────────────
    public class OceanGameComponent : GameComponent
    {
        private int gracePeriodTicks = 15000; // 15000틱 = 약 6시간
        private bool graceActive = true;

        public OceanGameComponent(Game game) { }
        public OceanGameComponent() { }

        /// <summary>
        /// Decrements once per tick until the counter reaches zero, then clears graceActive; after
        /// that the counter is no longer touched.
        /// </summary>
        public override void GameComponentTick()
        {
            base.GameComponentTick();

            if (graceActive)
            {
                gracePeriodTicks--;
                if (gracePeriodTicks <= 0)
                {
                    graceActive = false;
                }
            }
        }

        public bool IsGracePeriodActive()
        {
            return graceActive;
        }
        
        public override void ExposeData()
        {
            base.ExposeData();
            // The load defaults of 0 and false differ from the field initializers, so a save
            // without these keys loads with the grace period already over.
            Scribe_Values.Look(ref gracePeriodTicks, "gracePeriodTicks", 0);
            Scribe_Values.Look(ref graceActive, "graceActive", false);
        }
    }
}
