/*
 * Holds the player's spendable amount, which starts at startingCurrency in Awake. DoSpend deducts
 * only when CanAfford allows and otherwise returns false without changing anything. For example,
 * from 200, DoSpend(250) fails and DoSpend(150) leaves 50.
 */
using UnityEngine;

namespace Assets.Src.GridLayout
{
    public class PlayerCurrency : MonoBehaviour
    {
        [SerializeField] public int startingCurrency = 200;
        private int currentCurrency = 0;

        public int CurrentCurrency => currentCurrency;

        void Awake()
        {
            this.currentCurrency = startingCurrency;
        }

        public bool CanAfford(int amount)
        {
            return this.currentCurrency >= amount;
        }

        public bool DoSpend(int amount)
        {
            if (!CanAfford(amount))
                return false;

            this.currentCurrency -= amount;
            return true;
        }

        public void AddCurrency(int amount)
        {
            currentCurrency += amount;
        }
    }
}
