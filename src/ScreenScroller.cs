/*
 * Lays out a list of UI panels as a vertical strip and moves between them on swipe gestures or
 * direct requests. Panel i's vertical anchors are placed at i − currentPanelIndex, so the current
 * panel fills its parent and its neighbours sit one full parent height away. Each frame, Update
 * reads the TouchGestures result, then changes the index or makes the panels follow a drag offset.
 * It then eases every panel toward its target and snaps them once they are close. SetCurrentPanel
 * turns the menu's full-screen blocker on, and the easing in Update turns it off again near the
 * target.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenScroller : MonoBehaviour
{
    /// <summary>
    /// The smooth time that the screen scrolls with (in seconds).
    /// </summary>
    public float screenMaxSwipeDuration = 0.5f;

    /// <summary>
    /// Set by a swipe, by SetCurrentPanel or by releasing a drag. Cleared when the panels snap into
    /// place or when a drag moves them directly.
    /// </summary>
    private bool scrolling = false;

    [SerializeField] private PanelID startPanel;

    [HideInInspector]
    public List<Panel> scrollPanelList;

    private float swipeDurationCount = 0f;

    /// <summary>
    /// Index into scrollPanelList of the panel being shown. Swipes keep it between 0 and Count − 1.
    /// </summary>
    public int currentPanelIndex;
    public int previousPanelIndex = 0;
    public int viewingIndex = 0;

    private RectTransform[] scrollRectTransList;
    [SerializeField] private TouchGestures touchGestures;

    /// <summary>
    /// Scratch value for the anchor y target of the panel being placed. After each loop it holds
    /// the last panel's target.
    /// </summary>
    public float targetMinPosX = 0;

    [Header("Scroll Speed")]
    public float scrollSpeed = 10;

    /// <summary>
    /// Drag displacement, in parent heights, added to every panel's target while dragging. It is
    /// cleared when the gesture ends or when scrolling runs.
    /// </summary>
    public float offset = 0f;

    /// <summary>
    /// Reused anchor vectors. Their x stays at 0 and 1, so only the vertical anchors ever change.
    /// </summary>
    private Vector2 anchorMin;
    private Vector2 anchorMax;
    private TouchGestures.GestureTypes gesture;

    public bool scrollEnabled = true;

    void Awake()
    {
        // Only the first instance becomes the shared Instance.
        if (Instance == null)
        {
            Instance = this;
        }

        gesture = TouchGestures.GestureTypes.None;

        // Setup panels into array
        targetMinPosX = 0;
        anchorMin = new Vector2(0f, 0f);
        anchorMax = new Vector2(1f, 1f);

        // Caches the RectTransforms in the same order as scrollPanelList, so the same index
        // addresses both.
        scrollRectTransList = new RectTransform[scrollPanelList.Count];
        for (int i = 0; i < scrollPanelList.Count; i++)
        {
            scrollRectTransList[i] = scrollPanelList[i].GetComponent<RectTransform>();
        }



    }

    private void Start()
    {
        // The coroutine is started by name, so renaming LateStart also requires changing this
        // string.
        StartCoroutine("LateStart");

    }

    // Runs after the panel manager has set up the panels
    System.Collections.IEnumerator LateStart()
    {
        // Wait for all panels to be loaded
        yield return new WaitForEndOfFrame();

        // Enable panels
        for (int i = 0; i < scrollPanelList.Count; i++)
        {
            PanelManager.Instance.EnableScreen(scrollPanelList[i].id);
        }

        // This sets the start index and shows the blocker. The snap below then places the panels
        // at once, so Update's easing finds them in place, hides the blocker and stops.
        SetCurrentPanel(startPanel);

        yield return new WaitForEndOfFrame();

        // set screen positions
        for (int i = 0; i < scrollRectTransList.Length; i++)
        {
            // Example: with three panels and currentPanelIndex 1, the anchors' y values are −1, 0
            // and 1, so panel 1 fills the parent.
            targetMinPosX = i - (currentPanelIndex );
            anchorMin.y = targetMinPosX;
            anchorMax.y = anchorMin.y + 1;
            scrollRectTransList[i].anchorMin = anchorMin;
            scrollRectTransList[i].anchorMax = anchorMax;
        }
    }
    

    // Update is called once per frame
    void Update()
    {

        // Update Gestures
        if ( touchGestures )
        {
            gesture = touchGestures.UpdateGestures();
        }

        //***********************************
        // User input
        //***********************************
        if ( gesture != TouchGestures.GestureTypes.None )
        {
           
            if (scrollEnabled)
            {
                // is not dragging
                if (touchGestures.touchDownTime + 0.02f < touchGestures.touchUpTime)
                {
                    // A swipe counts only when touchUpTime is more than 0.02 after touchDownTime.
                    // It moves the index one step, and the nav bar highlight follows. Swiping past
                    // either end does nothing.
                    if (gesture == TouchGestures.GestureTypes.SwipeRight )
                    {
                        if (currentPanelIndex > 0)
                        {
                            currentPanelIndex--;
                            UIMainNav.Instance.SetButtonHighlighted(scrollPanelList[currentPanelIndex].id);
                            scrolling = true;
                        }

                    }
                    else if (gesture == TouchGestures.GestureTypes.SwipeLeft )
                    {
                        if (currentPanelIndex < scrollPanelList.Count - 1 )
                        {
                            currentPanelIndex++;
                            UIMainNav.Instance.SetButtonHighlighted(scrollPanelList[currentPanelIndex].id);
                            scrolling = true;
                        }
                        
                    }

                }
                // is dragging
                else if ( gesture == TouchGestures.GestureTypes.Dragging )
                {
                    // While dragging, the panels follow the offset directly and easing is paused.
                    if ( offset != 0 )
                    {
                        scrolling = false;
                        for (int i = 0, sl = scrollRectTransList.Length; i < sl; i++)
                        {
                            targetMinPosX = i - (currentPanelIndex );
                            targetMinPosX += offset;
                            anchorMin.y = targetMinPosX;
                            anchorMax.y = targetMinPosX + 1;
                            scrollRectTransList[i].anchorMin = anchorMin;
                            scrollRectTransList[i].anchorMax = anchorMax;
                        }

                    }
                }
            }
        }
        else
        {
            // Releasing after a drag clears the offset and starts easing back to the current
            // panel.
            if ( offset != 0 )
            {
                offset = 0;
                scrolling = true;
            }
        }


        //***********************************
        // Scroll Panels
        //***********************************
        if (scrolling)
        {
            for (int i = 0; i < scrollRectTransList.Length; i++)
            {
                offset = 0;
                targetMinPosX = i - (currentPanelIndex ); 
                // Mathf.SmoothStep clamps t to 0..1 and eases it. At 60 fps with scrollSpeed 10, t
                // is about 0.167, which closes about 7% of the remaining gap each frame, so the
                // motion slows near the target.
                anchorMin.y = Mathf.SmoothStep(scrollRectTransList[i].anchorMin.y, targetMinPosX, Time.deltaTime * scrollSpeed);
                anchorMax.y = anchorMin.y + 1;
                scrollRectTransList[i].anchorMin = anchorMin;
                scrollRectTransList[i].anchorMax = anchorMax; 
            }

            // These checks use only the last panel's values left by the loop. Within 0.1 of the
            // target, the blocker shown by SetCurrentPanel is hidden.
            if ( FastApproximately(anchorMin.y, targetMinPosX, 0.1f))
            {
                MenuManager.instance.fullScreenBlocker.SetActive(false);   
            }
            
            // Within 0.001, every panel is set exactly on its target and scrolling stops.
            if ( FastApproximately(anchorMin.y, targetMinPosX, 0.001f) )
            {
                scrolling = false;
                for( int i = 0, sl = scrollRectTransList.Length; i < sl; i++)
                {
                    offset = 0;
                    targetMinPosX = i - (currentPanelIndex);
                    anchorMin.y = targetMinPosX;
                    anchorMax.y = targetMinPosX + 1;
                    scrollRectTransList[i].anchorMin = anchorMin;
                    scrollRectTransList[i].anchorMax = anchorMax;
                }
            }
        }

        OnValueChanged();
  

    }

    /// <summary>
    /// If no panel has this id, the index is left unchanged. If several panels have it, the last
    /// match wins. The highlight, the blocker and the start of scrolling happen in every case.
    /// </summary>
    public void SetCurrentPanel( PanelID _id )
    {
        for (int i = 0; i < scrollPanelList.Count; i++)
        {
            if (scrollPanelList[i].id == _id)
            {
                currentPanelIndex = i;
            }
        }

        UIMainNav.Instance.SetButtonHighlighted(scrollPanelList[currentPanelIndex].id);

        scrolling = true;
        MenuManager.instance.fullScreenBlocker.SetActive(true);

        if (_id == PanelID.Equipment)
        {
            if (PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasClaimedChest))
            {
                MenuManager.instance.equipMenu.DisplayFirstItemEquipFTUE();
                Menu.instance.switchToEquipFTUE.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the EXACT current panel that snaps in place.
    /// </summary>
    /// <returns></returns>
    public PanelID GetCurrentPanel()
    {
        return scrollPanelList[currentPanelIndex].id;
    }

    /// <summary>
    /// Compares the absolute difference with the threshold, inclusive. For example, 0.9995 against
    /// 1 with a threshold of 0.001 passes.
    /// </summary>
    public static bool FastApproximately(float a, float b, float threshold)
    {
        return ((a - b) < 0 ? ((a - b) * -1) : (a - b)) <= threshold;
    }

    public void OnValueChanged()
    {
        if (previousPanelIndex == currentPanelIndex)
        {
            return;
        }

        // Returns early unless the index has changed since the last call. NewValueChanges then
        // records the index, so the next frame returns early again.
        OldValueChanges();
        NewValueChanges();
    }

    private void NewValueChanges()
    {
        switch (currentPanelIndex)
        {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            case 4:
                break;
        }

        previousPanelIndex = currentPanelIndex;
    }

    private void OldValueChanges()
    {
        switch (currentPanelIndex)
        {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            case 4:
                break;
        }
    }


    // Singleton
    public static ScreenScroller Instance = null;
}
