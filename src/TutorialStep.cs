using UnityEngine;

/// <summary>
/// One step of the tutorial (a child of TutorialManager, run in child order). While shown it
/// displays its objects; it advances the tutorial once the player has collected npcsToCollect
/// pips, picked a skill (if completeOnSkillSelected) or killed botsToKill bots. A step with none
/// of these set waits for something else to advance the tutorial.
/// </summary>
public class TutorialStep : MonoBehaviour
{
    public string onCompleteAnalyticsEventName;

    [SerializeField] protected GameObject[] objectsToShow = new GameObject[0];
    [SerializeField] int npcsToCollect = 0;
    [SerializeField] bool completeOnSkillSelected = false;
    [SerializeField] int botsToKill = 0;

    int npcsCollected;
    int botsKilled;
    bool completed;

    public virtual void Show()
    {
        npcsCollected = 0;
        botsKilled = 0;
        completed = false;
        SetObjectsActive(true);
    }

    public virtual void Hide()
    {
        SetObjectsActive(false);
    }

    void SetObjectsActive(bool a_active)
    {
        for (int i = 0; i < objectsToShow.Length; i++)
        {
            objectsToShow[i].SetActive(a_active);
        }
    }

    public virtual void OnNPCCollected()
    {
        npcsCollected++;
        if (npcsToCollect > 0 && npcsCollected >= npcsToCollect)
        {
            Complete();
        }
    }

    public virtual void OnSkillSelected()
    {
        if (completeOnSkillSelected)
        {
            Complete();
        }
    }

    public virtual void OnKilledBot()
    {
        botsKilled++;
        if (botsToKill > 0 && botsKilled >= botsToKill)
        {
            Complete();
        }
    }

    /// <summary>
    /// Advances the tutorial, once per showing.
    /// </summary>
    protected void Complete()
    {
        if (completed)
        {
            return;
        }

        completed = true;
        TutorialManager.instance.AdvanceStep();
    }

    /// <summary>
    /// Tutorial bots do not spawn by themselves (BotManager), so steps that use them bring them in
    /// until a_bots are alive: a bot never spawned gets its first spawn, a dead one is respawned.
    /// Only the master client owns bots.
    /// </summary>
    protected static void SpawnBots(int a_bots)
    {
        if (!PhotonNetwork.isMasterClient || Controller.instances == null)
        {
            return;
        }

        int alive = 0;
        for (int i = 0; i < Controller.instances.Count && alive < a_bots; i++)
        {
            Controller bot = Controller.instances[i];
            if (bot == null || !bot.isBot)
                continue;

            if (!bot.hasSpawnedFirstPlayer)
            {
                bot.disableInitialSpawn = false;
                bot.FirstSpawnPlayer();
            }
            else if (bot.controlledPlayer == null)
            {
                RespawnManager.instance.Respawn(bot);
            }
            else if (bot.controlledPlayer.isDead)
            {
                // Still playing its death; it respawns by itself once gone, if the step allows.
                continue;
            }
            alive++;
        }
    }
}
