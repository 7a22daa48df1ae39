/*
 * Moves a pooled projectile in a straight line toward a target tuple of transform, offset and
 * IDamagable, deals its damage once close enough and returns itself to the pool. SetTarget
 * subscribes to the target's OnDied; when the target dies the projectile keeps flying to where it
 * died and asks GetNewTargetIfPossible for a replacement. Pool reactivation resets the target
 * through InitializeProjectile.
 */
using UnityEngine;

namespace Assets.Src.Towers
{
    public class Projectile : PoolObject
    {
        public float speed = 4;
        public float damage = 20;
        public bool curvedPath;
        /// <summary>
        /// Compared with the squared distance, so 0.5 means a hit within about 0.71 units.
        /// </summary>
        public float minimumOffsetToTargetHit = 0.5f;

        private Vector3 startPosition;

        private (Transform transform, Vector3 offset, IDamagable damagable) target;
        private Vector3 TargetPosition
        {
            // Once TargetDied clears the transform, this resolves to the death position plus the
            // original offset.
            get => (target.transform?.position ?? deadEndPosition) + target.offset;
        }

        private Vector3 deadEndPosition;

        protected virtual void Awake()
        {
            // InitializeProjectile runs on each pool reactivation through this event, not during
            // Awake itself.
            OnReactivated += InitializeProjectile;
        }
        protected virtual void InitializeProjectile()
        {
            target = (null, new Vector3(), null);
            startPosition = new Vector3();
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            if ((transform.position - TargetPosition).sqrMagnitude < minimumOffsetToTargetHit)
            {
                // deal damage of projectile
                target.damagable?.TakeDamage(damage);
                // destroy
                FinishProjectile();
            }

            MoveTowardsTarget();
        }

        // draw yellow gizmo for each projectile instance
        void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(TargetPosition, 0.2f);
        }

        // movement towards target
        private void MoveTowardsTarget()
        {
            if (curvedPath)
            {
                return;
            }
            else
            {
                var direction = TargetPosition - transform.position;
                // Turns the projectile about Z so its local x axis faces the target.
                var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
                // MoveTowards stops at the target instead of overshooting; speed is in units per
                // second.
                transform.position = Vector3.MoveTowards(transform.position, TargetPosition, speed * Time.deltaTime);
            }
        }

        // destroy projectile
        private void FinishProjectile()
        {
            if(target.damagable != null)
            target.damagable.OnDied -= TargetDied;

            Finish();
        }

        public void SetTarget(Vector3 startPosition, (Transform transform, Vector3 offset, IDamagable damagable) target)
        {
            // Drops the previous subscription so an earlier target's death no longer redirects
            // this projectile.
            if (this.target.damagable != null)
                this.target.damagable.OnDied -= TargetDied;

            this.startPosition = startPosition;
            transform.position = startPosition;
            this.target = target;
            deadEndPosition = default(Vector3);
            // Requires a non-null damagable, since the subscription dereferences it.
            target.damagable.OnDied += TargetDied;
        }

        private void TargetDied(IDamagable damagable)
        {
            
            target.damagable.OnDied -= TargetDied;

            // Read before the transform is cleared, so TargetPosition keeps a point to aim at.
            deadEndPosition = target.transform.position;
            target.transform = null;
            target.damagable = null;

            var newTarget = GetNewTargetIfPossible();

            // The base GetNewTargetIfPossible returns a tuple with null fields, so without an
            // override no retarget happens and the projectile finishes at the death position
            // without dealing damage; a retarget also moves it back to startPosition.
            if (newTarget.transform != null && newTarget.damagable != null)
            {
                SetTarget(startPosition, newTarget);
                return;
            }

        }


        public virtual (Transform transform, Vector3 offset, IDamagable damagable) GetNewTargetIfPossible()
        {
            return default;
        }
    }
}
