// Plain stand-in for the RimWorld game, not the game: it loads a mod as the game does and plays the game's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;

namespace Verse
{
    public static class Host
    {
        internal static readonly List<Def> defs = new List<Def>();
        internal static List<Type> types = new List<Type>();
        private static readonly List<Action> references = new List<Action>();

        // The mod's folder: the first folder up from the program that holds About/About.xml
        public static string ModDir
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "About", "About.xml"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        // Reads the core data's defs, then the mod's, loads textures and runs the mod's start-up classes
        public static void LoadMod(Assembly mod, bool withCore = true)
        {
            defs.Clear();
            Log.lines.Clear();
            Log.usedKeys.Clear();
            Messages.sent.Clear();
            CameraJumper.lastTarget = null;
            types = typeof(Host).Assembly.GetTypes().Concat(mod.GetTypes()).ToList();
            string modDir = ModDir;
            foreach (string folder in withCore ? new[] { Path.Combine(modDir, "stubs", "Core"), modDir } : new[] { modDir })
            {
                foreach (string file in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    foreach (XElement element in XDocument.Load(file).Root.Elements())
                    {
                        Type type = FindType(element.Attribute("Class")?.Value ?? element.Name.LocalName);
                        if (type != null) Parse(element, type, def => defs.Add((Def)def), false);
                    }
                }
            }
            references.ForEach(resolve => resolve());
            references.Clear();
            MessageTypeDefOf.PositiveEvent = DefDatabase<MessageTypeDef>.GetNamedSilentFail("PositiveEvent");
            MessageTypeDefOf.RejectInput = DefDatabase<MessageTypeDef>.GetNamedSilentFail("RejectInput");
            foreach (BuildableDef def in DefDatabase<BuildableDef>.AllDefs.Where(d => d.graphicData != null))
            {
                string path = Path.Combine(modDir, "Textures", def.graphicData.texPath + ".png");
                Texture2D texture = new Texture2D(2, 2);
                if (File.Exists(path) && texture.LoadImage(File.ReadAllBytes(path))) def.uiIcon = texture;
                else Log.Error($"Could not load texture {def.graphicData.texPath} for {def.defName}");
            }
            // Calls each start-up class's static constructor, again on every load, as the runtime runs it only once
            foreach (Type type in mod.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup)) && t.TypeInitializer != null))
            {
                DynamicMethod call = new DynamicMethod("StaticConstructor", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = call.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                call.Invoke(null, null);
            }
        }

        internal static Type FindType(string name)
        {
            Type type = types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name);
            if (type == null) Log.Error($"Could not find type {name}");
            return type;
        }

        // Sets a value from XML: defs named by defName are looked up once every file is read
        private static void Parse(XElement element, Type type, Action<object> set, bool reference = true)
        {
            string text = element.Value.Trim();
            string className = element.Attribute("Class")?.Value;
            if (className != null) type = FindType(className);
            if (reference && typeof(Def).IsAssignableFrom(type))
            {
                references.Add(() =>
                {
                    Def def = defs.FirstOrDefault(d => type.IsInstanceOfType(d) && d.defName == text);
                    if (def == null) Log.Error($"Could not resolve {type.Name} named {text}");
                    set(def);
                });
            }
            else if (type == typeof(string)) set(text);
            else if (type == typeof(Type)) set(FindType(text));
            else if (type.IsEnum) set(Enum.Parse(type, text));
            else if (type.IsPrimitive) set(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            else if (typeof(IList).IsAssignableFrom(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (XElement item in element.Elements("li"))
                {
                    int index = list.Add(null);
                    Parse(item, type.GetGenericArguments()[0], value => list[index] = value);
                }
                set(list);
            }
            else
            {
                object obj = Activator.CreateInstance(type);
                foreach (XElement child in element.Elements())
                {
                    FieldInfo field = type.GetField(child.Name.LocalName);
                    if (field == null) Log.Error($"{type.Name} has no field {child.Name.LocalName}");
                    else Parse(child, field.FieldType, value => field.SetValue(obj, value));
                }
                set(obj);
            }
        }

        // A new game with every GameComponent, on a world whose tiles take the best-scoring biome
        public static void NewGame(int tilesCount, int seed)
        {
            Current.Game = new Game();
            Current.Game.components = types.Where(t => t.IsSubclassOf(typeof(GameComponent)) && !t.IsAbstract)
                .Select(t => (GameComponent)Activator.CreateInstance(t, Current.Game)).ToList();
            System.Random rand = new System.Random(seed);
            List<BiomeDef> biomes = DefDatabase<BiomeDef>.AllDefs.Where(b => b.workerClass != null).ToList();
            Find.WorldGrid = new WorldGrid();
            for (int i = 0; i < tilesCount; i++)
            {
                // Only elevation is set here, and each tile is drawn alone and uniformly from
                // -1500 to 1499, whereas the game derives elevation from noise, so neighbouring
                // tiles vary smoothly there.
                SurfaceTile tile = new SurfaceTile { elevation = rand.Next(-1500, 1500) };
                tile.biome = biomes.OrderByDescending(b => b.Worker.GetScore(b, tile, (PlanetTile)i)).First();
                Find.WorldGrid.tiles.Add(tile);
            }
        }

        // A map on a world tile, made by the Base_Player generator's steps in order
        public static Map MakeMap(int tile, int size)
        {
            Map map = new Map(Current.Game.Maps.Count, tile, Find.WorldGrid[tile].biome, size);
            Current.Game.Maps.Add(map);
            // Steps run with default params and with no randomness seeded from their SeedPart,
            // unlike the game, which seeds each step's randomness with its SeedPart.
            foreach (GenStepDef step in DefDatabase<MapGeneratorDef>.GetNamed("Base_Player").genSteps.OrderBy(s => s.order))
            {
                step.genStep.Generate(map, default);
            }
            return map;
        }

        // Builds a def on a cell unless one of its place workers refuses, which is shown as a message
        public static Thing Build(ThingDef def, IntVec3 cell, Map map)
        {
            // Only the place workers are asked, and the finished thing spawns at once, whereas in
            // normal play the game also checks the ground and the things already there and places
            // a blueprint that a pawn must build.
            foreach (Type workerType in def.placeWorkers)
            {
                AcceptanceReport report = ((PlaceWorker)Activator.CreateInstance(workerType)).AllowsPlacing(def, cell, Rot4.North, map);
                if (!report.Accepted)
                {
                    Messages.Message(report.Reason, MessageTypeDefOf.RejectInput, false);
                    return null;
                }
            }
            return GenSpawn.Spawn(ThingMaker.MakeThing(def), cell, map);
        }

        // One game tick at a time: game components, then each map's components and its things' comps
        public static void Tick(int ticks = 1)
        {
            // Every comp of every spawned ThingWithComps ticks on each tick, whereas the game
            // ticks a thing by its def's tickerType, so rare tickers get CompTickRare every 250
            // ticks and some things get no tick at all.
            for (int i = 0; i < ticks; i++)
            {
                Current.Game.ticksGame++;
                foreach (GameComponent component in Current.Game.components) component.GameComponentTick();
                foreach (Map map in Current.Game.Maps)
                {
                    foreach (MapComponent component in map.components) component.MapComponentTick();
                    foreach (ThingWithComps thing in map.things.OfType<ThingWithComps>().ToList())
                    {
                        foreach (ThingComp comp in thing.comps) comp.CompTick();
                    }
                }
            }
        }

        public static void SaveGame(string path)
        {
            Scribe.mode = LoadSaveMode.Saving;
            // Only the game components, the maps and their things are written, so the world grid
            // is not saved, whereas the game saves the world together with the game.
            XElement root = new XElement("savegame", new XAttribute("ticksGame", Current.Game.ticksGame));
            foreach (GameComponent component in Current.Game.components) root.Add(Expose("component", component, component.ExposeData));
            foreach (Map map in Current.Game.Maps)
            {
                XElement element = new XElement("map", new XAttribute("id", map.uniqueID), new XAttribute("tile", map.Tile),
                    new XAttribute("biome", map.Biome?.defName ?? ""), new XAttribute("size", map.Size.x),
                    new XElement("terrain", string.Join(",", map.terrainGrid.cells.Select(d => d?.defName))),
                    new XElement("roofs", string.Join(",", map.roofGrid.cells.Select(d => d?.defName))));
                foreach (MapComponent component in map.components) element.Add(Expose("component", component, component.ExposeData));
                foreach (Thing thing in map.things)
                {
                    XElement thingElement = Expose("thing", thing, thing.ExposeData);
                    thingElement.Add(new XAttribute("def", thing.def.defName));
                    element.Add(thingElement);
                }
                root.Add(element);
            }
            Scribe.mode = LoadSaveMode.Inactive;
            root.Save(path);
        }

        // Components and things are made anew, read their values, and things spawn again after load
        public static void LoadGame(string path)
        {
            XElement root = XElement.Load(path);
            // Only the LoadingVars pass runs, whereas the game follows it with ResolvingCrossRefs
            // and PostLoadInit passes, so ExposeData code that waits for those modes never runs
            // here.
            Scribe.mode = LoadSaveMode.LoadingVars;
            Game game = Current.Game = new Game { ticksGame = (int)root.Attribute("ticksGame") };
            foreach (XElement element in root.Elements("component"))
            {
                GameComponent component = (GameComponent)Activator.CreateInstance(FindType((string)element.Attribute("Class")), game);
                Read(element, component.ExposeData);
                game.components.Add(component);
            }
            foreach (XElement element in root.Elements("map"))
            {
                Map map = new Map((int)element.Attribute("id"), (int)element.Attribute("tile"),
                    DefDatabase<BiomeDef>.GetNamedSilentFail((string)element.Attribute("biome")), (int)element.Attribute("size"));
                game.Maps.Add(map);
                map.terrainGrid.cells = element.Element("terrain").Value.Split(',').Select(n => DefDatabase<TerrainDef>.GetNamedSilentFail(n)).ToArray();
                map.roofGrid.cells = element.Element("roofs").Value.Split(',').Select(n => DefDatabase<RoofDef>.GetNamedSilentFail(n)).ToArray();
                foreach (XElement componentElement in element.Elements("component"))
                {
                    MapComponent component = map.components.First(c => c.GetType().FullName == (string)componentElement.Attribute("Class"));
                    Read(componentElement, component.ExposeData);
                }
                foreach (XElement thingElement in element.Elements("thing"))
                {
                    Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed((string)thingElement.Attribute("def")));
                    Read(thingElement, thing.ExposeData);
                    GenSpawn.Spawn(thing, thing.Position, map, true);
                }
            }
            Scribe.mode = LoadSaveMode.Inactive;
        }

        private static XElement Expose(string name, object owner, Action expose)
        {
            XElement element = new XElement(name, new XAttribute("Class", owner.GetType().FullName));
            Read(element, expose);
            return element;
        }

        private static void Read(XElement element, Action expose)
        {
            Scribe.node = element;
            expose();
        }
    }
}
