/*
 * Keeps the in-match scoreboard as a single scene-wide instance. In free-for-all, joining
 * controllers get pooled entry rows, and a coroutine re-sorts them on a fixed interval, moves each
 * row to its rank and hands the leader indicator to the highest-level living player. In team mode
 * no rows are made; OnScoreAdded adds to the two team totals, shows feed messages when a team
 * nears the win score or takes the lead, and has the master client broadcast the game end. Each
 * entry row animates itself toward its rank's slot, and only the top rows, plus the local player's
 * own row, stay visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HUDScoreboard : MonoBehaviour
{
    public static HUDScoreboard instance;

    [Header("Hierarchy")]
    [SerializeField]
    private GameObject freeForAllModeContainer;
    [SerializeField]
    private GameObject teamModeContainer;
    [Header("Free-For-All Mode")]
    [SerializeField]
    private GameObject entryPrefab;
    [Header("Team Mode")]
    [SerializeField]
    private Text ownTeamsScoreLabel;
    [SerializeField]
    private Animator ownTeamScoreAnim;
    [SerializeField]
    private Text otherTeamsScoreLabel;
    [SerializeField]
    private Animator otherTeamScoreAnim;

    /// <summary>
    /// The own team's score is held as two parts whose sum is the real value.
    /// </summary>
    internal int ownTeamsScore_part1 = 0;
    internal int ownTeamsScore_part2 = 0;
    internal int ownTeamsScore
    {
        get
        {
            return ownTeamsScore_part1 + ownTeamsScore_part2;
        }
        set
        {
            // The setter splits the value at a random point: for 7, rand is between 0 and 6, say
            // 3, giving parts 3 and 4, and the getter returns 7 again.
            int rand = UnityEngine.Random.Range(0, value);
            ownTeamsScore_part1 = rand;
            ownTeamsScore_part2 = value - rand;
        }
    }
    internal int otherTeamsScore = 0;

    /// <summary>
    /// Player id that last received the leader indicator, so it is only updated when the leader
    /// changes.
    /// </summary>
    private int highestLevelPlayerId = 0;

    [SerializeField]
    private float refreshRateFreeForAll = 1;
    [SerializeField]
    private float refreshRateTeamMode = 0.5f;
    [SerializeField]
    private int entriesToShow = 6;

    private List<Controller> controllers = new List<Controller>();
    public Dictionary<int, HUDScoreboardEntry> entries = new Dictionary<int, HUDScoreboardEntry>();

    /// <summary>
    /// Highest level seen in the current refresh pass; -1 after the leader leaves.
    /// </summary>
    private int highestLevel = -1;
    private RecycleStack recyclePool = new RecycleStack();

    /// <summary>
    /// Sorts best first: higher score, then higher level, then higher xp, then higher health (only
    /// when both have a controlled player), then higher PlayerId. For scores 5 and 3,
    /// y.score.CompareTo(x.score) is -1 when x has 5, so x comes first.
    /// </summary>
    public static System.Comparison<Controller> ScoreComparison = delegate (Controller x, Controller y)
    {
        int result = y.score.CompareTo(x.score);
        if (result == 0)
        {
            result = y.level.CompareTo(x.level);
            if (result == 0)
            {
                result = y.xp.CompareTo(x.xp);
                if (result == 0 && y.controlledPlayer != null && x.controlledPlayer != null)
                {
                    result = y.controlledPlayer.health.CompareTo(x.controlledPlayer.health);
                    if (result == 0)
                    {
                        result = y.PlayerId.CompareTo(x.PlayerId);
                    }
                }
            }
        }
        return result;
    };

    private void Awake()
    {
        if (instance != null)
        {
            throw new UnityException("Singleton instance already exists");
        }
        instance = this;
    }

    private void Start()
    {
        freeForAllModeContainer.SetActive(!GameModeManager.instance.teamsEnabled);
        teamModeContainer.SetActive(GameModeManager.instance.teamsEnabled);

        // Team mode has no per-player rows, so the refresh loop runs only in free-for-all.
        if (!GameModeManager.instance.teamsEnabled)
        {
            StartCoroutine(RefreshLoopFFA());
        }
    }

    /// <summary>
    /// Loops until the game ends, waiting the refresh interval before each pass; the WaitForSeconds
    /// is made once and reused.
    /// </summary>
    private IEnumerator RefreshLoopFFA()
    {
        var pause = new WaitForSeconds(refreshRateFreeForAll);
        while (true)
        {
            yield return pause;

            if (PhotonGameController.instance.isGameEnded)
            {
                break;
            }

            controllers.Sort(ScoreComparison);

            // Reset to 0 each pass, so a player must be above level 0 to become leader.
            highestLevel = 0;

            // Go through the list
            for (int i = 0; i < controllers.Count; ++i)
            {
                Controller controller = controllers[i];
                int id = controller.PlayerId;
                // Each controller must already have an entry under its PlayerId, added in
                // OnPlayerJoined; the sorted index becomes its rank.
                entries[id].Refresh(i);

                // Check for current leader
                if (controller.controlledPlayer != null)
                {
                    int level = controller.level;

                    // Strictly greater means that on a level tie the player sorted earlier, by
                    // score, keeps the lead; players without a controlled player are not
                    // considered.
                    if (level > highestLevel)
                    {
                        // Change current leader
                        if (id != highestLevelPlayerId)
                        {
                            Player.UpdateLeaderIndicator(id);
                            highestLevelPlayerId = id;
                        }

                        highestLevel = level;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only team mode is handled; free-for-all scores are picked up by the refresh loop instead.
    /// </summary>
    public void OnScoreAdded(Controller a_controllerGettingScore, byte a_scoreAmount)
    {
        if (!GameModeManager.instance.teamsEnabled)
        {
            return;
        }

        int scoreToWin = GameModeManager.instance.GetScoreToWin();
        // Threshold for the close-victory message; with a win score of 50 and a setting of 10 it
        // is 40.
        int scoreBeforeObtainingMajority = scoreToWin - Variables.GetInt("ScoreBeforeAlmostWinning");

        // Update score to display
        if (a_controllerGettingScore.team == PlayerController.localInstance.team)
        {
            int prevScore = ownTeamsScore;

            ownTeamsScore += a_scoreAmount;
            // Fires only on the score that crosses the threshold, for example going from 38 to 41,
            // so the message shows once.
            if (prevScore < scoreBeforeObtainingMajority && ownTeamsScore >= scoreBeforeObtainingMajority)
            {
                HUDManager.instance.teamFeed.ShowOwnTeamCloseVictory();
            }

            // Shows the message only when this score takes the lead from a tie or from behind.
            if (ownTeamsScore > otherTeamsScore && prevScore <= otherTeamsScore)
            {
                HUDManager.instance.teamFeed.ShowOwnTeamIsWinning();
            }

            // The label never shows more than the win score, even if the last points overshoot it.
            ownTeamsScoreLabel.text = ownTeamsScore >= GameModeManager.instance.GetScoreToWin() ? GameModeManager.instance.GetScoreToWin().ToString() : ownTeamsScore.ToString();
            if (ownTeamScoreAnim != null)
            {
                ownTeamScoreAnim.Play("Pulse");
            }

            // Send win message if necessary
            if (ownTeamsScore >= GameModeManager.instance.GetScoreToWin())
            {
                // Every client updates its own display, but only the master client sends GameEnded
                // to all, so it goes out once.
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonGameController.instance.photonView.RPC("GameEnded", PhotonTargets.All);
                }
            }
        }
        else
        {
            int prevScore = otherTeamsScore;

            otherTeamsScore += a_scoreAmount;
            if (prevScore < scoreBeforeObtainingMajority && otherTeamsScore >= scoreBeforeObtainingMajority)
            {
                HUDManager.instance.teamFeed.ShowOtherTeamCloseVictory();
            }

            if (otherTeamsScore > ownTeamsScore && prevScore <= ownTeamsScore)
            {
                HUDManager.instance.teamFeed.ShowOwnTeamIsLosing();
            }

            otherTeamsScoreLabel.text = otherTeamsScore >= GameModeManager.instance.GetScoreToWin() ? GameModeManager.instance.GetScoreToWin().ToString() : otherTeamsScore.ToString();
            if (otherTeamScoreAnim != null)
            {
                otherTeamScoreAnim.Play("Pulse");
            }

            // Send win message if necessary
            if (otherTeamsScore >= GameModeManager.instance.GetScoreToWin())
            {
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonGameController.instance.photonView.RPC("GameEnded", PhotonTargets.All);
                }
            }
        }
    }

    private void OnDestroy()
    {
        recyclePool.Clear();
    }

    /// <summary>
    /// Only free-for-all matches still in progress get rows; entries are reused from the pool and
    /// keyed by PlayerId, and Dictionary.Add throws if that id already has an entry.
    /// </summary>
    public void OnPlayerJoined(Controller a_controller)
    {
        if (GameModeManager.instance.teamsEnabled)
        {
            return;
        }

        if (PhotonGameController.instance.isGameEnded)
        {
            return;
        }

        controllers.Add(a_controller);
        Transform entry = recyclePool.RetrieveOrCreate(entryPrefab).transform;
        
        Helpers.ParentAndResetTransform(entry, freeForAllModeContainer.transform);
        var entryComponent = entry.GetComponent<HUDScoreboardEntry>();
        entryComponent.Init(a_controller, entriesToShow);
        entries.Add(a_controller.PlayerId, entryComponent);
    }

    public void RefreshEntryColor(Controller a_controller)
    {
        if (GameModeManager.instance.teamsEnabled)
        {
            return;
        }

        if (PhotonGameController.instance.isGameEnded)
        {
            return;
        }

        // Searches rows by controller, not by id, and stops at the first match.
        foreach (var entry in entries.Values)
        {
            if (entry.controller == a_controller)
            {
                entry.RefreshColor();
                break;
            }
        }
    }

    public void OnPlayerLeft(Controller a_controller)
    {
        if (GameModeManager.instance.teamsEnabled)
        {
            return;
        }

        if (a_controller == null)
        {
            return;
        }

        if (PhotonGameController.instance.isGameEnded)
        {
            return;
        }

        int id = a_controller.PlayerId;
        if (entries.ContainsKey(id))
        {
            // Clearing the leader record makes the next refresh pass choose and announce a new
            // leader.
            if (id == highestLevelPlayerId)
            {
                highestLevelPlayerId = 0;
                highestLevel = -1;
            }

            HUDScoreboardEntry entry = entries[id];
            controllers.Remove(a_controller);
            entries.Remove(id);

            // The row returns to the pool for reuse by a later joiner instead of being destroyed.
            if (entry != null && entry.gameObject != null)
            {
                recyclePool.Recycle(entry.gameObject);
            }
        }
    }
}

public class HUDScoreboardEntry : MonoBehaviour
{
    [Header("Hierarchy")]
    [SerializeField]
    private Text positionText;
    [SerializeField]
    private Text playerNameText;
    [SerializeField]
    private Text scoreText;

    [Header("Movement")]
    [SerializeField]
    private float topMostYPos = -40;
    [SerializeField]
    private float rowHeight = 30;
    [SerializeField]
    private AnimationCurve moveCurve;
    [SerializeField]
    private float moveSpeed = 1;

    private RectTransform rectTransform;

    /// <summary>
    /// Start and target y of the current slide, and its progress from 0 to 1 that drives Update.
    /// </summary>
    private float moveFromY;
    private float moveToY;
    private float moveProgess;
    private Vector2 anchoredPos;

    private int highestPosToShow;

    /// <summary>
    /// Zero-based rank; -1 until the first Refresh, so that first call always places the row.
    /// </summary>
    internal int position = -1;
    private int score = -1;

    public Controller controller { get; private set; }

    /// <summary>
    /// Prepares a pooled row for a new controller; the name is cleared so the first Refresh fills
    /// it in.
    /// </summary>
    public void Init(Controller a_playerController, int a_highestPosToShow)
    {
        controller = a_playerController;
        highestPosToShow = a_highestPosToShow;
        position = -1;

        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        anchoredPos = new Vector2(0, highestPosToShow);

        playerNameText.text = string.Empty;
        RefreshColor();
    }

    public void RefreshColor()
    {
        // Check for own player
        if (controller.isMine && !controller.isBot)
        {
            // The name check keeps a reused row from having the suffix added again.
            if (!gameObject.name.Contains("OWN"))
            {
                gameObject.name += " (OWN PLAYER)";
            }
            playerNameText.color = GameModeManager.instance.teamsEnabled ? Global.settings.allyNameColour : Color.yellow;
        }
        // Player not own
        else
        {
            if (GameModeManager.instance.teamsEnabled)
            {
                bool isAllyPlayer = controller.team == PlayerController.localInstance.team;
                playerNameText.color = isAllyPlayer ? Global.settings.allyNameColour : Global.settings.enemyNameColour;
            }
            else
            {
                playerNameText.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Row y for a zero-based rank: with topMostYPos -40 and rowHeight 30, rank 2 sits at -100.
    /// </summary>
    private float GetScoreboardPosY(int a_position)
    {
        return topMostYPos - (a_position * rowHeight);
    }

    public void Refresh(int a_position)
    {
        if (string.IsNullOrEmpty(playerNameText.text))
        {
            playerNameText.text = controller.playerNameString;
        }

        int cscore = controller.score;
        // Text is rebuilt only when the score or rank changes, not on every refresh pass.
        if (score != cscore)
        {
            score = cscore;
            scoreText.text = score.ToString();
        }

        if (position != a_position)
        {
            position = a_position;
            // Shown rank is one-based.
            positionText.text = (position + 1).ToString();

            // Rows ranked inside the shown count slide from where they are to their slot; setting
            // progress to 0 starts the animation in Update.
            if (position < highestPosToShow)
            {
                controller.isInScoreboard = true;

                // Should be visible, start animation if not already visible
                moveFromY = anchoredPos.y;
                moveToY = GetScoreboardPosY(position);
                moveProgess = 0;
                gameObject.SetActive(true);
            }
            else
            {
                controller.isInScoreboard = false;

                if (controller.isMine && !controller.isBot)
                {
                    // The local player's row stays visible half a row below the last shown slot:
                    // with 6 shown, -40 - 6.5 * 30 = -235.
                    anchoredPos.y = topMostYPos - ((highestPosToShow + 0.5f) * rowHeight);
                }
                else
                {
                    gameObject.SetActive(false);
                    anchoredPos.y = GetScoreboardPosY(position);
                }
                rectTransform.anchoredPosition = anchoredPos;
            }
        }
    }

    /// <summary>
    /// Moves the row each frame while a slide is unfinished; moveSpeed 1 finishes in one second.
    /// Progress is clamped to 1, and LerpUnclamped lets the curve overshoot the target.
    /// </summary>
    private void Update()
    {
        if (moveProgess < 0.999999f)
        {
            moveProgess += moveSpeed * Time.deltaTime;
            if (moveProgess > 1)
            {
                moveProgess = 1;
            }
            anchoredPos.y = Mathf.LerpUnclamped(moveFromY, moveToY, moveCurve.Evaluate(moveProgess));
            rectTransform.anchoredPosition = anchoredPos;
        }
    }
}
