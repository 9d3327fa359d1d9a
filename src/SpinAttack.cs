/*
 * A networked spin attack that follows its owner's character and rotates. It takes the owner's
 * player ID from the Photon instantiation data and finds the controller, checking again each frame
 * until found. It then reads the spin skill's charge to pick a radius and particle effect,
 * triggers the spin animation and destroys the skill's spin indicator. Attack checks every
 * controller's character against that radius and sends damage by RPC to whoever owns the hit
 * player. On destroy it stops the loop sound and resets the owner's move speed multiplier, and for
 * the local human owner it turns HUD buttons back on.
 */
using UnityEngine;

public class SpinAttack : SpawnedAbility
{
    private int m_ownerID;
    private int m_teamID;
    /// <summary>
    /// Kept squared so the hit test can compare it with sqrMagnitude without a square root.
    /// </summary>
    private float m_radiusSqr;

    private Player m_attachedPlayer;
    private Controller m_owningController;

    [SerializeField]
    private Vector3 m_rotationSpeed = new Vector3(0, 1080, 0);

    protected override void Awake()
    {
        base.Awake();

        m_ownerID = (int)gameObject.GetPhotonView().instantiationData[0];
        m_owningController = Controller.GetControllerFromIndex(m_ownerID);
        if (m_owningController)
        {
            m_attachedPlayer = m_owningController.controlledPlayer;
            m_teamID = m_owningController.team;
            m_attachedPlayer.artContainer.SetAnimTrigger("Spin_Special");

            SkillTree mySkillTree = m_owningController.mySkillTree;
            SpinSkill skill = mySkillTree.GetChargeSkill() as SpinSkill;

            int charge;
            // On the owning client the skill holds the chosen charge index. Elsewhere the charge
            // count is used minus one, so a count of 3 gives index 2, and the count is then
            // cleared.
            if (m_owningController.isMine)
            {
                charge = skill.currentSpinChargeIndex;
            }
            else
            {
                charge = skill.currentCharge - 1;
                skill.currentCharge = 0;
            }

            // Rows are charges and columns are levels. Charge 1 at level 3 reads
            // radiusPerChargePerLevel[1][2].
            float radius = skill.radiusPerChargePerLevel[charge][m_owningController.level - 1];
            m_radiusSqr = radius * radius;

            string pfxToSpawnResourcesPath = skill.spinAttackPFXResourcesPaths[charge];
            // Resources.Load returns null for a missing path, and then no effect is spawned.
            GameObject pfxToSpawn = Resources.Load<GameObject>(pfxToSpawnResourcesPath);
            if (pfxToSpawn != null)
            {
                GameObject obj = Instantiate(pfxToSpawn);
                // Parented to the spin so it follows and rotates with it, and scaled by the radius
                // on every axis.
                Helpers.ParentAndResetTransform(obj.transform, transform);
                obj.transform.localScale = new Vector3(radius, radius, radius);
            }

            if (skill.spinIndicator)
            {
                Destroy(skill.spinIndicator.gameObject);
            }
        }
        else
        {
            // Without a controller nothing else is set up here. The coroutine does the same setup
            // once the controller appears.
            StartCoroutine(DelayedSetController(m_ownerID));
        }
    }

    protected override void Start()
    {
        base.Start();

        // Without the controller yet, the start sounds are played once it is found.
        if (m_owningController)
            PlayStartSounds();
    }

    void PlayStartSounds()
    {
        // The local human owner hears the player sounds. Bots and remote owners get the NPC
        // sounds, all at the character's position.
        if (m_owningController.isMine && !m_owningController.isBot)
        {
            AudioController.Play("Player_Ability_Spin_Start", m_attachedPlayer.position);
            AudioController.Play("Player_Ability_Spin_Lp", m_attachedPlayer.position);
        }
        else
        {
            AudioController.Play("NPC_Ability_Spin_Start", m_attachedPlayer.position);
            AudioController.Play("NPC_Ability_Spin_Lp", m_attachedPlayer.position);
        }
    }

