using UnityEngine;

/// <summary>
/// The 3D chest: its animator, the effect played as it opens, and the materials and objects that
/// show its rarity.
/// </summary>
public class LootBox : MonoBehaviour
{
	public Animator lootBoxAnimator;
	public GameObject openPFX;

	[SerializeField] Renderer[] chestRenderers = new Renderer[0];
	[SerializeField] Renderer[] keyRenderers = new Renderer[0];
	/// <summary>
	/// Indexed by ChestTypes; only the entry for the current type is active.
	/// </summary>
	[SerializeField] GameObject[] rarityHierarchies = new GameObject[0];

	void Awake()
	{
		if (lootBoxAnimator == null)
		{
			lootBoxAnimator = GetComponentInChildren<Animator>();
		}
	}

	public void SetType(ChestTypes a_chestType)
	{
		for (int i = 0; i < rarityHierarchies.Length; i++)
		{
			rarityHierarchies[i].SetActive(i == (int)a_chestType);
		}
	}

	public void SwapMaterials(Material a_chestMaterial, Material a_keyMaterial)
	{
		for (int i = 0; i < chestRenderers.Length; i++)
		{
			chestRenderers[i].sharedMaterial = a_chestMaterial;
		}
		for (int i = 0; i < keyRenderers.Length; i++)
		{
			keyRenderers[i].sharedMaterial = a_keyMaterial;
		}
	}
}
