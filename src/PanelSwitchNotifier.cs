using UnityEngine;

/// <summary>
/// Lets a button switch screens: the panels to disable go first, then the panels to enable.
/// </summary>
public class PanelSwitchNotifier : MonoBehaviour
{
	[SerializeField] PanelID[] panelsToDisable = new PanelID[0];
	[SerializeField] PanelID[] panelsToEnable = new PanelID[0];

	public void Switch()
	{
		for (int i = 0; i < panelsToDisable.Length; i++)
		{
			PanelManager.Instance.DisableScreen(panelsToDisable[i]);
		}
		for (int i = 0; i < panelsToEnable.Length; i++)
		{
			PanelManager.Instance.EnableScreen(panelsToEnable[i]);
		}
	}
}
