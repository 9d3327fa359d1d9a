/*
 * Builds one reward card for a chest opening. Populate takes a reward and sets the amount or name
 * label. It turns on the art for the reward's rarity and for duplicates, then replaces any 3D
 * model left by an earlier call. Each model is placed using a per-kind transform read from
 * tab-separated text. ReadCardTransformsFromString must fill the shared static table before
 * Populate runs, because Populate indexes that table directly. Equipment other than colours is
 * shown on a mannequin from blobSpawner, which is dressed through the lookup helpers and tinted by
 * rarity. When asked, the card then plays the fly-out clip for its position.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChestRewardCard : MonoBehaviour
{
	[Header("Hierarchy")]
	[SerializeField] TextMesh itemNameLabel = default;
	[SerializeField] TextMesh itemAmountLabel = default;
	[SerializeField] GameObject commonHierarchy = default;
	[SerializeField] GameObject rareHierarchy = default;
	[SerializeField] GameObject legendaryHierarchy = default;
	[SerializeField] GameObject mythicHierarchy = default;
	[SerializeField] GameObject duplicateHierarchy = default;
	[SerializeField] TextMesh duplicateAmount = default;
	
	[SerializeField] Transform container3D = default;

	[Header("Animation")]
	[SerializeField] string animNameLeft = "FlyOutLeft";
	[SerializeField] string animNameMiddle = "FlyOutMiddle";
	[SerializeField] string animNameRight = "FlyOutRight";
	[SerializeField] Animator anim = default;

	[Header("Reward Prefabs")]
	[SerializeField] GameObject powerGelPrefab = default;
	[SerializeField] GameObject blobPrefab = default;
	[SerializeField] GameObject gemPackPrefabCommon = default;
	[SerializeField] GameObject gemPackPrefabRare = default;
	[SerializeField] GameObject gemPackPrefabLegendary = default;
	[SerializeField] GameObject gemPackPrefabMythic = default;
	[SerializeField] GameObject coinPrefab = default;

	[Header("Reward Equipment Blob")]
	[SerializeField] SpawnObjectOnCreate blobSpawner = default;
	[SerializeField] Material blobInnerMatEquipment = default;
	[SerializeField] Material blobOuterMatEquipment = default;
	[SerializeField] Material blobEyesMatEquipment = default;
	[SerializeField] Color blobInnerColorCommon = Color.grey;
	[SerializeField] Color blobInnerColorRare = Color.blue;
	[SerializeField] Color blobInnerColorLegendary = Colors.Silver;
	[SerializeField] Color blobInnerColorMythic = Colors.Gold;
	ArtContainer blobMannequin = default;
	GameObject spawnedReward3D = default;
	Renderer blobMannequinInner = default;

	/// <summary>
	/// Shared by every card and keyed by the row's line index in the loaded text. Each entry holds
	/// the local position, Euler rotation and scale for one kind of reward model.
	/// </summary>
	static Dictionary<CSVRows, CardTransform> cardTransforms = new Dictionary<CSVRows, CardTransform>();
	class CardTransform
	{
		public Vector3 pos;
		public Vector3 rot;
		public Vector3 scale;
		/// <summary>
		/// Reads columns 1 to 9 of a tab-split row in the CSVColumns order: position x, y, z, then
		/// rotation x, y, z in degrees, then scale x, y, z. Column 0 is the row label and is not
		/// read.
		/// </summary>
		public CardTransform(string[] a_data)
		{
			float posX;
			Helpers.ReadFloat(a_data, 1, out posX);
			float posY;
			Helpers.ReadFloat(a_data, 2, out posY);
			float posZ;
			Helpers.ReadFloat(a_data, 3, out posZ);

			float rotX;
			Helpers.ReadFloat(a_data, 4, out rotX);
			float rotY;
			Helpers.ReadFloat(a_data, 5, out rotY);
			float rotZ;
			Helpers.ReadFloat(a_data, 6, out rotZ);

			float scaleX;
			Helpers.ReadFloat(a_data, 7, out scaleX);
			float scaleY;
			Helpers.ReadFloat(a_data, 8, out scaleY);
			float scaleZ;
			Helpers.ReadFloat(a_data, 9, out scaleZ);

			pos = new Vector3(posX, posY, posZ);
			rot = new Vector3(rotX, rotY, rotZ);
			scale = new Vector3(scaleX, scaleY, scaleZ);
		}		public void UpdateTransform(Transform a_transform)
		{
			a_transform.localPosition = pos;
			// rot holds Euler angles in degrees and is turned into a quaternion here, so (0, 90,
			// 0) turns the model a quarter turn about Y.
			a_transform.localRotation = Quaternion.Euler(rot);
			a_transform.localScale = scale;
		}
	}

	/// <summary>
	/// Names the column indices that the CardTransform constructor reads as literal numbers.
	/// </summary>
	enum CSVColumns
	{
		Header = 0,
		PosX = 1,
		PosY = 2,
		PosZ = 3,
		RotX = 4,
		RotY = 5,
		RotZ = 6,
		ScaleX = 7,
		ScaleY = 8,
		ScaleZ = 9,
	}
	enum CSVRows
	{
		Header = 0,
		PowerGel = 1,
		Rune = 2,
		GemPack = 3,
		Colour = 4,
		Weapon = 5,
		Hat = 6,
		Face = 7,
		Tail = 8
	}
    public static void ReadCardTransformsFromString(string a_string)
    {
	    // Clear old data
	    cardTransforms.Clear();

	    // Read new data
	    var cardTransformsString = a_string.Replace("\r\n", "\n");
	    var rows = cardTransformsString.Split('\n');

	     for (int i = (int)CSVRows.PowerGel; i < rows.Length; i++)
	     {
		     var row = rows[i];
		     if (!string.IsNullOrEmpty(row.Trim()))
		     {
			     var data = row.Split('\t');
			     cardTransforms.Add((CSVRows)i, new CardTransform(data));
		     }
	     }
    }

    public enum Positions
    {
		Left = 0,
		Middle = 1,
		Right = 2
	}
	/// <summary>
	/// Can be called again on the same card. Each call clears the mannequin's gear and destroys the
	/// model from the previous call before building the new one.
	/// </summary>
	public void Populate(ChestRewardScreen.Reward a_reward, Positions a_position, bool a_playAnim = true)
	{
		// The spawner creates the mannequin on the first call only, so later calls reuse it.
		// ClearItems removes the gear from the last reward.
		blobMannequin = blobSpawner.GetSpawnedObjectOrSpawnIfNotYetSpawned().GetComponent<ArtContainer>();
		blobMannequinInner = blobMannequin.blobInnerRenderer;

		blobMannequin.ClearItems();

		// Show the item amount on the card
		if (a_reward.itemCount != 0 && a_reward.isDuplicate == false) 
		{
			itemAmountLabel.text = a_reward.itemCount.ToString();
			itemAmountLabel.gameObject.SetActive(true);
		}
		else
		{
			// Otherwise use the reward name 
			itemAmountLabel.gameObject.SetActive(false);
			if (a_reward.playFabItem == null)
			{
				throw new UnityException("itemCount is 0 but Reward.playFabItem is null, stat = " + a_reward.itemType + " / " + a_reward.rarity);
			}
			itemNameLabel.text = a_reward.playFabItem.DisplayName;
		}

		// At most one rarity hierarchy is shown. A rarity outside these four hides them all.
		commonHierarchy.SetActive(a_reward.rarity == ItemRarities.Common);
		rareHierarchy.SetActive(a_reward.rarity == ItemRarities.Rare);
		legendaryHierarchy.SetActive(a_reward.rarity == ItemRarities.Legendary);
		mythicHierarchy.SetActive(a_reward.rarity == ItemRarities.Mythic);

		duplicateHierarchy.SetActive(a_reward.isDuplicate);
		// The text is set even while the duplicate art is hidden. An itemCount of 5 gives "+5".
		duplicateAmount.text = "+" + a_reward.itemCount.ToString();

		// Update the 3D object
		if (spawnedReward3D != null) 
		{
			Destroy(spawnedReward3D);
			spawnedReward3D = null;
		}
		// The mannequin is shown only for equipment. The colour branch hides it again and uses its
		// own blob instead.
		blobMannequin.gameObject.SetActive(a_reward.itemType == ChestItemTypes.Equipment);
		switch(a_reward.itemType)
		{
		case ChestItemTypes.PowerGel:
			itemNameLabel.text = "POWERGEL";

			spawnedReward3D = Instantiate(powerGelPrefab, container3D);

			cardTransforms[CSVRows.PowerGel].UpdateTransform(spawnedReward3D.transform);
			break;
		case ChestItemTypes.Equipment:
			var itemid = a_reward.playFabItem.ItemId;
			var type = SelectionMenuEquipment.GetTypeFromPlayFabItemId(itemid);
			// A colour reward gets a fresh blob with the colour's inner and outer materials. The
			// same materials and particle colour range go to every ColourBasedOnBlob below it,
			// including inactive ones, and the reticle is hidden.
			if(type == SelectionMenuEquipment.EquipmentTypes.COLOR)
			{
				blobMannequin.gameObject.SetActive(false);
				spawnedReward3D = Instantiate(blobPrefab, container3D);
				cardTransforms[CSVRows.Colour].UpdateTransform(spawnedReward3D.transform);
				var colourContainer = spawnedReward3D.GetComponent<ArtContainer>();
				
				var colour = GetColour(itemid, Global.settings.colours);
				colourContainer.SwapMaterial(colour.innerMaterial, colour.outerMaterial);
				var coloursBasedOnBlob = colourContainer.GetComponentsInChildren<ColourBasedOnBlob>(true);
				for(int i = 0; i < coloursBasedOnBlob.Length; ++i)
				{
					coloursBasedOnBlob[i].Init(colour.innerMaterial, colour.outerMaterial, colour.pfxColourMin, colour.pfxColourMax, null);
				}
				colourContainer.reticleRenderer.gameObject.SetActive(false);
			}
			else //Equipment
			{
				UnlockableWeapon weapon = null;
				// These start as the "no item" entries, so only the slot that matches the reward
				// gets a real item. Weapon stays null unless the reward is a weapon. The slot's
				// row positions the mannequin itself, not a spawned model.
				UnlockablePrefab hat = GetEquipmentPrefab("HAT_No Helmet", Global.settings.hats);
				UnlockablePrefab face = GetEquipmentPrefab("FACE_No Face", Global.settings.faces); 
				UnlockablePrefab tail = GetEquipmentPrefab("TAIL_No Back", Global.settings.tails); 
				switch (type)
				{
				case SelectionMenuEquipment.EquipmentTypes.WEAPON:
					weapon = GetWeaponPrefab(itemid);
					cardTransforms[CSVRows.Weapon].UpdateTransform(blobMannequin.transform);
					break;
				case SelectionMenuEquipment.EquipmentTypes.HAT:
					hat = GetEquipmentPrefab(itemid, Global.settings.hats);
					cardTransforms[CSVRows.Hat].UpdateTransform(blobMannequin.transform);
					break;
				case SelectionMenuEquipment.EquipmentTypes.FACE:
					face = GetEquipmentPrefab(itemid, Global.settings.faces);
					cardTransforms[CSVRows.Face].UpdateTransform(blobMannequin.transform);
					break;
				case SelectionMenuEquipment.EquipmentTypes.TAIL:
					tail = GetEquipmentPrefab(itemid, Global.settings.tails);
					cardTransforms[CSVRows.Tail].UpdateTransform(blobMannequin.transform);
					break;
				default:
					throw new UnityException("Unhandled EquipmentType '" + type + "' from ItemId '" + itemid + "'");
				}
				// Passes the template prefabs from settings together with the four chosen items. A
				// null lookup result is passed through unchanged.
				blobMannequin.EquipItems(Global.settings.weaponPrefabSingleHanded, Global.settings.shieldPrefab, Global.settings.hatPrefab, Global.settings.facePrefab, Global.settings.tailPrefab, weapon, hat, face, tail);
				
				Helpers.SetLayerRecursively(blobMannequin.gameObject, (int)LAYERS.BOXART_ONLY);

				// Renderer.material gives this renderer its own material instance, so the rarity
				// tint applies only to this mannequin. The eyes share one material through
				// sharedMaterial.
				blobMannequin.SwapMaterial(blobInnerMatEquipment, blobOuterMatEquipment);
				for (int i = 0; i < blobMannequin.eyesRenderer.Length; i++)
				{
					blobMannequin.eyesRenderer[i].sharedMaterial = blobEyesMatEquipment;
				}

				switch (a_reward.rarity)
				{
				case ItemRarities.Common:
					blobMannequinInner.material.SetColor("_Tint", blobInnerColorCommon);
					break;
				case ItemRarities.Rare:
					blobMannequinInner.material.SetColor("_Tint", blobInnerColorRare);
					break;
				case ItemRarities.Legendary:
					blobMannequinInner.material.SetColor("_Tint", blobInnerColorLegendary);
					break;
				case ItemRarities.Mythic:
					blobMannequinInner.material.SetColor("_Tint", blobInnerColorMythic);
					break;
				default:
					throw new UnityException("Unhandled Item Rarity " + a_reward.rarity);
				}
			}
			break;
		case ChestItemTypes.Rune:
			spawnedReward3D = Instantiate(Global.settings.runePrefab, container3D);

			var runeArt = spawnedReward3D.GetComponent<RuneArt>();
			// The rune's rarity, colour type and list index come from RuneManager, keyed by the
			// reward's ItemId.
			var rune = RuneManager.allRunes[a_reward.playFabItem.ItemId];
			runeArt.UpdateArt(rune.rarity, rune.colourType, rune.runeListIndex);

			cardTransforms[CSVRows.Rune].UpdateTransform(spawnedReward3D.transform);
			break;
		case ChestItemTypes.Gems:
			itemNameLabel.text = "GEMS";

			spawnedReward3D = Instantiate(GetGemPackPrefab(a_reward.rarity), container3D);
			Helpers.SetLayerRecursively(spawnedReward3D, (int)LAYERS.BOXART_ONLY);

			cardTransforms[CSVRows.GemPack].UpdateTransform(spawnedReward3D.transform);

			break;
		case ChestItemTypes.Coins:
			itemNameLabel.text = "COINS";

			spawnedReward3D = Instantiate(coinPrefab, container3D);
			Helpers.SetLayerRecursively(spawnedReward3D, (int)LAYERS.BOXART_ONLY);

			// Coins are placed with the GemPack row; no coin row exists in CSVRows.
			cardTransforms[CSVRows.GemPack].UpdateTransform(spawnedReward3D.transform);
			break;
		default:
			throw new UnityException("Unhandled Item Type " + a_reward.itemType);
		}
		// Puts every model spawned above on the box-art layer, including the power gel, colour
		// blob and rune, which are not moved in their own cases. For equipment on the mannequin
		// this value is null, and the mannequin's layer was set earlier.
		if (spawnedReward3D != null)
		{
			Helpers.SetLayerRecursively(spawnedReward3D, (int)LAYERS.BOXART_ONLY);
		}

		// Play animation 
		if (a_playAnim)
		{
			switch (a_position)
			{
			case Positions.Left:
				anim.Play(animNameLeft);
				break;
			case Positions.Middle:
				anim.Play(animNameMiddle);
				break;
			case Positions.Right:
				anim.Play(animNameRight);
				break;
			default:
				throw new UnityException("Unhandled Position " + a_position);
			}
		}
	}

	/// <summary>
	/// Maps each of the four rarities to its gem pack prefab and throws for any other value.
	/// </summary>
	GameObject GetGemPackPrefab(ItemRarities a_rarity)
	{
		switch (a_rarity)
		{
		case ItemRarities.Common:
			return gemPackPrefabCommon;
		case ItemRarities.Rare:
			return gemPackPrefabRare;
		case ItemRarities.Legendary:
			return gemPackPrefabLegendary;
		case ItemRarities.Mythic:
			return gemPackPrefabMythic;
		default:
			throw new UnityException("Unhandled Item Rarity " + a_rarity);
		}
	}

	/// <summary>
	/// Finds the first entry in weaponsSingleHanded whose id matches. If none matches, it logs an
	/// error and returns null, which Populate passes on to EquipItems.
	/// </summary>
	UnlockableWeapon GetWeaponPrefab(string a_itemId)
	{
		for (var i = 0; i < Global.settings.weaponsSingleHanded.Count; i++)
		{
			var cosmeticWeapon = Global.settings.weaponsSingleHanded[i];
			if (cosmeticWeapon.id == a_itemId)
			{
				return cosmeticWeapon;
			}
		}

		// This should never happen
		Debug.LogError("Could not find " + a_itemId + " in GlobalSettings prefab list");
		return null;
	}

	/// <summary>
	/// Finds the first entry in the given hat, face or tail list whose id matches. It is also used
	/// to fetch the "no item" defaults, and it logs an error and returns null when nothing matches.
	/// </summary>
	UnlockablePrefab GetEquipmentPrefab(string a_itemId, UnlockablePrefabList a_list)
	{
		for (var i = 0; i < a_list.Count; i++)
		{
			var unlockablePrefab = a_list[i];
			if (unlockablePrefab.id == a_itemId)
			{
				return unlockablePrefab;
			}
		}

		// This should never happen
		Debug.LogError("Could not find " + a_itemId + " in GlobalSettings prefab list");
		return null;
	}
	/// <summary>
	/// If no colour matches it returns null, and Populate then throws when it reads
	/// colour.innerMaterial.
	/// </summary>
	UnlockableColour GetColour(string a_itemId, UnlockableColourList a_list)
	{
		for(var i = 0; i < a_list.Count; ++i)
		{
			var unlockableColour = a_list[i];
			if(unlockableColour.id == a_itemId)
			{
				return unlockableColour;
			}
		}
		Debug.LogError("Could not find " + a_itemId + " in GlobalSettings prefab list");
		return null;
	}
}
