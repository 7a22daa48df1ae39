/*
 * Base for pooled objects: Reactivated raises OnReactivated so subclasses can reset their state on
 * reuse, and Finish returns the object to PoolManager.
 */
using UnityEngine;

public class PoolObject : MonoBehaviour
{
    public delegate void OnReactivatedDelegate();
    public event OnReactivatedDelegate OnReactivated;

    public void Reactivated()
    {
        OnReactivated?.Invoke();
    }

    public void Finish()
    {
        PoolManager.Instance.ReturnObjectToQueue(gameObject);
    }
}
