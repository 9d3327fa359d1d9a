/*
 * Runs a player's two selected abilities. Each slot's cooldown is tracked as a progress value from
 * 0 to 1. Every frame the component decides whether each slot may be used and, for the local human
 * player, shows that on the matching HUD AbilityButton. Performing an ability interrupts any
 * current one, instantiates the prefab from AbilityManager, sets this object as its owner, and
 * subscribes to its end event so the instance is destroyed when it ends. Slot selections come from
 * SetSelectedAbilities or the SetAbilities RPC. Update advances the current ability before the
 * cooldowns.
 */
using Photon;
using UnityEngine;

namespace Warrior.Ability {
    public class AbilityComponent : Photon.MonoBehaviour {

        public float ability1CooldownProgress { get; private set; }
        public float ability2CooldownProgress { get; private set; }

        public Ability currentAbility { get; private set; }

        EAbilityType m_selectedAbility;
        EAbilityType m_selectedAbility2;

        private bool ability1IsCoolingDown = false;
        private bool ability2IsCoolingDown = false;

        private bool canUseAbility1 = false;
        private bool canUseAbility2 = false;

        private AbilityButton ability1Button;
        private AbilityButton ability2Button;

        private Controller attachedController;
        private bool isLocalPlayer;

        internal bool bCanAttack;

        /// <summary>
        /// Relies on Unity's overloaded null check, so it turns false once the destroyed ability's
        /// object is gone, even though the property is never cleared.
        /// </summary>
        public bool bIsPerformingAbility { get { return currentAbility != null; } }

        private AbilityManager m_abilityManager;

        private void Awake() {
            attachedController = GetComponent<Controller>();
        }

        public void SetSelectedAbilities(EAbilityType a_ability1, EAbilityType a_ability2) {
            m_selectedAbility = a_ability1;
            m_selectedAbility2 = a_ability2;
        }

        private void Start() {
            // Only the local non-bot player binds HUD buttons and gets ResetState here; for other
            // players bCanAttack keeps its default false unless set elsewhere, so both slots stay
            // unusable.
            isLocalPlayer = attachedController.isMine && !attachedController.isBot;
            m_abilityManager = AbilityManager.instance;

            if (isLocalPlayer) {
                //setup PlayerGUI bindings
                for (int i = 0; i < AbilityButton.instances.Count; i++) {
                    if (AbilityButton.instances[i] != null) {
                        if (AbilityButton.instances[i].abilityNum == 1) {
                            ability1Button = AbilityButton.instances[i];
                        } else if (AbilityButton.instances[i].abilityNum == 2) {
                            ability2Button = AbilityButton.instances[i];
                        }
                    }
                }
                ResetState();
            }
        }

        public void ResetState() {
            bCanAttack = true;
            FillCooldownNow(true);
            FillCooldownNow(false);
        }

        /// <summary>
        /// Makes a slot ready at once: progress 1, not cooling down, usable, and its button enabled
        /// and shown full.
        /// </summary>
        public void FillCooldownNow(bool a_ability1){
            if (a_ability1) {
                canUseAbility1 = true;
                ability1CooldownProgress = 1f;
                ability1IsCoolingDown = false;
                if (ability1Button) {
                    ability1Button.SetEnabled(true, false);
                    ability1Button.UpdateFillAmount(ability1CooldownProgress);
                }
            } else {
                canUseAbility2 = true;
                ability2CooldownProgress = 1f;
                ability2IsCoolingDown = false;
                if (ability2Button) {
                    ability2Button.SetEnabled(true, false);
                    ability2Button.UpdateFillAmount(ability2CooldownProgress);
                }
            }
        }

        /// <summary>
        /// Empties a slot; UpdateCooldown then refills it over the ability's cooldown time.
        /// </summary>
        public void StartCharging(bool a_ability1) {
            if (a_ability1) {
                ability1CooldownProgress = 0f;
                ability1IsCoolingDown = true;
                if (ability1Button) {
                    ability1Button.StartCooldown();
                }
            } else {
                ability2CooldownProgress = 0f;
                ability2IsCoolingDown = true;
                if (ability2Button) {
                    ability2Button.StartCooldown();
                }
            }
        }

