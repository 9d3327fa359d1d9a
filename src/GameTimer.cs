/*
 * Each frame, shows the match time from PhotonGameController's display time in one of three modes.
 * These are a minutes:seconds main timer, a pre-game countdown, and an end-of-round countdown
 * shown alongside the main timer. The pregame-end and countdown-end callbacks switch between
 * modes. In the final seconds, the main and end-of-round timer texts blink by flipping
 * flashVisible every quarter second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour
{
	//------------------------------------------
	// Members

	[SerializeField] float 			lastSecondsToFlash = 10.0f;

	[SerializeField] GameObject		timerHierarchy;
	[SerializeField] Text			timerText;
	[SerializeField] GameObject		countdownHierarchy;
	[SerializeField] Text			countdownText;
	[SerializeField] Animator		countdownAnimator;
    
	[SerializeField] GameObject		countdownEORHierarchy;
	[SerializeField] Text			countdownEORText;
	[SerializeField] Animator		countdownEORAnimator;

	TimeSpan		timeLeft;
	float			nextFlashTime;
	bool			flashVisible = true;
	DisplayTypes?	displayType;
	int				highestCountdownValue;

	public static GameTimer instance;

	public enum DisplayTypes
	{
		MainTimer,			
		Countdown,			
		EORCountdown
	}

	//------------------------------------------
	// My Functions

	void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		// Pre-game countdown numbers above this value are not shown.
		this.highestCountdownValue = Variables.GetInt("HighestCountdownNumberToShow");

		// Checked for null so that a mode set before Start is kept.
		if (this.displayType == null)
		{
			this.SetDisplayType(DisplayTypes.MainTimer);
		}

		// we don't have any events for this mode
		if (GameModeManager.instance.gameMode == GameModeManager.GameMode.TUTORIAL)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
        if (PhotonGameController.instance == null)
            return;

		// Negative times are shown as zero.
		int normalizedSeconds = PhotonGameController.instance.GetDisplayTime();
		if (normalizedSeconds < 0)
		{
			normalizedSeconds = 0;
		}

		// Update any display text
		this.RefreshText(normalizedSeconds);

		// At zero, blinking stops and the text stays visible from the next refresh on.
		if (normalizedSeconds == 0.0f)
		{
			this.flashVisible = true;
		}
		else if (normalizedSeconds < this.lastSecondsToFlash)
		{
			// Unscaled real time is used, so the blink rate does not follow Time.timeScale;
			// toggling every 0.25 s gives two full blinks a second.
			float currTime = Time.realtimeSinceStartup;
			if (currTime > this.nextFlashTime)
			{
				this.nextFlashTime = currTime + 0.25f;
				this.flashVisible = (!this.flashVisible);
			}
		}	
	}

	/// <summary>
	/// Set the type this should display e.g. Main Timer, Countdown etc
	/// </summary>
	public void SetDisplayType( DisplayTypes a_displayType )
	{
		this.displayType = a_displayType;

		// The main timer shows in every mode except Countdown, so the end-of-round countdown
		// appears on top of it.
		this.timerHierarchy.SetActive( this.displayType != DisplayTypes.Countdown );
		this.countdownHierarchy.SetActive( this.displayType == DisplayTypes.Countdown );
		this.countdownEORHierarchy.SetActive( this.displayType == DisplayTypes.EORCountdown );
	}

	public void Disable()
	{
		this.timerHierarchy.SetActive( false );
		this.countdownHierarchy.SetActive( false );
		this.countdownEORHierarchy.SetActive( false );
	}

	// Switch to the countdown
	public void OnPregameEnded()
	{
		this.flashVisible = true;
		this.SetDisplayType (DisplayTypes.Countdown);
	}

	// switch to the main timer
	public void OnCountdownEnded()
	{
		this.flashVisible = true;
		this.SetDisplayType (DisplayTypes.MainTimer);		
        AudioController.GetAudioItem("UI_Countdown_Ready")._lastChosen = -1;
	}

	//------------------------------------------
	// Private functions

	// Update timer display
	void RefreshText( int _secondsLeft )
	{
		if (this.displayType != null)
		{
            switch (this.displayType.Value)
            {
                // Timer Format
                case DisplayTypes.MainTimer:
                    if (this.flashVisible)
                    {
                        timeLeft = TimeSpan.FromSeconds(_secondsLeft);
                        // For example, 125 seconds gives TotalMinutes 2.08, truncated to 2, and
                        // Seconds 5, shown as 02:05; minutes do not wrap at an hour.
                        this.timerText.text = string.Format("{0:00}:{1:00}", Math.Truncate(timeLeft.TotalMinutes), timeLeft.Seconds);
                    }
                    else
                    {
                        this.timerText.text = string.Empty;
                    }
                    break;

                // Countdown Format
                case DisplayTypes.Countdown:

                    // Comparing against the shown text makes the tick animation and sound fire
                    // once per new second, not every frame.
                    if (_secondsLeft <= this.highestCountdownValue && this.countdownText.text != _secondsLeft.ToString())
                    {
                        this.countdownAnimator.SetTrigger("CountdownTick");

                        // Reaching 1 plays the go sound instead of the ready sound.
                        if (_secondsLeft == 1)
                            AudioController.Play("UI_Countdown_Go");
                        else
                            AudioController.Play("UI_Countdown_Ready");

                        this.countdownText.text = _secondsLeft.ToString();
                    }
                    break;

                // EOR Countdown Format
                case DisplayTypes.EORCountdown:
                    if (this.flashVisible)
                    {
                        timeLeft = TimeSpan.FromSeconds(_secondsLeft);
                        this.timerText.text = string.Format("{0:00}:{1:00}", Math.Truncate(timeLeft.TotalMinutes), timeLeft.Seconds);
                    }
                    else
                    {
                        this.timerText.text = string.Empty;
                    }
                    // Unlike the pre-game countdown, every value is shown here, whatever
                    // highestCountdownValue is.
                    if (this.countdownEORText.text != _secondsLeft.ToString())
                    {
                        this.countdownEORText.text = _secondsLeft.ToString();
                        this.countdownEORAnimator.SetTrigger("CountdownTick");

                        if (_secondsLeft == 1)
                            AudioController.Play("UI_Countdown_Go");
                        else
                            AudioController.Play("UI_Countdown_Ready");
                    }
                    break;
            }
        }
	}

}
