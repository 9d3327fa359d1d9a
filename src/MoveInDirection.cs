/*
 * Moves the object each frame by direction times speed, independent of frame rate.
 */
using UnityEngine;

public class MoveInDirection : MonoBehaviour {

	public Vector3 direction;
	public float speed;
	
	void Update ()
	{
		transform.position += direction * Time.deltaTime * speed;
	}
}
