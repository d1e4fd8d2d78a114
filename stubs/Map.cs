// Plain stand-in for the RimWorld game, not the game: maps, cells, grids and map generation steps.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public struct IntVec3
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public int DistanceToSquared(IntVec3 other) => (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z);
    }

    public struct Rot4
    {
        public static Rot4 North => default;
    }

    public struct GenStepParams { }

    public abstract class GenStep
    {
        public abstract int SeedPart { get; }
        public abstract void Generate(Map map, GenStepParams parms);
    }

    // The core map's stand-in step: soil everywhere, and a roofed patch of rock in the middle
    public class GenStep_SoilAndRock : GenStep
    {
        public TerrainDef soil;
        public ThingDef rock;
        public RoofDef roof;

        public override int SeedPart => 1;

        public override void Generate(Map map, GenStepParams parms)
        {
            foreach (IntVec3 c in map.AllCells)
            {
                map.terrainGrid.SetTerrain(c, soil);
                if (Math.Abs(c.x - map.Size.x / 2) < 5 && Math.Abs(c.z - map.Size.z / 2) < 5)
                {
                    GenSpawn.Spawn(ThingMaker.MakeThing(rock), c, map);
                    map.roofGrid.SetRoof(c, roof);
                }
            }
        }
    }

    public class MapComponent
    {
        public Map map;

        public MapComponent(Map map)
        {
            this.map = map;
        }

        public virtual void MapComponentTick() { }
        public virtual void ExposeData() { }
    }

    // One value for each cell of a map
    public class CellGrid<T>
    {
        internal T[] cells;
        private readonly Map map;

        public CellGrid(Map map)
        {
            this.map = map;
            cells = new T[map.Size.x * map.Size.z];
        }

        protected T this[IntVec3 c]
        {
            get => cells[map.CellIndex(c)];
            set => cells[map.CellIndex(c)] = value;
        }
    }

    public class TerrainGrid : CellGrid<TerrainDef>
    {
        public TerrainGrid(Map map) : base(map) { }

        public TerrainDef TerrainAt(IntVec3 c) => this[c];
        public void SetTerrain(IntVec3 c, TerrainDef def) => this[c] = def;
    }

    public class RoofGrid : CellGrid<RoofDef>
    {
        public RoofGrid(Map map) : base(map) { }

        public RoofDef RoofAt(IntVec3 c) => this[c];
        public void SetRoof(IntVec3 c, RoofDef def) => this[c] = def;
    }

    public class MapPawns
    {
        private readonly Map map;

        public MapPawns(Map map)
        {
            this.map = map;
        }

        public List<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
    }

    public class Map
    {
        public int uniqueID;
        public int Tile;
        /// <summary>
        /// Kept on the map as given, where the game reads the biome from the map's world tile.
        /// </summary>
        public BiomeDef Biome { get; set; }
        public IntVec3 Size;
        public TerrainGrid terrainGrid;
        public RoofGrid roofGrid;
        public MapPawns mapPawns;
        public List<MapComponent> components;
        // Spawned things, all and by cell
        public List<Thing> things = new List<Thing>();
        internal List<Thing>[] thingGrid;

        public Map(int uniqueID, int tile, BiomeDef biome, int size)
        {
            this.uniqueID = uniqueID;
            Tile = tile;
            Biome = biome;
            Size = new IntVec3(size, 1, size);
            terrainGrid = new TerrainGrid(this);
            roofGrid = new RoofGrid(this);
            mapPawns = new MapPawns(this);
            thingGrid = Enumerable.Range(0, size * size).Select(_ => new List<Thing>()).ToArray();
            // Every MapComponent subclass is made for each map, as the game does
            components = Host.types.Where(t => t.IsSubclassOf(typeof(MapComponent)) && !t.IsAbstract)
                .Select(t => (MapComponent)Activator.CreateInstance(t, this)).ToList();
        }

        public IEnumerable<IntVec3> AllCells
        {
            get
            {
                for (int z = 0; z < Size.z; z++)
                {
                    for (int x = 0; x < Size.x; x++)
                    {
                        yield return new IntVec3(x, 0, z);
                    }
                }
            }
        }

        public int CellIndex(IntVec3 c) => c.z * Size.x + c.x;
    }

    public static class GridsUtility
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
        public static bool Roofed(this IntVec3 c, Map map) => map.roofGrid.RoofAt(c) != null;
        public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.thingGrid[map.CellIndex(c)];
        public static Thing GetFirstThing(this IntVec3 c, Map map, ThingDef def) => c.GetThingList(map).FirstOrDefault(t => t.def == def);

        public static bool Standable(this IntVec3 c, Map map)
        {
            // Only impassable terrain or things block a cell here; the game also rejects cells
            // holding pass-through-only things and checks its path grid.
            return c.InBounds(map) && map.terrainGrid.TerrainAt(c)?.passability != Traversability.Impassable
                && !c.GetThingList(map).Any(t => t.def.passability == Traversability.Impassable);
        }
    }
}
