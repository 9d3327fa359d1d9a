/*
 * Shared access point to a set of go-to-store buttons. On enable, the buttons are switched off
 * while the HasPlayedTutorial stat is below 4.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICurrencyController : MonoBehaviour
{

    [SerializeField] private Button[] goToStoreButtons;

    public static UICurrencyController instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        if( PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial) < 4)
        {
            SetButtonsEnabled(false);
        }
    }

    public void SetButtonsEnabled( bool a_enabled )
    {
        for (int i = 0; i < goToStoreButtons.Length; i++)
        {
            // Only the Button component is toggled, so the buttons stay visible but ignore clicks.
            goToStoreButtons[i].enabled = a_enabled;
        }
    }

}