    /// <summary>
    /// Repeats the setup from Awake once the controller exists, and also plays the start sounds
    /// that Start skipped.
    /// </summary>
    System.Collections.IEnumerator DelayedSetController(int a_ownerID)
    {
        while (m_owningController == null)
        {
            yield return null;
            m_owningController = Controller.GetControllerFromIndex(a_ownerID);
        }

        m_attachedPlayer = m_owningController.controlledPlayer;
        m_teamID = m_owningController.team;
        m_attachedPlayer.artContainer.SetAnimTrigger("Spin_Special");

        SkillTree mySkillTree = m_owningController.mySkillTree;
        SpinSkill skill = mySkillTree.GetChargeSkill() as SpinSkill;

        int charge;
        if (m_owningController.isMine)
        {
            charge = skill.currentSpinChargeIndex;
        }
        else
        {
            charge = skill.currentCharge - 1;
            skill.currentCharge = 0;
        }

        float radius = skill.radiusPerChargePerLevel[charge][m_owningController.level - 1];
        m_radiusSqr = radius * radius;

        string pfxToSpawnResourcesPath = skill.spinAttackPFXResourcesPaths[charge];
        GameObject pfxToSpawn = Resources.Load<GameObject>(pfxToSpawnResourcesPath);
        if (pfxToSpawn != null)
        {
            GameObject obj = Instantiate(pfxToSpawn);
            Helpers.ParentAndResetTransform(obj.transform, transform);
            obj.transform.localScale = new Vector3(radius, radius, radius);
        }

        if (skill.spinIndicator)
        {
            Destroy(skill.spinIndicator.gameObject);
        }

        PlayStartSounds();
    }

    public void Attack(float a_damage)
    {
        // Every controller's current character is tested. Controllers without one are skipped.
        for (int i = 0; i < Controller.instances.Count; ++i)
        {
            Controller hitController = Controller.instances[i];
            
            if (hitController.controlledPlayer != null)
                CheckForHittingPlayer(hitController.controlledPlayer, a_damage);
        }
    }

    void CheckForHittingPlayer(Player m_player, float a_damage)
    {
        // Uses full 3D distance from the spin's centre.
        if ((m_player.transform.position - transform.position).sqrMagnitude < m_radiusSqr)
        {
            // The owner's own character is never hit, and teammates are spared only when teams are
            // enabled.
            if ((m_player.controller.team == m_teamID && GameModeManager.instance.teamsEnabled) || m_player == m_attachedPlayer)
                return;

            // Damage is a percentage of the target's max health: 20 against 500 max health sends
            // 100. Bots are handled on the master client, and other players on the client that
            // owns their view.
            if (m_player.controller.isBot)
                m_player.pv.RPC("CallTakeDamageOnOwningPlayer", PhotonNetwork.masterClient, a_damage * m_player.maxHealth * 0.01f, m_owningController.PlayerId, (byte)InstaKillSource.ESpin);
            else
                m_player.pv.RPC("CallTakeDamageOnOwningPlayer", m_player.pv.owner, a_damage * m_player.maxHealth * 0.01f, m_owningController.PlayerId, (byte)InstaKillSource.ESpin);
        }
    }

    private void Update()
    {
        if (m_attachedPlayer)
        {
            // Snaps to the character each frame and adds rotation at m_rotationSpeed.
            transform.position = m_attachedPlayer.transform.position;
            transform.localEulerAngles += m_rotationSpeed * Time.deltaTime;
        }
        else if(m_owningController && m_owningController.isMine)
        {
            // Once the owner's character is gone, only the owning client destroys the network
            // object.
            PhotonNetwork.Destroy(gameObject);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // A spin whose controller was never found has nothing to restore.
        if (!m_owningController)
            return;

        if (m_owningController.isMine && !m_owningController.isBot)
        {
            HUDManager.instance.SetButtonsEnabled(true);
            AudioController.Play("Player_Ability_Spin_Stop", transform.position);
            AudioController.Stop("Player_Ability_Spin_Lp");
        }
        else
        {
            AudioController.Play("NPC_Ability_Spin_Stop", transform.position);
            AudioController.Stop("NPC_Ability_Spin_Lp");
        }

        // Sets the owner's move speed multiplier back to 1.
        m_owningController.SetUsingAbilitySpeedMult(m_attachedPlayer, 1);
    }
}
