// Plain stand-in for the RimWorld game, not the game: the world grid and biome scoring.
using System.Collections.Generic;
using RimWorld.Planet;
using Verse;

namespace RimWorld.Planet
{
    public class Tile
    {
        public float elevation;
        public BiomeDef biome;
        public bool WaterCovered => elevation <= 0f;
    }

    public class SurfaceTile : Tile { }

    public struct PlanetTile
    {
        public int tileId;

        public static explicit operator PlanetTile(int tileId) => new PlanetTile { tileId = tileId };
        public override string ToString() => tileId.ToString();
    }

    public struct GlobalTargetInfo
    {
        public PlanetTile Tile;

        public GlobalTargetInfo(PlanetTile tile)
        {
            Tile = tile;
        }
    }

    public class WorldGrid
    {
        public List<SurfaceTile> tiles = new List<SurfaceTile>();
        public int TilesCount => tiles.Count;
        public SurfaceTile this[int tileId] => tiles[tileId];
    }
}

namespace RimWorld
{
    public abstract class BiomeWorker
    {
        public abstract float GetScore(BiomeDef biome, Tile tile, PlanetTile planetTile);
    }

    // Stand-in workers of the core biomes: one for dry land, one for any water
    public class BiomeWorker_Land : BiomeWorker
    {
        /// <summary>
        /// The game's land biome workers also weigh temperature, rainfall and other tile values;
        /// this stub scores only by WaterCovered.
        /// </summary>
        public override float GetScore(BiomeDef biome, Tile tile, PlanetTile planetTile) => tile.WaterCovered ? -100f : 10f;
    }

    public class BiomeWorker_Water : BiomeWorker
    {
        public override float GetScore(BiomeDef biome, Tile tile, PlanetTile planetTile) => tile.WaterCovered ? 0f : -100f;
    }
}

namespace Verse
{
    public static class Find
    {
        public static WorldGrid WorldGrid;
        public static List<Map> Maps => Current.Game.Maps;
    }
}
