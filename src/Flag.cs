/*
 * Tracks which player holds the flag through static state shared by every instance. Each flag
 * object also replays a pulse effect on a timer and, on the owning client, sends an AddScore RPC
 * to all clients. A remotely reported collection takes the flag only when nobody holds it or its
 * timestamp is earlier than the recorded one. Init must run before the object is enabled and
 * updated, since those steps read parentPlayer and the loaded values.
 */
using UnityEngine;

public class Flag : MonoBehaviour
{
    [SerializeField]
    private GameObject pulsePFX;

    internal Controller parentPlayer;

    // receive initial values and writes the values
    #region Values
    
    // score interval

    private float scorePeriod;

    // score amount

    private byte scoreAmount;

    #endregion

    // player timing between score intervals
    private float nextTimeToAddScore;

    // still undecided grace time for keeping the flag without punishment
    private float initialGraceTime;

    // punish interval

    private float punishPeriod;

    // player timing between punishment interval
    private float nextTimeToPunishPlayer;


    public static Player playerHoldingFlag
    {
        get;
        private set;
    }

    public static double lastCollectedTime
    {
        get;
        private set;
    }

    /// <summary>
    /// The earlier timestamp wins. If the holder collected at 12.0 and a claim stamped 11.5
    /// arrives, the holder's flag is deactivated and the claimant takes over. An equal or later
    /// timestamp returns false and changes nothing.
    /// </summary>
    public static bool OnCollectedRemote(Player a_player, double a_collectedTime)
    {
        if (playerHoldingFlag == null || a_collectedTime < lastCollectedTime)
        {
            if (playerHoldingFlag != null)
            {
                playerHoldingFlag.FlagDeactivateIfHolding();
            }

            playerHoldingFlag = a_player;
            lastCollectedTime = a_collectedTime;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike the remote path, this sets the holder without comparing timestamps, then picks the
    /// team feed message by comparing the holder's team with the local player's.
    /// </summary>
    public static void OnCollectedLocal(Player a_player, double a_collectedTime)
    {
        playerHoldingFlag = a_player;
        lastCollectedTime = a_collectedTime;

		if (a_player.controller.isMe)
			LogStashData.Instance.holdBallCount++;

        if (HUDManager.instance.teamFeed != null)
        {
            if (playerHoldingFlag.controller.team == PlayerController.localInstance.team)
            {
                HUDManager.instance.teamFeed.ShowOwnTeamHasFlag();
            }
            else
            {
                HUDManager.instance.teamFeed.ShowOtherTeamHasFlag();
            }
        }
    }

    public static void LateJoinerSetFlagBearer(Player a_player)
    {
        playerHoldingFlag = a_player;
    }

    public static void OnDropped()
    {
        playerHoldingFlag = null;
    }

    public void Init(Controller _parentPlayer)
    {
        parentPlayer = _parentPlayer;

        scorePeriod = Variables.GetFloat("FlagScorePeriod");
        scoreAmount = (byte)Variables.GetInt("FlagScoreAmount");
        initialGraceTime = Variables.GetFloat("FlagInitialGraceTime");
    }

    void OnEnable()
    {
        // Timers reset only for the owning, non-bot client. Other clients keep their earlier
        // values.
        if (parentPlayer != null && parentPlayer.pv.isMine && parentPlayer.isBot == false)
        {
            // Zero makes the first Update pulse and score at once.
            nextTimeToAddScore = 0.0f;

            // calculates next time to punish the player
            nextTimeToPunishPlayer = Time.time + initialGraceTime;
        }
    }

    void Update()
    {
        if (Time.time > nextTimeToAddScore)
        {
            // With a period of 2, a check that passes at 10.1 schedules the next one for 12.1.
            nextTimeToAddScore = Time.time + scorePeriod;

            // start effect
            if (pulsePFX != null)
            {
                // Toggling off then on restarts the effect even if it is still active.
                pulsePFX.SetActive(false);
                pulsePFX.SetActive(true);
            }

            // The effect plays on every client, but only the owner sends the score RPC.
            if (!PhotonGameController.instance.isGameEnded && parentPlayer.isMine)
            {
                // updates player score
                parentPlayer.pv.RPC("AddScore", PhotonTargets.All, new object[] { scoreAmount });
            }
        }
    }
}
