using UnityEngine;
using System.Collections.Generic;
using PlayFab.ClientModels;

/// <summary>
/// Static store of every rune type, the runes the player owns and the instance ids equipped in each
/// slot.
/// </summary>
public class RuneManager 
{
	public static Dictionary<string, Rune> allRunes = new Dictionary<string, Rune>();

	public static List<RuneInstance> ownedRunes = new List<RuneInstance>();
	/// <summary>
	/// Keyed by instance id, so an id may appear only once; a second Add with the same id throws.
	/// </summary>
	public static Dictionary<string, Rune> ownedRunesByInstanceId = new Dictionary<string, Rune>(); //For looking up the stats of the equipped runes
	/// <summary>
	/// One entry per slot; an empty string marks an empty slot.
	/// </summary>
	public static string[] equippedRunes;

	public const int RUNE_EQUIP_SLOTS = 4; //Can change

	/// <summary>
	/// One owned copy of a rune; two instances are equal when both the instance id and the Rune
	/// reference match.
	/// </summary>
	public struct RuneInstance
	{
		public string instanceId;
		public Rune rune;
		public int sortingIndex;

		public RuneInstance(string a_instanceId, Rune a_rune, int a_sortingIndex)
		{
			instanceId = a_instanceId;
			rune = a_rune;
			sortingIndex = a_sortingIndex;
		}

		public override bool Equals (object obj)
        {
			if(!(obj is RuneInstance))
				return false;

			return instanceId == ((RuneInstance)obj).instanceId && rune == ((RuneInstance)obj).rune;
        }

        public bool Equals (RuneInstance p) {
            // If parameter is null return false:
            if ((object)p == null)
            {
                return false;
            }
			
			return instanceId == p.instanceId && rune == p.rune;
        }

        public override int GetHashCode() {
            // Throws if instanceId or rune is null, so both must be set before the struct is
            // hashed or used as a key.
            return instanceId.GetHashCode() ^ rune.GetHashCode();
        }

        public static bool operator == (RuneInstance a, RuneInstance b) {
			// RuneInstance is a struct, so these object casts box it and are never null or
			// reference-equal; the result comes from the field comparison.
			if(object.ReferenceEquals(a, b))
				return true;
			
			if((object)a == null || (object)b == null)
				return false;

			return a.instanceId == b.instanceId && a.rune == b.rune;
        }
		
		public static bool operator != (RuneInstance a, RuneInstance b) {
			return !(a == b);
		}
	}

	public static void ReadFromString( string a_string )
	{
		allRunes.Clear();

		string unifiedData = a_string.Replace( "\r\n", "\n" ); // Unify these horrible line endings.  Probably completely unnecssary on Android
		string[] data = unifiedData.Split( '\n' );
		
		// Line 0 is the header, so sheet row i becomes runeListIndex i - 1.
		for(int i = 1; i < data.Length; i++) //Ignore CSV headers
		{
			string csvLine = data[i];
			if(!string.IsNullOrEmpty(csvLine.Trim()))
			{
				string[] temp = csvLine.Split( '\t' );

				// The first row with a given item id wins; later duplicates are logged and
				// dropped.
				if (allRunes.ContainsKey(temp[0]))
				{
					Debug.LogError("Duplicate Entry found for Rune " + temp[0] );
					continue;
				}

				allRunes.Add(temp[0], new Rune(temp, i-1));
			}
		}
	}

	public static void GetTotalEquippedRuneMults( out float a_damage, out float a_health, out float a_moveSpeed, out float a_attackSpeed, out float a_magnet )
	{
		a_damage = 1f;
		a_health = 1f;
		a_moveSpeed = 1f;
		a_attackSpeed = 1f;
		a_magnet = 1f;
		
		// Multipliers stack additively: two runes at 1.1 and 1.2 damage give 1 + 0.1 + 0.2 = 1.3,
		// not 1.32.
		if(equippedRunes != null)
		{
			for(int i = 0; i < equippedRunes.Length; i++)
			{
				if(equippedRunes[i] == string.Empty)
					continue;
				
				// Every non-empty slot must hold an owned instance id, or this lookup throws.
				Rune rune = ownedRunesByInstanceId[equippedRunes[i]];
				a_damage += rune.damageMult - 1f; //Minus 1 because we only want how it effects damage, the base mult is 1
				a_health += rune.healthMult - 1f;
				a_moveSpeed += rune.moveSpeedMult - 1f;
				a_attackSpeed += rune.attackSpeedMult - 1f;
				a_magnet += rune.magnetMult - 1f;
			}
		}
	}

	private static void AddOwnedRune( string a_instanceId, Rune a_rune, int a_sortingIndex )
	{
		ownedRunes.Add(new RuneInstance(a_instanceId, a_rune, a_sortingIndex));
		ownedRunesByInstanceId.Add(a_instanceId, a_rune);
	}

	public static void AddOwnedRune( ItemInstance a_rune )
	{
		int sortingIndex;
		if((a_rune.CustomData == null) || !a_rune.CustomData.ContainsKey("sortingIndex"))
		{
			//This shouldn't happen, everything should be set when the Character is first created/a rune is first added. But if it does, we can still get the id
			sortingIndex = 0;
		}
		else
		{
			sortingIndex = int.Parse(a_rune.CustomData["sortingIndex"]);
		}
		
		// Throws if the item id is missing from allRunes or the instance is already owned.
		ownedRunes.Add(new RuneInstance(a_rune.ItemInstanceId, allRunes[a_rune.ItemId], sortingIndex));
		ownedRunesByInstanceId.Add(a_rune.ItemInstanceId, allRunes[a_rune.ItemId]);
	}

