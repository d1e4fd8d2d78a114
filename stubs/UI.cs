// Plain stand-in for the RimWorld game, not the game: buttons, messages, the log, the camera and textures.
using System;
using System.Collections.Generic;
using RimWorld.Planet;
using Verse;

namespace Verse
{
    public class Gizmo
    {
        public bool disabled;
        public string disabledReason;

        public void Disable(string reason = null)
        {
            disabled = true;
            disabledReason = reason;
        }
    }

    public class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public UnityEngine.Texture2D icon;
    }

    public class Command_Action : Command
    {
        public Action action;

        // A click runs the action only while the button is enabled
        public void Click()
        {
            if (!disabled) action();
        }
    }

    public static class Messages
    {
        public static readonly List<string> sent = new List<string>();

        /// <summary>
        /// The game shows the message on screen and can point at lookTarget; this stub ignores the
        /// target and only records and prints the text.
        /// </summary>
        public static void Message(string text, Thing lookTarget, RimWorld.MessageTypeDef def, bool historical = true) => Message(text, def, historical);

        public static void Message(string text, RimWorld.MessageTypeDef def, bool historical = true)
        {
            sent.Add(text);
            Console.WriteLine($"[{def?.defName}] {text}");
        }
    }

    public static class Log
    {
        public static readonly List<string> lines = new List<string>();
        internal static readonly HashSet<int> usedKeys = new HashSet<int>();

        public static void Message(string text) => Write("Message", text);
        public static void Warning(string text) => Write("Warning", text);
        public static void Error(string text) => Write("Error", text);

        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key)) Error(text);
        }

        private static void Write(string level, string text)
        {
            lines.Add(level + ": " + text);
            Console.WriteLine(level + ": " + text);
        }
    }
}

namespace RimWorld
{
    public static class CameraJumper
    {
        public enum MovementMode { Pan, Cut }

        // Where the camera went last
        public static GlobalTargetInfo? lastTarget;

        public static void TryJumpAndSelect(GlobalTargetInfo target, MovementMode mode)
        {
            lastTarget = target;
            Console.WriteLine($"Camera {mode} to world tile {target.Tile}");
        }
    }
}

namespace Verse.AI
{
    // Placeholder so the mod's using compiles
    public class Job { }
}

namespace UnityEngine
{
    public class Texture2D
    {
        public int width;
        public int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Reads the size from a PNG's header chunk; anything else is refused
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also decodes JPG and fills in pixels; this stub keeps no pixels
            // and accepts only data whose bytes 1 to 3 are 'P', 'N' and 'G'.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }
}
