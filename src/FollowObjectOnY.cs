/*
 * Keeps this object at its starting X and Z while copying the target's Y position every frame.
 */
using UnityEngine;

public class FollowObjectOnY : MonoBehaviour {
    public Transform target;
    private Vector3 startPosition;

    private void Awake() {
        startPosition = transform.position;
    }

    void Update() {
        transform.position = new Vector3(startPosition.x, target.position.y, startPosition.z);
    }
}
