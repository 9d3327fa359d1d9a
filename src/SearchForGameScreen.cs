/*
 * Shows the matchmaking screen variant for a game mode and lets other code cancel the search
 * through a static entry point. SetGameMode activates only the hierarchy that matches the mode,
 * with both 5v5 modes sharing one, and skips any hierarchy left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchForGameScreen : MonoBehaviour
{

    [SerializeField] private GameObject hierarchyFFA;
    [SerializeField] private GameObject hierarchy2v2;
    [SerializeField] private GameObject hierarchy5v5;
    [SerializeField] private GameObject hierarchyCancelButton;

    private static SearchForGameScreen m_Instance;

    private void Start()
    {
        // The instance is set in Start, so CancelSearching works only after this screen's Start
        // has run. The most recently started instance wins.
        m_Instance = this;
    }

    public void SetGameMode( GameModeManager.GameMode a_gameMode )
    {
        if( hierarchyFFA != null )
        {
            hierarchyFFA.SetActive(a_gameMode == GameModeManager.GameMode.FREE_FOR_ALL);
        }

        if (hierarchy2v2 != null)
        {
            hierarchy2v2.SetActive(a_gameMode == GameModeManager.GameMode.TEAM_2V2);
        }

        if (hierarchy5v5 != null)
        {
            hierarchy5v5.SetActive(a_gameMode == GameModeManager.GameMode.TEAM_5V5 || a_gameMode == GameModeManager.GameMode.TEAM_5V5_TUTORIAL);
        }
    }

    public void DisableCancelButton()
    {
        hierarchyCancelButton.SetActive(false);
    }

    public void Cancel()
    {
        // Cancelling runs the cancel button's onClick listeners, just as a press would.
        hierarchyCancelButton.GetComponent<Button>().onClick.Invoke();
    }

    public static void CancelSearching()
    {
        m_Instance.Cancel();
    }
}
