/*
 * Attack sound hooks for a weapon bound to a Controller through SetPlayer. Nothing plays without a
 * game controller or during either pre-game phase; the local human player gets a flat sound, and
 * everyone else hears it at the weapon's position.
 */
using UnityEngine;

public class WeaponArt : EquipmentArt
{
    public string playerAttackSFX = "Player_Attack";
    public string playerAttackImpactSFX = "Player_Impact";
    public string playerAttackNPCImpactSFX = "Player_Impact_NPC";
    public string npcAttackSFX = "NPC_Attack";
    public string npcAttackImpactSFX = "NPC_Impact";

    Controller player;
    bool initialised;

    public void SetPlayer(Controller a_player)
    {
        player = a_player;
    }

    public void PlayAttackPFX(int a_attackNumber)
    {
        if (!PhotonGameController.instance || PhotonGameController.instance.isInPreGame ||
            PhotonGameController.instance.isInPreGameAlmostEnded || !player)
        {
            return;
        }

        // isMine alone is not enough: a bot owned by this client also takes the positional branch.
        if (player.isMine && !player.isBot)
        {
            AudioController.Play(playerAttackSFX);
        }
        else
        {
            AudioController.Play(npcAttackSFX, transform.position);
        }
    }

    public void PlayCounterAttackPFX()
    {
        if (!PhotonGameController.instance || PhotonGameController.instance.isInPreGame ||
            PhotonGameController.instance.isInPreGameAlmostEnded)
        {
            return;
        }

        if (player.isMine && !player.isBot)
        {
            AudioController.Play(playerAttackSFX);
        }
        else
        {
            AudioController.Play(npcAttackSFX, transform.position);
        }
    }
}
