/*
 * Caches the sibling Text component in Awake and throws if it is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILabelBase : MonoBehaviour
{
	protected Text labelText;
	
	protected virtual void Awake()
	{
		labelText = GetComponent<Text>();

		if(labelText == null)
		{
			throw new UnityException("Could not find Text component attached to '" + gameObject.name + "'");
		}
	}
}
