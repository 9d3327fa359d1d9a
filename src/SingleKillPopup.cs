/*
 * Shows a kill popup with the victim's name and its intro animation, then hides it popupDuration
 * seconds later, either through Update or through a direct call to Hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleKillPopup : MonoBehaviour
{
    [SerializeField]
    private float popupDuration;
    [SerializeField]
    private Text victimNameText;

	private float startTime;

	private Animator animator;

	public bool displayed { get; private set; }

	void Awake ()
	{
		animator = GetComponent<Animator>();
		// Starts hidden; Update does not run while the object is inactive, so only
		// DisplaySingleKillPopup brings it back.
		gameObject.SetActive(false);
		displayed = false;
	}

	public void DisplaySingleKillPopup(string a_name)
	{
        gameObject.SetActive(true);
		animator.Play("ANM_Killstreak_In");
		startTime = Time.time;
		displayed = true;

		victimNameText.text = a_name;
	}

	void Update ()
	{
        if(displayed && Time.time > startTime + popupDuration)
        {
            Hide();
        }
	}

    public void Hide()
    {
        displayed = false;
        gameObject.SetActive(false);
    }
}
