/*
 * Holds a text label and destroys its own game object a given number of seconds after
 * RemoveAfterTime is called.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class YouKilledEntry : MonoBehaviour
{
	public Text name;
	public void RemoveAfterTime(float a_time)
	{
		StartCoroutine(RemoveAfterTimeDelayed(a_time));
	}
	
	IEnumerator RemoveAfterTimeDelayed(float a_time)
	{
		yield return new WaitForSeconds(a_time);
		GameObject.Destroy(gameObject);
	}
}
