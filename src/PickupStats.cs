/*
 * Parses tab-separated rows, after a header row, into a static table of pickup entries keyed by
 * type, then draws random types from it by weight. ReadFromString must run before
 * GetRandomPickupToSpawn, because it turns each row's weight into a running total divided by the
 * grand total.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickupStats
{
	private enum CSVColumns
	{
		PickupType = 0,
		Name,
		SpawnProbability,
		SpriteName,
		PrefabName,
		Amount,
	}

	public class PickupInfo
	{
		public Pickup.Types	pickupType;
		public string		name;
		public float		spawnProbability;
		public string		spriteName;
		public string		prefabName;
		public float		amount;

		public PickupInfo(string[] a_data)
		{
			pickupType = Helpers.ParseEnum<Pickup.Types>(a_data[(int)CSVColumns.PickupType]);
			name = a_data[(int)CSVColumns.Name];
			Helpers.ReadFloat(a_data, (int)CSVColumns.SpawnProbability, out spawnProbability);
			spriteName = a_data[(int)CSVColumns.SpriteName];
			prefabName = a_data[(int)CSVColumns.PrefabName];
			Helpers.ReadFloat(a_data, (int)CSVColumns.Amount, out amount);
		}
	}

	/// <summary>
	/// Keyed by type, so a repeated type in the data makes Add throw.
	/// </summary>
	public static Dictionary<Pickup.Types, PickupInfo> allPickupStats = new Dictionary<Pickup.Types, PickupInfo>();

	public static void ReadFromString(string a_string)
	{
		allPickupStats.Clear();
		float totalProbabilityWeight = 0;
		// Without this, each row's last field would keep a trailing '\r'.
		string newString = a_string.Replace("\r\n", "\n"); // ios fix
		string[] stringArray = newString.Split('\n');

		// first row is header so skip first part of array
		for (int i = 1; i < stringArray.Length; ++i)
		{
			string pickupLine = stringArray[i];
			// Blank lines, such as a trailing newline, are skipped.
			if (!string.IsNullOrEmpty(pickupLine.Trim()))
			{
				string[] pickup = pickupLine.Split('\t');

				PickupInfo pickupInfo = new PickupInfo(pickup);
				allPickupStats.Add(pickupInfo.pickupType, pickupInfo);
				// Weights 2, 1, 1 become 2, 3, 4, then 0.5, 0.75, 1 after division.
				pickupInfo.spawnProbability += totalProbabilityWeight;
				totalProbabilityWeight = pickupInfo.spawnProbability;
			}
		}

		foreach (PickupInfo pickupInfo in allPickupStats.Values)
		{
			pickupInfo.spawnProbability /= totalProbabilityWeight;
		}
	}

	public static Pickup.Types GetRandomPickupToSpawn()
	{
		// A draw of 0.6 against 0.5, 0.75, 1 returns the second entry.
		float randomValue = UnityEngine.Random.Range(0f, 0.99f);

		foreach (PickupInfo pickupInfo in allPickupStats.Values)
		{
			if (pickupInfo.spawnProbability > randomValue)
			{
				return pickupInfo.pickupType;
			}
		}

		// Reached when the table is empty.
		throw new UnityException("Could not find pickup to spawn, rnd probability = '" + randomValue + "'");
	}
}
