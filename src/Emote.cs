using UnityEngine;

[RequireComponent(typeof (Animator))]
public class Emote : MonoBehaviour
{
	//------------------------------------------
	// Members

	public float 		displayTime;	// how long it should appear right for once fully appeared (animation duration)
	public Animator		animator;		// used to control making it appear

	Player				playerToTrack;
	Vector2				offset;

	//------------------------------------------
	// My Functions

	public void Initialise( Player a_playerToTrack, Vector2 a_offset )
	{
		playerToTrack = a_playerToTrack;
		offset = a_offset;
	}

	void Update()
	{
		// The offset is in canvas units and is added after projecting the player's world position.
		if (playerToTrack)
		{
			Vector3 newPosition = (Vector3)Helpers.WorldToCanvas( playerToTrack.position ) + (Vector3)offset;
			transform.localPosition = newPosition;
		}
	}

}
