/*
 * Walks the player through the TutorialStep components found under this object, including inactive
 * ones, showing one at a time. Start hides them all and calls AdvanceStep from index −1 to show
 * the first. Each later call logs the finished step's analytics event, hides it and shows the next
 * one. After the last step it grants a common chest if the stored tutorial state is still
 * not-played, records the new state, and loads Menu. Game events are passed on to the current
 * step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialManager : MonoBehaviour
{
    public static TutorialManager instance;
    private TutorialStep[] steps;
    private int stepIdx;
    internal TutorialStep step;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        steps = GetComponentsInChildren<TutorialStep>(true);
        for(int i = 0; i < steps.Length; ++i)
        {
            steps[i].Hide();
        }

        stepIdx = -1;
        AdvanceStep();
    }

    public void AdvanceStep()
    {
        ++stepIdx;

        // After the last step, step still points to it, so its completion event is logged before
        // the scene change.
        if(step)
        {
            PlayfabManager.instance.LogEvent(step.onCompleteAnalyticsEventName);
        }

        if (stepIdx < steps.Length)
        {
            if(step != null)
                step.Hide();

            step = steps[stepIdx];
            step.Show();
        }
        else
        {
            // A missing stat counts as not played; the state is changed below, so the chest is
            // granted only once.
            PlayerProfile.TutorialStates hasPlayedTutorial = (PlayerProfile.TutorialStates)PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial, (int)PlayerProfile.TutorialStates.HasNotPlayedTutorial);

            if(hasPlayedTutorial == PlayerProfile.TutorialStates.HasNotPlayedTutorial)
            {
                // This player is new to the game
                // Give a common chest and set tutorial as played.
                Inventory.currencies.Add(Inventory.CurrencyTypes.CommonChests, 1);
                PlayerProfile.SetStat(PlayerProfile.Stats.HasPlayedTutorial, (int)PlayerProfile.TutorialStates.HasPlayedTutorialButNotClaimedChest);
                PlayerProfile.SyncToPlayfab();
            }
            
            SceneManager.LoadScene("Menu");
        }
    }

    public static bool HasPlayedTutorial()
    {
        // Any stored value above 0 counts as played, and a missing stat reads as 0.
        return PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial, 0) > 0;
    }

    public void OnNPCCollected()
    {
        step.OnNPCCollected();
    }

    public void OnSkillSelected()
    {
        step.OnSkillSelected();
    }

    public void OnKilledBot()
    {
        step.OnKilledBot();
    }

    public bool BotIsChargeDamageableOnly()
    {
        // True only while the current step is of the kill-with-charge type.
        return step is TutorialStep_KillBotWithCharge;
    }
}
