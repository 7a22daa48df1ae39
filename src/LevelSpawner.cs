/*
 * Runs a level as a sequence of rounds, each made of timed waves of pooled mobs. Every frame,
 * Update keeps each started, incomplete round spawning, then decides whether the next round may
 * begin. A StartWithPreviousDelayed round waits for nextRoundTimeout, and a
 * WaitForPreviousToFinish round waits until every started round is completed. The count of
 * activeRounds doubles as the index of the next round. Each spawned mob reports its spawn and
 * death to its ActiveRound.
 */
using Assets.Src;
using Assets.Src.GridLayout;
using Assets.Src.Mobs;
using Assets.Src.Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelSpawner : MonoBehaviour
{
    [SerializeField]
    public Round[] rounds;
    public Transform[] defaultWaypoints;

    // determines the first time for round 2/3 etc if not started
    private float? nextRoundTimeout;

    private List<ActiveRound> activeRounds = new List<ActiveRound>();
    public int currentRound => this.activeRounds.Count;

    /// <summary>
    /// Spawners are created once per Wave object, after its delay has passed, and are kept so they
    /// aren't rebuilt every frame.
    /// </summary>
    Dictionary<Wave, MobSpawner[]> mobSpawners = new Dictionary<Wave, MobSpawner[]>();

    public bool AllRoundsInitiated => this.currentRound == rounds.Length;
    public bool IsLevelCompleted => AllRoundsInitiated && activeRounds.All(r => r.IsCompleted());

    private void Awake()
    {
        // Pre instantiate objects so we dont get spikes while gaming
        var mobs = rounds.SelectMany(r => r.waves.SelectMany(w => w.mobs));
        foreach (var mob in mobs)
        {
            PoolManager.CreatePool(mob.MobPrefab, 10);
        }
    }

    void Start()
    {
    }

    void Update()
    {
        // Completed rounds are skipped.
        foreach (var round in activeRounds)
        {
            if (round.IsCompleted())
            {
                continue;
            }

            this.UpdateRound(round);
        }

        if (AllRoundsInitiated)
            return;

        // A null timeout means no time gate applies, so only ShouldStartRound limits the next
        // round.
        this.nextRoundTimeout = this.NextRoundTimeoutOrFallback(this.nextRoundTimeout);

        if (this.nextRoundTimeout.HasValue && Time.time < this.nextRoundTimeout)
            return;

        // Indexing is valid here, because the AllRoundsInitiated check above returns once every
        // round has started.
        var nextRound = this.GetNextRound();
        if (!this.ShouldStartRound(nextRound))
            return;

        this.StartRound(nextRound);
    }

    /// <summary>
    /// Fills in only a missing timeout. If the first configured round is StartWithPreviousDelayed,
    /// its roundDelay is used as an absolute Time.time, so with 30 nothing starts before 30 s of
    /// game time.
    /// </summary>
    private float? NextRoundTimeoutOrFallback(float? nextRoundTimeout)
    {
        // Use the given value if given
        if (nextRoundTimeout.HasValue)
            return nextRoundTimeout;
        // Use delayed value, if next round wants this
        var nextRound = rounds.FirstOrDefault();
        if (nextRound?.roundStart == RoundStart.StartWithPreviousDelayed)
        {
            return nextRound.roundDelay;
        }

        return null;
    }

    private Round GetNextRound()
    {
        // Throws once every round has started, so callers check AllRoundsInitiated first.
        return rounds[this.activeRounds.Count];
    }

    private void StartRound(Round round)
    {
        this.activeRounds.Add(new ActiveRound(round, Time.time));

        if (AllRoundsInitiated)
            return;

        // Calcualte timeout for next round
        var nextRound = this.GetNextRound();
        // Example: a round started at 12 s, followed by a delayed round with roundDelay 30, sets
        // the gate to 42 s.
        if (nextRound.roundStart == RoundStart.StartWithPreviousDelayed)
            this.nextRoundTimeout = Time.time + nextRound.roundDelay;
        else
            this.nextRoundTimeout = null;
    }

    public bool ShouldStartRound(Round round)
    {
        // With no started rounds, All returns true and the waiting round starts.
        if (round.roundStart == RoundStart.WaitForPreviousToFinish)
        {
            if (!this.activeRounds.All(r => r.IsCompleted()))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Dont start directly
    /// </summary>
    public void StartLevel()
    {
        // Starts the first round right away, regardless of its RoundStart or any timeout.
        activeRounds.Clear();

        var nextRound = this.GetNextRound();
        this.StartRound(nextRound);
    }

    private void UpdateRound(ActiveRound activeRound)
    {
        foreach (var wave in activeRound.round.waves)
        {
            if (mobSpawners.ContainsKey(wave))
            {
                continue;
            }
            // Spawners are timed from the round's start plus waveDelay, not from the frame in
            // which they are created.
            if (Time.time > activeRound.timeStarted + wave.waveDelay)
            {
                this.mobSpawners.Add(wave, wave.mobs.Select(m =>
                    new MobSpawner(m.MobPrefab, m.mobCount, m.spawnRate, activeRound.timeStarted + wave.waveDelay, wave.waypoints)).ToArray());
            }
        }

        foreach (var spawners in activeRound.round.waves.Where(this.mobSpawners.ContainsKey).Select(w => this.mobSpawners[w]))
        {
            foreach (var spawner in spawners)
            {
                if (spawner.ShouldSpawnNextMob())
                {
                    var mob = PoolManager.GetObject(spawner.mobPrefab);
                    var waypoints = spawner.waypoints;
                    if (waypoints == null || waypoints.Length == 0)
                        waypoints = defaultWaypoints;
                    var creature = mob.GetComponent<Creature>();
                    creature.FollowWaypoints(waypoints);

                    // The handler removes itself after the first OnDied, so a later death of the
                    // same creature object isn't counted again for this round.
                    OnDiedDelegate handler = null;
                    handler = damagable =>
                    {
                        activeRound.AddDeadMob(mob.name);
                        // Unsubscribe
                        creature.OnDied -= handler;
                    };
                    creature.OnDied += handler;

                    // Keyed by the GameObject's name, just as AddDeadMob is.
                    activeRound.AddSpawnedMob(mob.name);
                }
            }
        }
    }
}

[Serializable]
public class Round
{
    public Wave[] waves;
    /// <summary>
    /// Read only for StartWithPreviousDelayed rounds, and added to the Time.time at which the
    /// previous round started.
    /// </summary>
    [Tooltip("The delay in seconds until this round begins after the previous round began")]
    public float roundDelay = 30;

    [Tooltip("This can be any warning really. Maybe this wave contains an especially hard mob?")]
    public string roundWarning;

    public RoundStart roundStart;
}

[Serializable]
public class Wave
{
    /// <summary>
    /// The code measures this from the round's start time.
    /// </summary>
    [Tooltip("The number of seconds between each wave")]
    public float waveDelay;
    public Mob[] mobs;
    [Tooltip("Must assign at least two waypoints. The first waypoint will be treated as the spawnpoints while the last waypoint will be treated as the goal state")]
    public Transform[] waypoints;
}

[Serializable]
public class Mob
{
    public GameObject MobPrefab;
    public string mobPrefabName => MobPrefab.name;
    public int mobCount;
    [Tooltip("the number of seconds between each mob")]
    public float spawnRate;
}

/// <summary>
/// Read by ShouldStartRound and by the timeout logic in StartRound.
/// </summary>
public enum RoundStart
{
    StartWithPreviousDelayed,
    WaitForPreviousToFinish
}
