using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Player feed messages handling.
/// </summary>
/// <seealso cref="UnityEngine.MonoBehaviour" />
public class TeamFeed : MonoBehaviour
{
    /// <summary>
    /// The message text
    /// </summary>
    [SerializeField, Header("Hierarchy")]
    private Text messageLabel;

    /// <summary>
    /// The animator
    /// </summary>
    [Header("Animation")]
    [SerializeField]
    private Animator anim;
	
	/// <summary>
    /// The color used for the text when it's an positive message for our team
    /// </summary>
	[SerializeField, Header("Pop-up message tuning")]
    private Color textColorOwnTeam = Color.green;

    /// <summary>
    /// The color used for the text when it's an negative message for our team
    /// </summary>
    [SerializeField]
    private Color textColorOtherTeam = Color.red;

    /// <summary>
    /// The color for neutral text
    /// </summary>
    [SerializeField]
    private Color textColorNeutral = Color.white;

    /// <summary>
    /// The time in seconds that the pop-up message remains on screen
    /// </summary>
    [SerializeField]
    private float displayDuration = 3f;

    /// <summary>
    /// The name of the enable animation
    /// </summary>
    [SerializeField]
    private string enableAnimationName = "Enable";

    /// <summary>
    /// The name of the disable animation trigger.
    /// </summary>
    [SerializeField]
    private string disableTriggerName = "Disable";

    /// <summary>
    /// The time to disable at
    /// </summary>
    private float timeToDisable = 0;

    private void Update()
    {
        // Zero means no message is pending, so the disable trigger fires once per Show.
        if( timeToDisable != 0 && Time.time > timeToDisable)
        {
            timeToDisable = 0;
            anim.SetTrigger(disableTriggerName);
        }
    }

    /// <summary>
    /// A null a_ownTeam uses the neutral colour, true uses the own-team colour and false the
    /// other-team colour.
    /// </summary>
    public void Show(bool? a_ownTeam, string a_message)
    {
        messageLabel.text = a_message;
        if (a_ownTeam == null)
        {
            messageLabel.color = textColorNeutral;
        }
        else
        {
            messageLabel.color = a_ownTeam.Value ? textColorOwnTeam : textColorOtherTeam;
        }
        // Calling again while shown replaces the text and restarts the full display time.
        timeToDisable = Time.time + displayDuration;
        gameObject.SetActive(true);
        anim.Play(enableAnimationName);
    }

    public void ShowOwnTeamHasFlag()
    {
        Show(true, "YOUR TEAM HAS THE PIP!");
    }

    public void ShowOwnTeamHasDroppedFlag()
    {
		Show(false, "YOUR TEAM HAS DROPPED THE PIP!");
	}

    public void ShowOtherTeamHasFlag()
    {
		Show(false, "THE ENEMY TEAM HAS THE PIP!");
	}

    public void ShowOtherTeamHasDroppedFlag()
    {
		Show(true, "THE ENEMY TEAM HAS DROPPED THE PIP!");
	}
	
	       public void ShowOwnTeamIsWinning()
    {
        Show(true, "YOUR TEAM HAS GAINED THE LEAD!");
    }

    public void ShowOwnTeamIsLosing()
    {
        Show(false, "YOUR TEAM HAS LOST THE LEAD!");
	}

    public void ShowOwnTeamCloseVictory()
    {
		Show(true, "YOUR TEAM IS CLOSE TO VICTORY!");
	}

    public void ShowOtherTeamCloseVictory()
    {
		Show(false, "THE ENEMY TEAM IS CLOSE TO VICTORY!");
	}

	public void ShowFlagSpawned()
    {
		Show(null, "THE GOLDEN PIP HAS SPAWNED!");
    }

    public void ShowPlayerDisconnected(string a_playerName)
    {
        Show(false, a_playerName +" HAS DISCONNECTED");
    }

    public void ShowFlagAboutToSpawn(int a_timeUntilSpawn)
    {
        Show(null, "THE GOLDEN PIP WILL SPAWN IN " + a_timeUntilSpawn + " SECONDS!");
    }

    public void ShowTimeRemaining(int a_time)
    {
        Show(null, a_time + " SECONDS REMAINING!");
    }

    public void ShowPlayerKillStreak(Controller a_player)
    {
        // Only kill counts with an entry in the popup stats produce a message, so other streak
        // lengths show nothing.
        if(KillChainPopupsStats.statsById.ContainsKey(a_player.killsThisLife))
        {
            if(a_player == PlayerController.localInstance)
            {
                Show(true, StaticStrings.KillChainStarts.self + KillChainPopupsStats.statsById[a_player.killsThisLife].KillChainName);
            }
            else
            {
                // Without teams every other player's streak counts as bad news for the local
                // player.
                Show(GameModeManager.instance.teamsEnabled && a_player.team == PlayerController.localInstance.team, a_player.playerNameString + StaticStrings.KillChainStarts.others + KillChainPopupsStats.statsById[a_player.killsThisLife].KillChainName);
            }
        }
    }

    /// <summary>
    /// Disables the message
    /// </summary>
    public void DisableAnimComplete()
    {
        // Called when the disable animation finishes, not on the timer, so the outro can play
        // first.
        gameObject.SetActive(false);
    }
}
