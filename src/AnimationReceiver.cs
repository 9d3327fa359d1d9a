/*
 * Receives animation event callbacks and routes them to the player, weapon art and skill tree
 * reached through the serialized ArtContainer. Most handlers do nothing when the art has no
 * attached player. The attack particle handler picks counter-attack or numbered attack effects
 * based on the animator's state on layer 0.
 */
using UnityEngine;

public class AnimationReceiver : MonoBehaviour {

    public ArtContainer art; 

    public void OnAttackCheckContact() {
        art.attachedPlayer.OnAttackCheckContact();
    }

    public void OnAttackFinish() {
        if (art.attachedPlayer != null) {
            art.attachedPlayer.OnAttackAnimationFinished();
        }
    }

    public void SpawnDeathParticles() {
        if (art.attachedPlayer != null) {
            art.attachedPlayer.SpawnDeathParticles();
        }
    }

    public void OnDeathAnimationComplete() {
        if (art.attachedPlayer != null) {
            art.attachedPlayer.OnDeathAnimationComplete();
        }
    }

    public void PlayAttackParticles(int a_attackNumber) {
        if (!art.artObject || !art.artObject.playerAnimator)
            return;

        Animator animator = art.artObject.playerAnimator;
        // The next state is checked as well, so an event fired during the transition into
        // CounterAttack still counts as a counter attack.
        bool counterAttack = animator.GetCurrentAnimatorStateInfo(0).IsName("CounterAttack") || animator.GetNextAnimatorStateInfo(0).IsName("CounterAttack");

        if (art.weaponLocator != null && art.weaponLocator.weaponArt != null) {
            if (counterAttack)
                art.weaponLocator.weaponArt.PlayCounterAttackPFX();
            else
                art.weaponLocator.weaponArt.PlayAttackPFX(a_attackNumber);
        }

        if (art.attachedPlayer != null && art.attachedPlayer.controller != null) {
            if (counterAttack)
            {
                // Turning the object off and then on makes it go through enable again, so an
                // effect that is already active starts over.
                art.attachedPlayer.controller.counterAttackPfx.SetActive(false);
                art.attachedPlayer.controller.counterAttackPfx.SetActive(true);
            }
            else
            {
                art.attachedPlayer.controller.PlayAttackPFX(a_attackNumber);
            }
        }
    }

    public void PlayFireballOrHookStartPFX()
    {
        if (art.attachedPlayer != null) {
            art.attachedPlayer.PlayFireballOrHookStartPFX();
        }
    }

    public void ThrowFireballOrHook()
    {
        if (art.attachedPlayer != null) {
            art.attachedPlayer.ThrowFireballOrHookFromAnim();
        }
    }

    public void PlayBounceAudio()
    {
        // The local human player gets the non-positional player sound. Bots and remote players get
        // the NPC sound at this object's position.
        if (art.attachedPlayer.isMine && !art.attachedPlayer.controller.isBot)
        {
            AudioController.Play("Player_Bounce");
        }
        else
        {
            AudioController.Play("NPC_Bounce", transform.position);
        }
    }

    public void ReachAttackImpactMoment() {
        if (art.attachedPlayer != null) {
            Controller controller = art.attachedPlayer.controller;
            SkillTree mySkillTree = controller.mySkillTree;
            // The number of active Reach skills minus one picks the current one: with two active,
            // entry 1 of the Reach list is used.
            ReachSkill skill = mySkillTree.allSkillsDictionary[SkillType.Reach][mySkillTree.CalculateActiveOfType(SkillType.Reach) - 1] as ReachSkill;
            skill.AttackMoment();
        }
    }

    public void ReachAttackEnd() {
        if (art.attachedPlayer != null) {
            Controller controller = art.attachedPlayer.controller;
            SkillTree mySkillTree = art.attachedPlayer.controller.mySkillTree;
            int index = mySkillTree.CalculateActiveOfType(SkillType.Reach) - 1;
            // With no active Reach skill the index is -1, and the end call is skipped.
            if (index >= 0)
            {
                ReachSkill skill = mySkillTree.allSkillsDictionary[SkillType.Reach][index] as ReachSkill;
                skill.AttackEnd();
            }
        }
    }

    public void FidgetEnd() {
        // Puts the Fidgets animator parameter back to 0 when a fidget clip signals its end.
        GetComponent<Animator>().SetFloat("Fidgets", 0.0f);
    }
}
