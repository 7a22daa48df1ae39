/*
 * Tracks one started round's progress through per-mob-name counts of spawns and deaths, which the
 * spawner feeds as mobs appear and die. These counts decide when the round is completed. Each
 * count is stored one below the real number, because a name's first event stores 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Src.Mobs
{
    public class ActiveRound
    {
        private Dictionary<string, int> spawnedMobs = new Dictionary<string, int>();
        private Dictionary<string, int> deadMobs = new Dictionary<string, int>();

        public ActiveRound(Round round, float timeStarted)
        {
            this.timeStarted = timeStarted;
            this.round = round;
        }

        public float timeStarted { get; }
        public Round round { get; }

        /// <summary>
        /// Example: waves with 3 A and 2 B mobs store spawned as A:2 and B:1, and the check
        /// computes 3 + 2 = 5. The round then ends once dead also holds A:2 and B:1.
        /// </summary>
        public bool IsCompleted()
        {
            // A round whose waves hold no mobs at all counts as completed at once.
            if (this.round.waves.All(w => w.mobs.Sum(m => m.mobCount) <= 0))
                return true;
            // Completed only once every mob of all its waves has spawned (each stored count is one
            // less than the real one) and every name's dead count equals its spawned count.
            return spawnedMobs.Values.Sum(n => n + 1) == this.round.waves.Sum(w => w.mobs.Sum(m => m.mobCount)) && spawnedMobs.All(s =>
            {
                return deadMobs.TryGetValue(s.Key, out var deadMobCount) && deadMobCount == s.Value;
            });
        }

        public void AddSpawnedMob(string uniqueMobName)
        {
            if (!spawnedMobs.ContainsKey(uniqueMobName))
            {
                this.spawnedMobs[uniqueMobName] = 0;
            }
            else
            {
                this.spawnedMobs[uniqueMobName]++;
            }
        }

        public void AddDeadMob(string uniqueMobName)
        {
            if (!deadMobs.ContainsKey(uniqueMobName))
            {
                this.deadMobs[uniqueMobName] = 0;
            }
            else
            {
                this.deadMobs[uniqueMobName]++;
            }
        }
    }
}
