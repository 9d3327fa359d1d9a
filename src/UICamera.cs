using UnityEngine;

/// <summary>
/// Publishes this Camera statically; the last one to wake wins.
/// </summary>
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour {

	public static Camera instance;

	// Use this for initialization
	void Awake () {
		instance = GetComponent<Camera>();
	}
}
