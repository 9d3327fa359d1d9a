using System;
using UnityEngine;

/// <summary>
/// Shows and hides the scene's menu panels by PanelID. Enabling a panel also enables its
/// otherPanelsToShow; disabling it disables those companions unless another enabled panel still
/// lists them. The Android back key goes to the chest screen that is open.
/// </summary>
public class PanelManager : MonoBehaviour
{
	public static PanelManager Instance;

	/// <summary>
	/// Set in the inspector in any order; from Awake on, indexed by PanelID value, with null for
	/// ids this scene has no panel for.
	/// </summary>
	public Panel[] panels;

	bool[] enabledScreens;

	void Awake()
	{
		Instance = this;

		Panel[] listedPanels = panels ?? new Panel[0];
		int count = Enum.GetValues(typeof(PanelID)).Length;
		panels = new Panel[count];
		enabledScreens = new bool[count];
		for (int i = 0; i < listedPanels.Length; i++)
		{
			if (listedPanels[i] != null)
			{
				panels[(int)listedPanels[i].id] = listedPanels[i];
				enabledScreens[(int)listedPanels[i].id] = listedPanels[i].gameObject.activeSelf;
			}
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (IsScreenEnabled(PanelID.Chest) && ChestRewardScreen.instance != null)
			{
				ChestRewardScreen.instance.OnAndroidBackButtonPushed();
			}
			else if (IsScreenEnabled(PanelID.FreeChestScreen) && FreeChestReward.instance != null)
			{
				FreeChestReward.instance.OnAndroidBackButtonPushed();
			}
		}
	}

	public void EnableScreen(PanelID a_id)
	{
		SetScreen(a_id, true, false);
	}

	public void DisableScreen(PanelID a_id)
	{
		SetScreen(a_id, false, false);
	}

	public void EnableScreenInstant(PanelID a_id)
	{
		SetScreen(a_id, true, true);
	}

	public void DisableScreenInstant(PanelID a_id)
	{
		SetScreen(a_id, false, true);
	}

	public bool IsScreenEnabled(PanelID a_id)
	{
		return enabledScreens[(int)a_id];
	}

	public void DisableAllScreens(bool a_instant)
	{
		for (int i = 0; i < panels.Length; i++)
		{
			if (panels[i] != null && enabledScreens[i])
			{
				enabledScreens[i] = false;
				panels[i].Hide(a_instant);
			}
		}
	}

	/// <summary>
	/// "On" and "Off" enable and disable the panel; any other name is fired as a trigger on its
	/// Animator.
	/// </summary>
	public void Transition(PanelID a_id, string a_transition)
	{
		if (a_transition == "On")
		{
			EnableScreen(a_id);
		}
		else if (a_transition == "Off")
		{
			DisableScreen(a_id);
		}
		else if (panels[(int)a_id] != null)
		{
			panels[(int)a_id].PlayTransition(a_transition);
		}
	}

	void SetScreen(PanelID a_id, bool a_enable, bool a_instant)
	{
		Panel panel = panels[(int)a_id];
		if (panel == null)
		{
			return;
		}

		enabledScreens[(int)a_id] = a_enable;
		if (a_enable)
		{
			panel.Show(a_instant);
		}
		else
		{
			panel.Hide(a_instant);
		}

		for (int i = 0; i < panel.otherPanelsToShow.Length; i++)
		{
			PanelID other = panel.otherPanelsToShow[i];
			if (a_enable && !enabledScreens[(int)other])
			{
				SetScreen(other, true, a_instant);
			}
			else if (!a_enable && enabledScreens[(int)other] && !IsListedByEnabledScreen(other))
			{
				SetScreen(other, false, a_instant);
			}
		}
	}

	bool IsListedByEnabledScreen(PanelID a_id)
	{
		for (int i = 0; i < panels.Length; i++)
		{
			if (panels[i] != null && enabledScreens[i] && Array.IndexOf(panels[i].otherPanelsToShow, a_id) >= 0)
			{
				return true;
			}
		}
		return false;
	}
}
