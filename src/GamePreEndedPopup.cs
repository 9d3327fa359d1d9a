/*
 * Shows a win, lose, draw or free-for-all banner when a match ends. After a configured delay it
 * hides the banner and opens the end-of-round screen, or advances the tutorial instead. It also
 * stops player animations and, on the master client, broadcasts final scores.
 */
using UnityEngine;
using System.Collections;

public class GamePreEndedPopup : MonoBehaviour
{
	public static GamePreEndedPopup instance;
	public GameObject ffaHierarchy;
	public GameObject teamWinHierarchy;
	public GameObject teamLoseHierarchy;
	public GameObject teamDrawHierarchy;

    /// <summary>
    /// Hides every banner at start so that only the one chosen in OnGameEnded appears.
    /// </summary>
    private void Awake()
    {
        instance = this;
        ffaHierarchy.SetActive (false);
        teamWinHierarchy.SetActive (false);
        teamLoseHierarchy.SetActive (false);
        teamDrawHierarchy.SetActive (false);
    }

	public void OnGameEnded ()
	{
		if (GameModeManager.instance.teamsEnabled)
		{
			// Equal team scores, such as 3 to 3, show the draw banner; otherwise the higher side
			// decides win or lose.
			if (HUDScoreboard.instance.ownTeamsScore == HUDScoreboard.instance.otherTeamsScore)
			{
				teamDrawHierarchy.SetActive (true);
			}
			else if (HUDScoreboard.instance.ownTeamsScore > HUDScoreboard.instance.otherTeamsScore)
			{
				teamWinHierarchy.SetActive (true);
			}
			else
			{
				teamLoseHierarchy.SetActive (true);
			}
		}
		else
		{
			ffaHierarchy.SetActive (true);
		}

		StartCoroutine (DelayedShowEORScreen ());

		// Freeze players because they keep swinging their weapon faster and faster!
		for (int i = 0; i < Player.instances.Count; i++)
		{
			// Unity's bool conversion treats destroyed players as false, so they are skipped.
			if (Player.instances [i] && Player.instances [i].artContainer)
            {
                Player.instances [i].artContainer.artObject.playerAnimator.speed = 0;
			}
		}

		// now force scores to be set appropriately (for all players)
		if (PhotonNetwork.isMasterClient)
		{
			for (int i = 0; i < Controller.instances.Count; i++)
			{
				if (Controller.instances [i])
				{
					// Only the master client sends this RPC, so each controller's score reaches
					// every client once through RpcGameEndedSetScore.
					Controller.instances [i].pv.RPC ("RpcGameEndedSetScore", PhotonTargets.All, Controller.instances [i].score);
				}
			}
		}
	}

	IEnumerator DelayedShowEORScreen ()
	{
		// The delay comes from the "DelayBeforeShowingEORScreen" variable.
		yield return new WaitForSeconds (Variables.GetFloat ("DelayBeforeShowingEORScreen"));

		teamDrawHierarchy.SetActive (false);
		teamWinHierarchy.SetActive (false);
		teamLoseHierarchy.SetActive (false);
		ffaHierarchy.SetActive (false);

		// In the tutorial the end-of-round screen is skipped and the tutorial moves to its next
		// step.
		if (!GameModeManager.instance.inTutorial)
		{		
			HUDManager.instance.ShowGameEndedScreen ();
		}
		else
		{
			TutorialManager.instance.AdvanceStep ();
		}
	}
}
