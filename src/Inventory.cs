/*
 * Keeps integer amounts per currency type in one static Collection, which raises events so
 * listeners can follow changes. The add variants differ only in the events they raise: Add fires
 * amountChangedEvent with the new total and then amountIncreasedEvent with the delta. AddInternal
 * fires only the first, AddSilent only the second and AddInternalSilent neither.
 */
using System.Collections.Generic;

public class Inventory 
{
    public const int NUMBER_OF_CHEST_TYPES = 3;

    public enum CurrencyTypes
    {
        Gems,
        PowerBlobs,
        CommonChests,
        RareChests,
        EpicChests,
        LegendaryChests,
        FreeChests,
        Coins
    }

    public static Collection<CurrencyTypes> currencies = new Collection<CurrencyTypes>();

    public class Collection<T>
    {
		/// <summary>
		/// A type that was never added reads as 0 through Get.
		/// </summary>
		private Dictionary<T, int> items = new Dictionary<T, int>();

		public delegate void ChangeEvent(T type, int newAmount);
		public event ChangeEvent amountChangedEvent;
		public event ChangeEvent amountIncreasedEvent;
		public event ChangeEvent amountDecreasedEvent;

        // Called from external sources to modify the loot inventory amounts.
		public void Add(T item, int amount)
        {
            AddInternal(item, amount);

            if (amountIncreasedEvent != null)
            {
                amountIncreasedEvent(item, amount);
            }
		}

        // Called internally to actually modify the loot inventory amounts.
		public void AddInternal(T item, int amount)
		{
			if(!items.ContainsKey(item))
				items.Add(item, 0);
			
			items[item] += amount;

            if (amountChangedEvent != null)
            {
                amountChangedEvent(item, items[item]);
            }
        }

        public void AddSilent(T item, int amount)
        {
            if (!items.ContainsKey(item))
                items.Add(item, 0);
            
            items[item] += amount;
            
            if (amountIncreasedEvent != null)
            {
                amountIncreasedEvent(item, amount);
            }
        }

        public void AddInternalSilent(T item, int amount)
        {
            if (!items.ContainsKey(item))
                items.Add(item, 0);
            
            items[item] += amount;
        }

        /// <summary>
        /// Re-sends the current total without changing it. The item must already have an entry,
        /// otherwise the dictionary lookup throws.
        /// </summary>
        public void UpdateUI(T item)
        {
            if (amountChangedEvent != null)
            {
                amountChangedEvent(item, items[item]);
            }
        }

        // Will have no effect and return false if the amount you are trying to subtract will make the number go into negative
		public bool Subtract(T item, int amount)
        {
            if (!items.ContainsKey(item) || items[item] < amount)
            {
                UnityEngine.Debug.LogWarning("Inventory item " + item + " is going into negative");
                return false;
            }

            // Fires amountChangedEvent with the lowered total and then amountDecreasedEvent with
            // the positive amount: holding 5 and subtracting 3 sends 2, then 3.
            AddInternal(item, -amount);

            if (amountDecreasedEvent != null)
            {
                amountDecreasedEvent(item, amount);
            }

            return true;
		}

        public void Set(T item, int amount)
        {
            // Removing the entry first makes the result equal to amount whatever was held before,
            // and listeners get amountChangedEvent with that value.
            items.Remove(item);
            AddInternal(item, amount);
        }

		public int Get(T item) 
		{
			return items.ContainsKey(item) ? items[item] : 0;
		}
	}
}
