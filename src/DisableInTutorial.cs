/*
 * At Start, hides its GameObject in tutorial modes, as chosen by two inspector flags.
 */
using UnityEngine;

public class DisableInTutorial : MonoBehaviour
{
    [SerializeField]
    private bool firstTimeTutorialOnly = false;
    [SerializeField]
    private bool disableIn5v5TutorialAsWell = false;

    private void Start()
    {
        //Check for the general tutorial modes
        if (GameModeManager.instance.inTutorial)
        {
            // With firstTimeTutorialOnly set, the object stays active once TutorialManager reports
            // the tutorial as played; without it, any tutorial hides the object.
            if (!firstTimeTutorialOnly || !TutorialManager.HasPlayedTutorial())
            {
                gameObject.SetActive(false);
            }
        }

        //Check for the 5v5 tutorial if applicable
        else if(disableIn5v5TutorialAsWell && GameModeManager.instance.gameMode == GameModeManager.GameMode.TEAM_5V5_TUTORIAL)
        {
            gameObject.SetActive(false);
        }
    }
}
