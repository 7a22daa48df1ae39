/*
 * Benchmarks the pathfinder from the keyboard. Pressing P looks up the grid tiles of the
 * pathfinder's default start and end occupants and takes the first tile of each. It then computes
 * the path between them runs times in a row. The elapsed wall-clock time is logged in seconds,
 * together with paths per second, and any exception is logged rather than thrown.
 */
using Assets.Src.Pathfinding;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Src.GridLayout
{
    public class PathfinderPerformanceTest : MonoBehaviour
    {
        public Pathfinder pathfinder;
        public Grid grid;
        public int runs = 3;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                var startTiles = grid.GetTilesForOccupant(pathfinder.defaultStartingPoint);
                var endTiles = grid.GetTilesForOccupant(pathfinder.endPoint);

                DoPerformanceTest(startTile: startTiles.First(), endTile: endTiles.First());
            }
        }

        private void DoPerformanceTest(Tile startTile, Tile endTile)
        {
            Debug.Log("Start performance test");
            try
            {
                long startTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                for (int i = 0; i < runs; i++)
                {
                    pathfinder.GetPath(startTile, endTile, null, out _);
                }

                long endTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                // Example: 3 runs taking 1500 ms log 1.5s and 2 path/s.
                Debug.Log($"Calculated {runs} paths in {(endTime - startTime) / 1000f}s with {runs / ((endTime - startTime) / 1000f)} path/s");
            }
            catch (Exception e)
            {
                Debug.LogError("Failed with error: " + e);
            }
        }
    }
}
