/*
 * Creature is a mob that follows a path, takes damage and leaves play either when its health runs
 * out or when it reaches its goal. Awake caches the scene's PlayerCurrency and sets health to
 * full, both now and on each OnReactivated, so a reused creature starts again at full health. Die
 * raises OnDied, pays coins only if the creature was killed, and then calls Finish.
 */
using Assets.Src.GridLayout;
using UnityEngine;

namespace Assets.Src.Mobs
{
    public class Creature : PathFollower, IDamagable
    {
        public float health;
        public int coinOnDeath = 5;
        private float currentHealth;
        private PlayerCurrency playerCurrency;

        public event OnDiedDelegate OnDied;
        public SpriteRenderer mainSprite;

        public void Awake()
        {
            base.Awake();
            playerCurrency = FindObjectOfType<PlayerCurrency>();
            OnReactivated += InitializeCreature;
            InitializeCreature();
        }

        protected override void GoalReached()
        {
            Die();
        }

        void InitializeCreature()
        {
            currentHealth = health;
        }

        public void TakeDamage(float damage)
        {
            this.currentHealth -= damage;

            if (currentHealth <= 0)
            {
                Die();
            }
        }

        public Vector3 GetCenterOffset()
        {
            if(mainSprite != null)
            {
                // The offset runs from the transform's position to the centre of the sprite's
                // world bounds, for example to aim at the visible middle of the creature.
                return mainSprite.bounds.center - transform.position;
            } else
            {
                return Vector3.zero;
            }
        }

        void Die()
        {
            OnDied?.Invoke(this);
            
            // GoalReached also reaches Die, but with health above zero, so a creature that gets
            // through pays no coins.
            if(currentHealth <= 0)
            {
                playerCurrency.AddCurrency(coinOnDeath);
            }

            Finish();
        }

        public float GetCurrentHealth()
        {
            return currentHealth;
        }

        public float GetMaxHealth()
        {
            return health;
        }
    }
}
