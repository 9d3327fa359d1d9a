/// <summary>
/// Spawns one bot, which meanwhile takes only charge-attack damage (TutorialManager
/// .BotIsChargeDamageableOnly); killing it advances the tutorial.
/// </summary>
public class TutorialStep_KillBotWithCharge : TutorialStep
{
    public override void Show()
    {
        base.Show();
        SpawnBots(1);
    }

    public override void OnKilledBot()
    {
        Complete();
    }
}
