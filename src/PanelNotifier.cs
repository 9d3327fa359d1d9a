using System;
using UnityEngine;

/// <summary>
/// Lets a button fire a set of panel transitions picked in the inspector.
/// </summary>
public class PanelNotifier : MonoBehaviour
{
	[Serializable]
	public class PanelTransition
	{
		public PanelID panel;
		public string transition = "On";
	}

	[SerializeField] PanelTransition[] transitions = new PanelTransition[0];

	public void TransitionAll()
	{
		for (int i = 0; i < transitions.Length; i++)
		{
			PanelManager.Instance.Transition(transitions[i].panel, transitions[i].transition);
		}
	}
}
