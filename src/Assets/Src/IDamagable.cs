namespace Assets.Src
{
    public delegate void OnDiedDelegate(IDamagable damagable);

    public interface IDamagable
    {
        event OnDiedDelegate OnDied;

        void TakeDamage(float damage);

        float GetCurrentHealth();

        float GetMaxHealth();
    }
}
