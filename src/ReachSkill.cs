/*
 * Implements a charged reach attack. Per-charge tables are loaded from cloud title data, and a
 * rectangle indicator previews the reach while the button is held. On release, an RPC starts the
 * attack on every client. AttackMoment performs the sphere cast and applies damage, and AttackEnd
 * clears the charge and the attacking flag. Charge level and player level together select a scale
 * that multiplies range and width for both the indicator and the hit test.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReachSkill : ButtonChargeSkill
{
    /// <summary>
    /// Title data key for the per-charge table read in ReadPerChargeTitleData.
    /// </summary>
    string statsPerChargePath;
    internal float[] damagePerCharge;
    float[] rangePerCharge;
    float[] widthPerCharge;
    string[] reachRangeIndicatorResourcePaths;
    public string[] reachPFXResourcePath;

    /// <summary>
    /// Indexed first by charge level minus one, then by player level minus one.
    /// </summary>
    public float[][] scalePerChargePerLevel { get; private set; }

    public RectangleIndicator reachIndicator;

    /// <summary>
    /// Set when the release RPC is sent and cleared by AttackEnd, so a second release during an
    /// attack is refused.
    /// </summary>
    internal bool isReachAttacking = false;

    protected enum CSVCols
    {
        Name = 0,
        Type,
        SpritePath,
        StatsPerChargePath,
        MaximumChargeLevel,
    }

    protected enum CSVColsPerCharge
    {
        HoldTime = 0,
        Damage,
        Range,
        Width,
        ReachRangeIndicatorResourcePath,
        ReachPFXResourcePath,
        Scales
    }

    /// <summary>
    /// Columns follow CSVCols; the per-charge table is read at once, so its title data must already
    /// be available from PlayfabManager.
    /// </summary>
    public override void AssignData(string[] s_data, Controller _player)
    {
        base.AssignData(s_data, _player);
        
        name = s_data[(int)CSVCols.Name];
        type = Helpers.ParseEnum<SkillType>(s_data[(int)CSVCols.Type]);
        iconSprite = Resources.Load<Sprite>(s_data[(int)CSVCols.SpritePath]);
        statsPerChargePath = s_data[(int)CSVCols.StatsPerChargePath];
        Helpers.ReadInt(s_data, (int)CSVCols.MaximumChargeLevel, out maximumChargeLevel);

        ReadPerChargeTitleData();
    }

    void ReadPerChargeTitleData()
    {
        string _data = PlayfabManager.instance.GetCorrectVersionData(statsPerChargePath);
        
        string dataString = _data.Replace("\r\n", "\n");
        List<string> lines = new List<string>(dataString.Split(new char[] { '\n' })); //split into lines
        // Remove any empty lines
        for (int i = 1; i < lines.Count; ++i)
        {
            // The loop starts at 1 so the header row is never removed; i steps back after a
            // removal so the line shifted into slot i is checked too.
            if (string.IsNullOrEmpty(lines[i]))
            {
                lines.RemoveAt(i);
                --i;
            }
        }

        // -1 for ignoring headers
        timesToIncrementCharge = new float[lines.Count - 1];
        // Each row after the header is one charge level: a header plus three rows gives arrays of
        // length three for charges 1 to 3. Whitespace-only rows survive the removal above and are
        // skipped below, leaving their slots at default values.
        damagePerCharge = new float[lines.Count - 1];
        rangePerCharge = new float[lines.Count - 1];
        widthPerCharge = new float[lines.Count - 1];
        reachRangeIndicatorResourcePaths = new string[lines.Count - 1];
        reachPFXResourcePath = new string[lines.Count - 1];

        scalePerChargePerLevel = new float[lines.Count - 1][];
        for (int i = 1; i < lines.Count; i++)
        {
            string line = lines[i];

            if (!string.IsNullOrEmpty(line.Trim()))
            {
                string[] columns = line.Split(new char[] { '\t' }); //split into columns!
                
                Helpers.ReadFloat(columns, (int)CSVColsPerCharge.HoldTime, out timesToIncrementCharge[i - 1]);
                Helpers.ReadFloat(columns, (int)CSVColsPerCharge.Damage, out damagePerCharge[i - 1]);
                Helpers.ReadFloat(columns, (int)CSVColsPerCharge.Range, out rangePerCharge[i - 1]);
                Helpers.ReadFloat(columns, (int)CSVColsPerCharge.Width, out widthPerCharge[i - 1]);
                reachRangeIndicatorResourcePaths[i - 1] = columns[(int)CSVColsPerCharge.ReachRangeIndicatorResourcePath];
                reachPFXResourcePath[i - 1] = columns[(int)CSVColsPerCharge.ReachPFXResourcePath];

                // One scale column per player level follows the Scales column, so each row needs
                // Scales plus the maximum level's count of columns.
                scalePerChargePerLevel[i - 1] = new float[PlayerStats.GetMaxPlayerLevel()];
                for (int j = 0; j < scalePerChargePerLevel[i - 1].Length; ++j)
                {
                    Helpers.ReadFloat(columns, (int)CSVColsPerCharge.Scales + j, out scalePerChargePerLevel[i - 1][j]);
                }
            }
        }
    }

    public override bool OnChargingRelease()
    {
        // The preview is removed on every release, before checking whether any charge was reached.
        if (reachIndicator) {
            UnityEngine.Object.Destroy(reachIndicator.gameObject);
        }

        if (!base.OnChargingRelease())
            return false;

        Player player = controller.controlledPlayer;

        if (!player)
        {
            return false;
        }

        if (isReachAttacking)
        {
            return false;
        }

        // we only ended up here if the player has been charging the attack for a while..
        player.pv.RPC("StartReachAttack", PhotonTargets.All, (byte)currentCharge);
        // The flag stays set until AttackEnd, which also zeroes currentCharge for the next charge.
        isReachAttacking = true;

        // Only the controller owned by this client logs the skill use.
        if (controller.isMe) {
            LogStashData.Instance.UseSkill("Reach");
        }
        
        return true;
    }

    public void AttackMoment()
    {
        Player player = controller.controlledPlayer;

        if (!player)
        {
            return;
        }

        // An attack with no charge is skipped; charge 0 would index the tables at -1.
        if (currentCharge <= 0)
        {
            return;
        }

        // Charge 2 reads row 1 of each table, and a level 3 player reads scale column 2.
        int chargeLevel = currentCharge - 1;
        float scale = scalePerChargePerLevel[chargeLevel][player.level - 1];
        // The cast distance is shortened by the sphere radius so the far edge lands at range. With
        // range 6, width 1 and scale 1.5, the radius is 1.5 and the distance 7.5, reaching 9 = 6 ×
        // 1.5. Only the character layer is cast against, and triggers are included.
        RaycastHit[] hits = Physics.SphereCastAll(player.position, widthPerCharge[chargeLevel] * scale, player.transform.forward, rangePerCharge[chargeLevel] * scale - widthPerCharge[chargeLevel] * scale, Global.CHARACTER_LAYER, QueryTriggerInteraction.Collide);
        for (int i = 0; i < hits.Length; ++i)
        {
            Player target = hits[i].collider.GetComponent<Player>();

            if (target == null)
                continue;

            if (target == player)
                continue;

            if (target.controller.team == controller.team &&
                GameModeManager.instance.teamsEnabled)
                continue;

            // Damage is applied only on the client that owns the target. With base damage 20 and a
            // meta-level modifier of 15, the hit deals 20 × 1.15 = 23.
            if (target && target.isMine)
            {
				target.TakeDamage(damagePerCharge[chargeLevel] * (1 + 0.01f * controller.GetSkillMetaLevelModifier(SkillType.Reach)), controller, Player.DamageTypes.ReachAttack);
            }

            // A locally owned human target hears the impact unpositioned; any other target hears
            // it at the target's position.
            if (target.isMine && !target.controller.isBot)
            {
                AudioController.Play("TapAbility_Reach_Impact");
            }
            else
            {
                // target is not me.
                AudioController.Play("NPC_TapAbility_Reach_Impact", target.transform.position, null);
            }
        }
    }

    public void AttackEnd()
    {
        // Zeroing the charge here means the next press starts charging again from level 0.
        currentCharge = 0;
        isReachAttacking = false;

        Player player = controller.controlledPlayer;

        if(player)
            player.lockedAttackRotation = Quaternion.identity;
    }

    public override void OnPlayerLevelUp()
    {
        base.OnPlayerLevelUp();

        // Lets the live indicator recompute its local scale against the player's current transform
        // scale.
        if (reachIndicator) {
            reachIndicator.OnPlayerLevelUp();
        }
    }

    public override bool OnChargingUpdate(float a_timeButtonHeld)
    {
        int old = currentCharge;
        if (base.OnChargingUpdate(a_timeButtonHeld))
        {
            // The indicator is rebuilt only when the charge level changes, not on every update,
            // and each level has its own prefab path.
            if (currentCharge != old){
                // create the player controlled version of the indicator object.
                Player player = controller.controlledPlayer;

                // destory the old indicator
                if (reachIndicator != null)
                {
                    UnityEngine.Object.Destroy(reachIndicator.gameObject);
                }

                reachIndicator = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(reachRangeIndicatorResourcePaths[currentCharge - 1]), player.position, player.transform.rotation, player.transform).GetComponent<RectangleIndicator>();
                // Sized using the controller's level, so charge 1 at level 1 reads the scale at
                // row 0, column 0.
                float scale = scalePerChargePerLevel[currentCharge - 1][controller.level - 1];
                reachIndicator.Initialise(rangePerCharge[currentCharge - 1] * scale, widthPerCharge[currentCharge - 1] * scale, controller);
            }

            return true;
        }

        // Reached while no charge has been gained yet, so no preview stays visible.
        if (reachIndicator != null)
        {
            UnityEngine.Object.Destroy(reachIndicator.gameObject);
        }

        return false;
    }

    public override void OnSkillIncreased()
    {
        // SkillTree.AddSkill calls this on the previous level's instance, whose indicator would
        // otherwise stay attached to the player.
        if (reachIndicator != null)
        {
            UnityEngine.Object.Destroy(reachIndicator.gameObject);
        }
    }

    public override void OnAttackCancelled()
    {
        base.OnAttackCancelled();
        // Ends only an attack already started by a release; the base call has already zeroed the
        // charge.
        if (isReachAttacking)
        {
            AttackEnd();
        }

        // Blocks further input on the controlled player after a cancel.
        controller.controlledPlayer.inputAllowed = false;
    }
}
