/*
 * Queues medal popups and scrolls them through a fixed number of on-screen slots. AddMedal only
 * records an id. LateUpdate turns recorded ids into pooled or newly spawned medals, placing them
 * in medalsToDisplay while slots remain and in medalsToWait otherwise. Update runs a state
 * machine. Stopped pops the front medal and, after delayOnShowing, switches to Scrolling.
 * Scrolling slides each displayed medal one slot over timeToScroll and fades the front one out.
 * Leaving Scrolling recycles the front medal into unusedMedals. Entering NoMedals moves every
 * waiting medal into display.
 */
using System.Collections.Generic;
using UnityEngine;

public class MedalsUI : MonoBehaviour
{
    enum ScrollStates
    {
        NoMedals,
        Scrolling,
        Stopped
    }

	[SerializeField] GameObject medalUIPrefab;
    public RectTransform medalUIParent;

    public float positionOffsetPerMedal; // helps determines where the ui element goes after transitioned to
    [SerializeField] float delayOnShowing;
    [SerializeField] float timeToScroll;
	ScrollStates state = ScrollStates.NoMedals;

    public int medalsShownOnScreen;

    float stateStartTime;

    public static MedalsUI instance;

    Queue<SingleMedalUI> medalsToWait = new Queue<SingleMedalUI>();
    internal Queue<SingleMedalUI> medalsToDisplay = new Queue<SingleMedalUI>();

    List<SingleMedalUI> unusedMedals = new List<SingleMedalUI>();

    List<string> medalsToAddAfterFrame = new List<string>();

    /// <summary>
    /// While scrolling, the leaving medal is still queued until the scroll ends, so one extra slot
    /// counts; with 3 shown this gives 4.
    /// </summary>
    public int maxMedals { get { return state == ScrollStates.Scrolling ? medalsShownOnScreen + 1 : medalsShownOnScreen; } }

    void Awake()
    {
        instance = this;
    }

    public void AddMedal(string a_medalId)
    {
        medalsToAddAfterFrame.Add(a_medalId);
    }

    void AddMedalsInternal()
    {
        // Decided once before the loop, so a whole batch goes either to display or to waiting,
        // even if it overfills the slots.
        bool shouldDisplay = medalsToDisplay.Count == 0 || medalsToDisplay.Count < maxMedals;
        for (int i = 0; i < medalsToAddAfterFrame.Count; i++)
        {
            SingleMedalUI newMedal;
            // Reuses the most recently recycled medal before instantiating a new one.
            if (unusedMedals.Count > 0)
            {
                newMedal = unusedMedals[unusedMedals.Count - 1];
                unusedMedals.RemoveAt(unusedMedals.Count - 1);
            }
            else
            {
                var medalUI = Instantiate(medalUIPrefab, medalUIParent);
                newMedal = medalUI.GetComponent<SingleMedalUI>();
            }

            if (shouldDisplay)
            {
                medalsToDisplay.Enqueue(newMedal);
                // The last argument is the medal's index in its queue, so the first medal in an
                // empty display gets 0.
                newMedal.Populate(medalsToAddAfterFrame[i], false, medalsToDisplay.Count - 1);
            }
            else
            {

                medalsToWait.Enqueue(newMedal);
                newMedal.Populate(medalsToAddAfterFrame[i], true, medalsToWait.Count - 1);
            }
        }

        // Starting from idle pops the first medal; otherwise the running cycle moves the new
        // medals along.
        if (state == ScrollStates.NoMedals)
        {
            SetScrollState(ScrollStates.Stopped);
        }
    }

    void SetScrollState(ScrollStates a_state)
    {
        // Leaving Scrolling completes that scroll by hiding the front medal and returning it to
        // the pool, whatever the next state is.
        if (state == ScrollStates.Scrolling)
        {
            var removedMedal = medalsToDisplay.Dequeue();
            removedMedal.root.SetActive(false);
            unusedMedals.Add(removedMedal);
        }

        state = a_state;

        switch (state)
        {
            case ScrollStates.NoMedals:
                // The recursive call below does not dequeue, because the state is already
                // NoMedals; with nothing waiting the system stays idle.
                if (medalsToWait.Count > 0)
                {
                    while (medalsToWait.Count > 0)
                    {
                        var medalWaiting = medalsToWait.Dequeue();
                        medalsToDisplay.Enqueue(medalWaiting);
                        medalWaiting.Populate(medalWaiting.medalId, false, medalsToDisplay.Count - 1);
                    }

                    SetScrollState(ScrollStates.Stopped);
                }
                break;
            case ScrollStates.Stopped:
                {
                    // Peek needs a non-empty queue: Stopped is entered after medals were enqueued,
                    // or after scrolling when more than one medal remained before the dequeue.
                    var medalUI = medalsToDisplay.Peek();

                    medalUI.name.gameObject.SetActive(true);
                    medalUI.animator.SetBool("Pop", true);
                }
                break;
        }

        // Every transition restarts the timer that Update measures against.
        stateStartTime = Time.time;
    }

	void Update()
	{
        var timeInState = Time.time - stateStartTime;
		switch (state)
		{
			case ScrollStates.NoMedals:
				break;
			case ScrollStates.Scrolling:
                {
                    var medalEnum = medalsToDisplay.GetEnumerator();
                    for (int i = 0; i < medalsToDisplay.Count; i++)
                    {
                        medalEnum.MoveNext();

                        // With timeToScroll 0.5 and 0.25 seconds elapsed, lerp is 0.5; it can pass
                        // 1 on the last frame because the end check comes after positioning.
                        var lerp = timeInState / timeToScroll;
                        medalEnum.Current.SetPosition(i, lerp);

                        // Index 0 is the leaving medal and fades out; the medal at index
                        // medalsShownOnScreen is moving into the last slot and fades in.
                        if (i == 0)
                        {
                            medalEnum.Current.cg.alpha = 1f - lerp;
                        }
                        else if (i == medalsShownOnScreen)
                        {
                            medalEnum.Current.cg.alpha = lerp;
                        }
                    }
                    if (timeInState > timeToScroll)
                    {
                        // Stops if a medal remains once the front one is removed, otherwise goes
                        // idle.
                        SetScrollState(medalsToDisplay.Count > 1 ? ScrollStates.Stopped : ScrollStates.NoMedals);
                    }
                }
				break;
			case ScrollStates.Stopped:
                // Each popped medal stays for delayOnShowing before the next scroll starts.
                if (timeInState > delayOnShowing)
                {
                    SetScrollState(ScrollStates.Scrolling);
                }
				break;
			default:
				break;
		}
	}

    void LateUpdate()
    {
        // Ids gathered during the frame become medals together after all Update calls, and the
        // list is then cleared.
        if (medalsToAddAfterFrame.Count > 0)
        {
            AddMedalsInternal();
            medalsToAddAfterFrame.Clear();
        }
    }
}
