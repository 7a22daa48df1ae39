using System;
using System.Globalization;
using System.Linq;
using EngineStandIn;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Plays the level with the player's input as typed commands, one a line, until the input
    /// ends: "drag X Y" drags the shop's tower to world point X Y and drops it, "key K" presses key
    /// K for one frame, "wait S" lets S seconds of game time pass. Started with "edit", it opens
    /// the level in the editor's edit mode instead, where "move NAME X Y" in place of "drag" puts
    /// the scene object of that name at world point X Y, as the designer drags it in the scene
    /// view.
    /// </summary>
    public static class Program
    {
        private const int DragFrames = 10;
        private static Transform moved;

        public static void Main(string[] args)
        {
            Host.SetEditMode(args.Length == 1 && args[0] == "edit");
            var level = Level.Load();
            // The scene's first frame, in which its behaviours start.
            Host.RunFrames(1);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                if (!Run(level, line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    Console.WriteLine($"Can't read \"{line.Trim()}\": use {(Application.isPlaying ? "drag X Y" : "move NAME X Y")}, key K or wait S");
                    continue;
                }

                if (Application.isPlaying)
                    Console.WriteLine($"> time {Time.time:0.00}s, money {level.Money.money.text}, rounds {level.LevelSpawner.currentRound} of {level.LevelSpawner.rounds.Length}, level completed: {(level.LevelSpawner.IsLevelCompleted ? "yes" : "no")}");
                else
                    Console.WriteLine($"> time {Time.time:0.00}s, {(moved == null ? "nothing moved" : $"{moved.name} at ({moved.position.x:0.##}, {moved.position.y:0.##})")}");
            }
        }

        private static bool Run(Level level, string[] words)
        {
            switch (words[0])
            {
                case "drag" when Application.isPlaying && words.Length == 3 && TryRead(words[1], out var x) && TryRead(words[2], out var y):
                    var screenPoint = new Vector3(x, y) - Camera.main.transform.position;
                    Host.Drag(level.Shop.gameObject, screenPoint, DragFrames);
                    return true;
                case "key" when words.Length == 2 && Enum.TryParse<KeyCode>(words[1], true, out var key):
                    Host.PressKey(key);
                    return true;
                case "wait" when words.Length == 2 && TryRead(words[1], out var seconds) && seconds >= 0:
                    Host.RunSeconds(seconds);
                    return true;
                case "move" when !Application.isPlaying && words.Length == 4 && TryRead(words[2], out var x) && TryRead(words[3], out var y):
                    var target = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == words[1]);
                    if (target == null) return false;
                    moved = target;
                    moved.position = new Vector3(x, y, moved.position.z);
                    return true;
                default:
                    return false;
            }
        }

        private static bool TryRead(string word, out float value)
        {
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
