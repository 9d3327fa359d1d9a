/*
 * Randomize keeps the serialized transform's X and Y Euler angles and sets its Z angle to a random
 * value from 0 to 360 degrees.
 */
using UnityEngine;

public class GiveRandomZRotation : MonoBehaviour {

    [SerializeField]
    private Transform transform;

	public void Randomize() {
		Vector3 rot = transform.rotation.eulerAngles;
		transform.rotation = Quaternion.Euler(rot.x, rot.y, Random.Range(0.0f,360.0f));
	}
}