        private void Update() {
            AbilityUpdate();
            UpdateCooldown();
        }

        private void UpdateCooldown() {
            if (ability1IsCoolingDown) {
                // Progress grows by deltaTime divided by the cooldown at the current level, so a
                // 4-second cooldown at 60 frames per second adds about 0.0042 per frame and
                // finishes after about 4 seconds; the value can end slightly above 1.
                ability1CooldownProgress += (1f / AbilityStats.GetCooldown(m_selectedAbility, attachedController.level)) * Time.deltaTime;
                if (ability1CooldownProgress > 1f) {
                    ability1IsCoolingDown = false;
                }
                if (ability1Button) {
                    ability1Button.UpdateFillAmount(ability1CooldownProgress);
                }
            }
            var prevAbility1Setting = canUseAbility1;
            // Recomputed every frame, and the button is told only when the value flips, so setting
            // bCanAttack to false disables both slots on the next Update.
            canUseAbility1 = bCanAttack && !ability1IsCoolingDown;

            if (canUseAbility1 != prevAbility1Setting && ability1Button) {
                ability1Button.SetEnabled(canUseAbility1);
            }

            if (ability2IsCoolingDown) {
                ability2CooldownProgress += (1f / AbilityStats.GetCooldown(m_selectedAbility2, attachedController.level)) * Time.deltaTime;
                if (ability2CooldownProgress > 1f) {
                    ability2IsCoolingDown = false;
                }
                if (ability2Button) {
                    ability2Button.UpdateFillAmount(ability2CooldownProgress);
                }
            }
            var prevAbility2Setting = canUseAbility2;
            canUseAbility2 = bCanAttack && !ability2IsCoolingDown;
            if (canUseAbility2 != prevAbility2Setting && ability2Button) {
                ability2Button.SetEnabled(canUseAbility2);
            }
        }

        public void PerformDefaultAbility1(bool a_abilityIsAimed) {
            // Gated on the usable flag from the last UpdateCooldown; the slot's charge restarts
            // from 0 right after the ability is started.
            if (canUseAbility1) {
                PerformAbility(m_selectedAbility, a_abilityIsAimed);
                StartCharging(true);
            }
        }

        public void PerformDefaultAbility2(bool a_abilityIsAimed) {
            if (canUseAbility2) {
                PerformAbility(m_selectedAbility2, a_abilityIsAimed);
                StartCharging(false);
            }
        }

        public void PerformAbility(EAbilityType a_ability, bool a_abilityIsAimed) {
            if (bCanAttack && AbilityManager.instance.GetAbilityPrefab(a_ability) != null) {//should never be null, but out of precaution?
                // Ends any running ability first, which raises its end event and destroys its
                // object, before currentAbility is replaced.
                Interrupt();

                currentAbility = Instantiate<GameObject>(m_abilityManager.GetAbilityPrefab(a_ability)).GetComponent<Ability>();
                // The owner must be set before activation because activation reads the owner's
                // isBot flag; subscribing before AbilityActivated also means an ability that ends
                // during activation is still cleaned up.
                currentAbility.SetOwnerObject(this.gameObject);

                currentAbility.OnAbilityEnded += AbilityEnded;
                currentAbility.AbilityActivated(a_abilityIsAimed);

                if (attachedController.isMe) {
                    LogStashData.Instance.UseAbility(a_ability);
                }
            }
        }

        private void AbilityUpdate() {
            if (bIsPerformingAbility) {
                currentAbility.AbilityUpdate();
            }
        }

        public void Interrupt() {
            if (bIsPerformingAbility) {
                currentAbility.Interrupt();
            }
        }

        private void AbilityEnded(Ability a_ability) {
            if (bIsPerformingAbility) {
                // Unity carries out the destroy at the end of the current frame, after which
                // bIsPerformingAbility reads false.
                Destroy(currentAbility.gameObject);
            }
        }
		
        [PunRPC]
        private void SetAbilities(byte a_ability1, byte a_ability2) {
            m_selectedAbility = (EAbilityType)a_ability1;
            m_selectedAbility2 = (EAbilityType)a_ability2;
        }

        private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {

        }
    }
}
