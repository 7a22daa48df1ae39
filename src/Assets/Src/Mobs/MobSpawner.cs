/*
 * MobSpawner paces one wave of a prefab along the given waypoints and tells the caller, once per
 * check, when the next mob is due.
 */
using UnityEngine;

namespace Assets.Src.Mobs
{
    public class MobSpawner
    {
        private int spawnedMobs = 0;
        public GameObject mobPrefab { get; }
        public Transform[] waypoints { get; }

        private float waveStart;
        private int mobCount;
        private float spawnRate;

        public MobSpawner(GameObject mobPrefab, int mobCount, float spawnRate, float waveStart, Transform[] waypoints)
        {
            this.mobPrefab = mobPrefab;
            this.mobCount = mobCount;
            this.spawnRate = spawnRate;
            this.waveStart = waveStart;
            this.waypoints = waypoints;
        }

        public bool ShouldSpawnNextMob()
        {
            if (spawnedMobs >= mobCount) return false;

            // With waveStart 10, spawnRate 2 and mobCount 3, this returns true once after 10 s, 12
            // s and 14 s, and false after that. Each call allows at most one mob, even if several
            // are overdue.
            if (Time.time > waveStart + (spawnedMobs * spawnRate))
            {
                spawnedMobs++;
                return true;
            }

            return false;
        }
    }
}
