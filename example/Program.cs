using System;
using System.Globalization;
using EngineStandIn;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Plays the level with the player's input as typed commands, one a line, until the input
    /// ends: "drag X Y" drags the shop's tower to world point X Y and drops it, "key K" presses key
    /// K for one frame, "wait S" lets S seconds of game time pass.
    /// </summary>
    public static class Program
    {
        private const int DragFrames = 10;

        public static void Main()
        {
            var level = Level.Load();
            // The scene's first frame, in which its behaviours start.
            Host.RunFrames(1);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                if (!Run(level, line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    Console.WriteLine($"Can't read \"{line.Trim()}\": use drag X Y, key K or wait S");
                    continue;
                }

                Console.WriteLine($"> time {Time.time:0.00}s, money {level.Money.money.text}, rounds {level.LevelSpawner.currentRound} of {level.LevelSpawner.rounds.Length}, level completed: {(level.LevelSpawner.IsLevelCompleted ? "yes" : "no")}");
            }
        }

        private static bool Run(Level level, string[] words)
        {
            switch (words[0])
            {
                case "drag" when words.Length == 3 && TryRead(words[1], out var x) && TryRead(words[2], out var y):
                    var screenPoint = new Vector3(x, y) - Camera.main.transform.position;
                    Host.Drag(level.Shop.gameObject, screenPoint, DragFrames);
                    return true;
                case "key" when words.Length == 2 && Enum.TryParse<KeyCode>(words[1], true, out var key):
                    Host.PressKey(key);
                    return true;
                case "wait" when words.Length == 2 && TryRead(words[1], out var seconds) && seconds >= 0:
                    Host.RunSeconds(seconds);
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
