/// <summary>
/// The free-play step: starts the tutorial's match timer and brings in every bot. From here bots
/// respawn and pips spawn as in a normal match; the match end advances the tutorial
/// (GamePreEndedPopup).
/// </summary>
public class TutorialStep_Gameplay : TutorialStep
{
    public override void Show()
    {
        base.Show();

        if (PhotonNetwork.isMasterClient)
        {
            PhotonGameController.instance.SetTimerToTutorialStart();
        }
        SpawnBots(int.MaxValue);
    }
}
