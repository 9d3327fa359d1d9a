/*
 * Hidden target that reports whether a drag was released over it, by raycasting at the screen
 * position and looking for its own collider among the hits.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CancelStickAimButton : MonoBehaviour
{
	//------------------------------------------
	// Members

	Rect? 		rect;

	Collider	collider;

	public static CancelStickAimButton	instance;

	//------------------------------------------
	// My Functions

	void Awake()
	{
		// Registered before the object is hidden, so callers can reach it while it is inactive.
		instance = this;

		gameObject.SetActive(false);

		this.collider = GetComponent<Collider>();
	}

	public bool IsReleaseOnCancelButton(Vector3 a_pressPosition)
	{
		RaycastHit[] hits = Helpers.CheckForTouchingGameObject( a_pressPosition );

		if ( this.rect == null )
			this.rect = Helpers.RectTransformToScreenSpace(transform as RectTransform);

		for ( int i = 0; i < hits.Length ; ++i )
		{
			if ( hits[ i ].collider == this.collider )
			{
				return true;
			}
		}

		return false;
	}

}
