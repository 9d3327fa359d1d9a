/*
 * Holds the state of one spawned UI text: its GameObject and cached Text component, a transform
 * plus the world position it had at construction, remaining display time, an integer value and an
 * updateable flag.
 */
using UnityEngine;
using UnityEngine.UI;

class EventText
{
	public GameObject spawnedText;
	public Text spawnedTextText;
	public Transform followTransform;
	public float timeLeftToDisplay;
	public Vector3 lastFollowObjectWorldTransform;
	public int value;
	public bool updateable;

	public EventText(GameObject a_spawnedText, Transform a_followTransform, float a_timeToDisplay, bool a_updateable, int a_value)
	{
		spawnedText = a_spawnedText;
		spawnedTextText = a_spawnedText.GetComponent<Text>();
		followTransform = a_followTransform;
		timeLeftToDisplay = a_timeToDisplay;
		lastFollowObjectWorldTransform = a_followTransform.position;
		updateable = a_updateable;
		value = a_value;
	}
}
