/*
 * Models a grid object that covers Width by Height tiles from its rounded position, blocks or
 * slows paths through its traversal cost, takes damage, and returns to its pool when destroyed. To
 * place it, LockInPlace has the Grid occupy its tiles, usually after ReleaseOccupant has freed the
 * old ones. This happens on scene load and, in the editor outside play mode, once a second from
 * Update. IsPlaced records whether the last attempt succeeded, and TileCollisions only tests while
 * the occupant is unplaced.
 */
using Assets.Src;
using Assets.Src.GridLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Grid = Assets.Src.GridLayout.Grid;

[ExecuteInEditMode]
public class TileOccupant : PoolObject, IDamagable, ITileOccupant
{
    [SerializeField] public uint Width = 2;
    [SerializeField] public uint Height = 2;
    [SerializeField] public bool Destroyable = false;
    /// <summary>
    /// Maximum health, which currentHealth is reset to on Awake and on each pool reactivation.
    /// </summary>
    [SerializeField] public float Health = 100;
    [SerializeField] public int TraversalCost = 0;
    [SerializeField] public bool CanWalkThrough = false;
    [SerializeField] public Grid grid;
    [SerializeField] public bool IsPlaced;
    private int fps = 1;
    private float timeout;
    protected float currentHealth = 100;

    public event OnDiedDelegate OnDied;

    protected void Awake()
    {
        grid = UnityEngine.Object.FindObjectsOfType<Grid>().First();
        this.OnReactivated += InitializeTileOccupant;

        InitializeTileOccupant();

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void InitializeTileOccupant()
    {
        this.currentHealth = this.Health;

        // Also removes the scene-load handler. Awake re-adds it right afterwards, but a
        // reactivation through OnReactivated leaves it removed.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("Scene loaded");
        this.grid.ReleaseOccupant(this);
        if (!this.LockInPlace())
        {
            Debug.LogWarning("Tile occupant could not be locked into place on scene load! " + this.name);
        }
    }

    private void OnDestroy()
    {
        // Drops the static subscription, so a later scene's load doesn't reach this occupant.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
    }

    protected void Update()
    {
        // Runs only in edit mode and, throttled by fps, once a second, so that moved occupants
        // keep their tiles in step with the scene.
        if (!Application.isPlaying && Application.isEditor && Time.realtimeSinceStartup > timeout)
        {
            timeout = Time.realtimeSinceStartup + (1.0f / fps);

            this.grid.ReleaseOccupant(this);
            this.LockInPlace();
        }
    }

    public TileCollision[] TileCollisions
    {
        get
        {
            if (IsPlaced) return Array.Empty<TileCollision>();

            var gridPoints = GetGridPoints();

            return this.grid.TestCollision(gridPoints, this);
        }
    }

    public virtual void TakeDamage(float damage)
    {
        currentHealth -= damage;
        if (currentHealth <= 0)
        {
            OnDied?.Invoke(this);
            Finish();
        }
    }

    /// <summary>
    /// Hides PoolObject.Finish rather than overriding it, so the tiles are released only when
    /// Finish is called through a TileOccupant reference.
    /// </summary>
    protected new void Finish()
    {
        this.grid.ReleaseOccupant(this);

        base.Finish();
    }

    /// <summary>
    /// Returns false when failed to lock it places (probably because it is blocked)
    /// </summary>
    public bool LockInPlace()
    {
        var gridPoints = GetGridPoints();
        this.IsPlaced = grid.OccupyTiles(gridPoints, this);

        // Snaps the object to its first grid point with z set to 0, for example moving (3.4, 5.6,
        // 2) to (3, 6, 0). This happens even when OccupyTiles fails.
        this.transform.position = new Vector3(gridPoints.First().x, gridPoints.First().y);

        return IsPlaced;
    }

    /// <summary>
    /// Returns 0 if it can be walked through, 1000000 if it can not be walked through and can not be destroyed and Health + TraversalCost if it could be destroyed
    /// </summary>
    public virtual uint GetTraversalCost()
    {
        // Example: a Destroyable occupant with Health 100 and TraversalCost 20 costs 120. The
        // maximum Health is used, not currentHealth.
        if (CanWalkThrough) return 0;
        else if (!Destroyable) return 1_000_000;
        else return (uint)(TraversalCost + Health);
    }

    public virtual void MoveTo(Point2D point)
    {
        if (!grid.IsWithinBounds(point))
            return;

        // Releases the old tiles without taking new ones, so LockInPlace must follow to occupy the
        // new position.
        this.grid.ReleaseOccupant(this);

        this.transform.position = new Vector3(Mathf.Round(point.x), Mathf.Round(point.y), this.transform.position.z);
    }

    public Point2D[] GetGridPoints()
    {
        // Example: Width 2 and Height 2 at (3.4, 5.6) give (3,6), (3,7), (4,6), (4,7), with x in
        // the outer loop and y in the inner one.
        var xPos = (int)Mathf.Round(this.transform.position.x);
        var yPos = (int)Mathf.Round(this.transform.position.y);

        var points = new List<Point2D>((int)(Width * Height));
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                points.Add(new Point2D(xPos + x, yPos + y));
            }
        }

        return points.ToArray();
    }

    public float GetCurrentHealth()
    {
        return currentHealth;
    }

    public float GetMaxHealth()
    {
        return this.Health;
    }
}
