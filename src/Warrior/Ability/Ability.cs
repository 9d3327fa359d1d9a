/*
 * Base behaviour for one ability instance. The owner is attached first; activation then disables
 * the HUD buttons for a non-bot owner, and AbilityUpdate is an empty per-frame hook. EndAbility or
 * Interrupt finishes the ability. Ending raises OnAbilityEnded, which the owning component uses to
 * destroy the instance, and may turn the HUD buttons back on.
 */
using UnityEngine;

namespace Warrior.Ability {
    public class Ability : MonoBehaviour {

        public virtual EAbilityType abilityType { get { return EAbilityType.NONE; } }

        public virtual bool CanBeAimed { get { return false; } }

        protected Controller playerController;
        public SimpleAbilityDelegate OnAbilityEnded;
        public SimpleAbilityDelegate OnAbilityInterrupted;

        protected internal virtual void SetOwnerObject(GameObject owner) {
            if (owner == null) {
                Debug.LogError("Ability being performed has an invalid owner. Please address this.");
            }

            playerController = owner.GetComponent<Controller>();
        }

        internal virtual void AbilityActivated(bool a_abilityIsAimed) {
            // Removing the handler before adding it keeps exactly one Interrupted subscription,
            // even if the ability is activated more than once.
            OnAbilityInterrupted -= Interrupted;
            OnAbilityInterrupted += Interrupted;

            if (!playerController.isBot) {
                HUDManager.instance.SetButtonsEnabled(false);
            }
        }

        internal virtual void AbilityUpdate() {

        }

        protected virtual void AbilityEnded() {
            OnAbilityInterrupted -= Interrupted;
        }

        protected virtual void AbilityInterrupted() {

        }

        public void EndAbility(bool a_reEnableButtons = true) {
            AbilityEnded();
            OnAbilityEnded.Invoke(this);

            // Buttons come back only for a non-bot owner that is also isMine, and callers can pass
            // false to keep them disabled.
            if (!playerController.isBot && playerController.isMine && a_reEnableButtons) {
                HUDManager.instance.SetButtonsEnabled(true);
            }
        }

        public void Interrupt() {
            // Runs the subclass hook, then the listeners, then the normal end path, so an
            // interrupted ability also raises OnAbilityEnded.
            AbilityInterrupted();

            if (OnAbilityInterrupted != null) {
                OnAbilityInterrupted.Invoke(this);
            }

            EndAbility(true);
        }

        private void Interrupted(Ability abil) {
        }

        private void OnDestroy() {
            if (!playerController.isBot && playerController.isMine) {//cover scene change
                // While the game-start countdown is running, the buttons are left as they are.
                if (!PhotonGameController.instance.isInGameStartCountdown) {
                    HUDManager.instance.SetButtonsEnabled(true);
                }
            }
        }

    }
}
