/*
 * Holds references to two notification icons and has no behaviour of its own.
 */
using UnityEngine;

public class MainMenuScrollNav : MonoBehaviour {

	public NotiIconWithChildren notiIconUpgrades;
	public NotiIconWithChildren notiIconLoadout;

}
