/*
 * Runs the main navigation bar: it marks the button for the shown panel as selected and slides an
 * arrow under it. SetButtonHighlighted updates every button's interactable flag and animator and
 * remembers the panel, which OnEnable reapplies. Update eases the arrow's x toward the highlighted
 * button each frame. While the HasPlayedTutorial stat is below 4, OnEnable also hides each
 * button's tutorial-disabled objects.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIMainNav : MonoBehaviour
{

    [SerializeField] public UIMainNavButton[] mainNavButtons;

    [SerializeField] private RectTransform arrowRectTrans;

    /// <summary>
    /// The button the arrow slides toward. It keeps its previous value when no button targets the
    /// requested panel.
    /// </summary>
    private int currentHighlightIndex;

    [SerializeField] private float arrowSlideSpeed = 10;

    private PanelID highlightedButton = PanelID.MainMenu;

    /// <summary>
    /// Keeps the arrow's starting y and z, so only x ever changes.
    /// </summary>
    private Vector3 arrowPos;

    public GameObject notificationMarker;

    // Singleton
    public static UIMainNav Instance = null;

    void Awake()
    {
        if ( Instance == null)
        {
            Instance = this;
        }

        // Set position
        arrowPos = arrowRectTrans.position; 

    }

    void OnEnable()
    {
        SetButtonHighlighted(highlightedButton);
        bool isInFTUE = PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial) < 4;
        if( isInFTUE == true )
        {
            for ( int i = 0; i < mainNavButtons.Length;i++ )
            {
                for( int j = 0; j < mainNavButtons[i].objectsToDisableForFTUE.Length; j++ )
                {
                    mainNavButtons[i].objectsToDisableForFTUE[j].SetActive(false);
                }
            }
        }
    }



    public void SetButtonHighlighted(PanelID _id)
    {

        bool foundHighlight = false;

        // Figure out which button to highlight
        for (int i = 0; i < mainNavButtons.Length; i++)
        {
            // set highlighted button
            if (mainNavButtons[i].targetPanelID == _id)
            {
                // If several buttons target the same panel, the last one gets the arrow.
                currentHighlightIndex = i;
                foundHighlight = true;
            }

            // if the button is selected set interactability to false
            mainNavButtons[i].button.interactable = mainNavButtons[i].targetPanelID != _id;
            mainNavButtons[i].button.animator.SetBool("Selected", mainNavButtons[i].targetPanelID == _id);
        }

        // The arrow is hidden when no button targets the panel.
        arrowRectTrans.gameObject.SetActive(foundHighlight);

        highlightedButton = _id;
    }

    public void Update()
    {
        // Uses SmoothStep from the current x toward the button's x, with t = deltaTime ×
        // arrowSlideSpeed clamped to 1. This gives the same slowing approach as ScreenScroller.
        arrowPos.x = Mathf.SmoothStep(arrowRectTrans.position.x, mainNavButtons[currentHighlightIndex].transform.position.x, Time.deltaTime * arrowSlideSpeed);
        arrowRectTrans.position = arrowPos;
    }

}
