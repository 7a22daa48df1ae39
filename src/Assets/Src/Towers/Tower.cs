/*
 * A placed tower tracks creatures entering and leaving its trigger circle and, at most fireRate
 * times per second, fires a pooled projectile at the tracked creature with the smallest
 * DistanceToTarget. The ScriptableTower range sets the collider radius in Awake and on every pool
 * reactivation, and fireRate times range sizes a projectile pool created in Awake. Fire sets the
 * projectile's damage from the specifications.
 */
using Assets.Src.Mobs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Src.Towers
{
    //Inherits tile occupant
    public class Tower : TileOccupant
    {
        public CircleCollider2D rangeCollider;
        public ScriptableTower towerSpecifications;
        public GameObject projectilePrefab;

        public Transform projectileStartPosition;

        public IReadOnlyCollection<Creature> CreaturesInRange
        {
            get => creaturesInRange;
        }
        private List<Creature> creaturesInRange = new List<Creature>();

        private float lastShotAt = 0;


        protected void Awake()
        {
            base.Awake();
            InitializeTower();

            // In edit mode only the radius is applied; the reactivation hook and the pool are set
            // up only while playing.
            if (Application.isEditor && !Application.isPlaying) return;

            OnReactivated += InitializeTower;


            //create projectile pool at the start
            int projectileReservePoolSize = (int)(towerSpecifications.fireRate * towerSpecifications.range) / 4; //only able to fire over the last x shots
            // With fireRate 2 and range 6 the product 12 is cast to int before the integer
            // division, giving 3; results are clamped to 1..20.
            PoolManager.CreatePool(projectilePrefab, Mathf.Clamp(projectileReservePoolSize, 1, 20));
        }

        private void InitializeTower()
        {
            rangeCollider.radius = towerSpecifications.range;
        }

        protected void Update()
        {
            base.Update(); //Calls TileOccupant update

            if (Application.isEditor && !Application.isPlaying) return;

            if (!IsPlaced)
                return;

            if (!CreaturesInRange.Any())
                return;

            //Check fire rate
            if (Time.time > lastShotAt + (1 / towerSpecifications.fireRate))
            {
                // fireRate 2 gives a 0.5 second gap between shots; lastShotAt changes only inside
                // Fire once a creature is chosen.
                Fire();
            }
        }

        protected virtual void Fire()
        {
            var creature = creaturesInRange.OrderBy(c => c.DistanceToTarget).FirstOrDefault();

            if (creature == null)
                return;

            lastShotAt = Time.time;
            var projectileGameObject = PoolManager.GetObject(projectilePrefab);


            var projectile = projectileGameObject.GetComponent<Projectile>();
            projectile.SetTarget(projectileStartPosition.position, (creature.transform, creature.GetCenterOffset(), creature));

            // Set after SetTarget and overrides the projectile prefab's own damage value.
            projectile.damage = towerSpecifications.damage;
        }

        //Components

        //REQUIRES COLLIDER ON CREATURES (creatures and their parents first!)
        //Creature
        private void OnTriggerEnter2D(Collider2D collision)
        {
            // GetComponent looks only at the collider's own GameObject.
            var creature = collision.GetComponent<Creature>();

            if (creature != null)
            {
                creaturesInRange.Add(creature);
            }
        }


        //REQUIRES COLLIDER ON CREATURES (creatures and their parents first!)
        //Creature
        private void OnTriggerExit2D(Collider2D collision)
        {
            var creature = collision.GetComponent<Creature>();

            // Contains also filters out null, for colliders without a Creature.
            if (creaturesInRange.Contains(creature))
            {
                creaturesInRange.Remove(creature);
            }
        }

    }
}
