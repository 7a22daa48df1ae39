/*
 * Tower variant overriding Fire with an empty body, so it never shoots.
 */
using UnityEngine;
using Assets.Src.Mobs;

namespace Assets.Src.Towers
{
    public class ArrowTower : Tower
    {
        protected override void Fire()
        {
        }

    }
}
