using UnityEngine;

/// <summary>
/// A chest screen title for one rarity; registers its object so the chest screen can show the
/// title of the chest in view. Must be active when the scene starts so Awake registers it.
/// </summary>
public class ChestScreenRarityTitle : MonoBehaviour
{
	[SerializeField] ChestTypes rarity;

	public static GameObject commonInstance;
	public static GameObject rareInstance;
	public static GameObject epicInstance;
	public static GameObject legendaryInstance;

	void Awake()
	{
		switch (rarity)
		{
		case ChestTypes.Common:
			commonInstance = gameObject;
			break;
		case ChestTypes.Rare:
			rareInstance = gameObject;
			break;
		case ChestTypes.Epic:
			epicInstance = gameObject;
			break;
		case ChestTypes.Legendary:
			legendaryInstance = gameObject;
			break;
		}
	}
}