	public static void SetCurrentRunesBasedOnPlayfabData() //Was initially created for getting current runes when scene first loads, but also used to refresh the UI
	{
		// Fresh collections replace the old ones, so any caller still holding a previous list
		// keeps the stale copy.
		ownedRunes = new List<RuneInstance>(); //Maybe we should edit this instead of creating a new list, but for runes, eh..
		ownedRunesByInstanceId = new Dictionary<string, Rune>();
		equippedRunes = new string[RUNE_EQUIP_SLOTS];

        List<ItemInstance> currentInventory = PlayfabManager.instance.storedInventoryData;
        
		for(int i = 0; i < currentInventory.Count; i++)
		{
			if(currentInventory[i].ItemId.StartsWith("RUNE"))
			{
                string runeId = currentInventory[i].ItemId;
				if(allRunes.ContainsKey(runeId))
				{
					int sortingIndex;
					if((currentInventory[i].CustomData == null) || !currentInventory[i].CustomData.ContainsKey("sortingIndex"))
					{
						//This shouldn't happen, everything should be set when the Character is first created/a rune is first added. But if it does, we can still get the id
						sortingIndex = 0;
					}
					else
					{
						sortingIndex = int.Parse(currentInventory[i].CustomData["sortingIndex"]);
					}
					AddOwnedRune(currentInventory[i].ItemInstanceId, allRunes[runeId], sortingIndex);
				}
				else
				{
					// An owned rune with no matching stats row stops the whole refresh.
					throw new UnityException("Own a rune with an invalid id: " + currentInventory[i].ItemId);
				}
			}                            
		}

		// Sorting by the stored sortingIndex keeps owned-rune indexes stable between refreshes;
		// runes missing that value all sort as 0.
		ownedRunes.Sort( delegate(RuneInstance x, RuneInstance y) //Make all other scripts reference the same indexes
		{
		    return x.sortingIndex.CompareTo(y.sortingIndex);
		});

		//Now lastly get what's equipped - we only save it locally on the device
		for(int i = 0; i < RUNE_EQUIP_SLOTS; i++)
		{
			// Equipped slots live only in local prefs under EquippedRune0 to EquippedRune3.
			equippedRunes[i] = PlayfabPrefs.GetString("EquippedRune" + i.ToString(), string.Empty);

			// Ids that no longer match an owned rune, such as a sold one, are cleared and the
			// empty slot saved.
			if(equippedRunes[i] != string.Empty && !ownedRunesByInstanceId.ContainsKey(equippedRunes[i])) //if it's empty we don't want the error still, just move on
			{
				equippedRunes[i] = string.Empty;
				PlayfabPrefs.SetString("EquippedRune" + i.ToString(), string.Empty, true);
			}
		}
	}

	public static void EquipRune( int a_runeSlot, string a_runeInstanceId )
	{
		//Unequip the current item if it's in another slot
		int prevSlot;
		// A rune fills one slot at most, so equipping it elsewhere empties its old slot first.
		if(Helpers.ArrayContains(equippedRunes, a_runeInstanceId, out prevSlot))
		{
			equippedRunes[prevSlot] = string.Empty;
			PlayfabPrefs.SetString("EquippedRune" + prevSlot, string.Empty, true);
		}

		//Equip the chosen rune
		equippedRunes[a_runeSlot] = a_runeInstanceId;
		PlayfabPrefs.SetString("EquippedRune" + a_runeSlot.ToString(), a_runeInstanceId, true);
	}

	public static void UnequipRune( int a_runeSlot )
	{
		equippedRunes[a_runeSlot] = string.Empty;
		PlayfabPrefs.SetString("EquippedRune" + a_runeSlot, string.Empty, true);
	}

	/// <summary>
	/// Check if the rune was equipped first to do this without causing an error
	/// </summary>
	/// <param name="a_ownedRuneIndex">A owned rune index.</param>
	public static void OnRuneSold( int a_ownedRuneIndex )
	{
		RuneInstance runeInstance = ownedRunes[a_ownedRuneIndex];
		
		// RemoveAt moves every later rune down one index, so indexes held from before the sale now
		// point to the next rune.
		ownedRunes.RemoveAt(a_ownedRuneIndex); //Does this alter the other indexes within this list?
		ownedRunesByInstanceId.Remove(runeInstance.instanceId);
		
		for(int i = 0; i < equippedRunes.Length; i++)
		{
			if(equippedRunes[i] != string.Empty && runeInstance.instanceId == equippedRunes[i])
			{
				equippedRunes[i] = string.Empty;
				PlayfabPrefs.SetString("EquippedRune" + i, string.Empty, true);
				// One instance can fill at most one slot, so the search stops at the first match.
				break;
			}
		}
	}

	public static bool IsOwnedRuneAtIndexEquipped( int a_index )
	{
		return Helpers.ArrayContains(equippedRunes, ownedRunes[a_index].instanceId);
	}
}
