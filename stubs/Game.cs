// Plain stand-in for the RimWorld game, not the game: the game, its components and the save file's values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public class Game
    {
        public int ticksGame;
        public List<GameComponent> components = new List<GameComponent>();
        public List<Map> Maps = new List<Map>();
    }

    public static class Current
    {
        public static Game Game;
    }

    public abstract class GameComponent
    {
        public virtual void GameComponentTick() { }
        public virtual void ExposeData() { }
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        // The save file element that values are written to or read from
        public static XElement node;
    }

    public static class Scribe_Values
    {
        // As in the game, a value equal to its default is not written, and a missing one loads as the default
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving && !Equals(value, defaultValue))
            {
                Scribe.node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement element = Scribe.node.Element(label);
                value = element == null ? defaultValue : (T)Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }
}
