/*
 * Marks a one-sided wall; moves opposing allowedMoveDirection are blocked.
 */
using UnityEngine;

public class OneSidedWall : MonoBehaviour {

	public Vector2 allowedMoveDirection;
}
