/*
 * Exposes a unit's animator, its renderer, and the attachment points for weapon, left hand, hat,
 * face and tail.
 */
using UnityEngine;

public class UnitArtObject : MonoBehaviour
{
	public Animator playerAnimator;
	public Renderer renderer;
	public Transform weaponLocator;
	public Transform leftHandLocator;
	public Transform hatLocator;
	public Transform faceLocator;
	public Transform tailLocator;
}
