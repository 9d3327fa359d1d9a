/*
 * Defines the skill classes and the per-player skill tree. Each skill type has a list of per-level
 * skill objects built from tab-separated cloud title data. activePlayerSkills records each pick,
 * so a type picked twice is at level 2 and uses the second entry in its list. Passive boost picks
 * set health, speed and damage multipliers on the controller, while charged skills build charge
 * from how long the button is held. The tree routes charge updates and releases to the highest
 * level of the first picked type, and it offers upgrade choices from owned types plus random ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base for every per-level skill object; AssignData fills it from one tab-separated data row.
/// </summary>
public abstract class BaseSkill {

    // Name of the skill that is displayed to the player
    public string name;

    // Id of the skill
    public SkillType type;

    public Sprite iconSprite;

    public abstract void AssignData(string[] s_data, Controller _player);

    /// <summary>
    /// SkillTree calls Update only on the highest level of each owned type, and calls the other
    /// hook on every owned level.
    /// </summary>
    public virtual void Update()
    {

    }

    public virtual void UpdateRegardlessOfIsHighestLevel()
    {

    }

}

/// <summary>
/// A passive boost level whose percentage SkillTree.AddSkill turns into a multiplier.
/// </summary>
public class CoreSkill : BaseSkill
{
    public float percentageBoost;

    protected enum CSVCols
    {
        Name = 0,
        Type,
        PercentageBoost,
        SpritePath,
    }

    /// <summary>
    /// The parameterless constructor is required by the new() constraint in
    /// ReadSkillsFromTitleData.
    /// </summary>
    public CoreSkill() { }

    public CoreSkill(SkillType _type, float _percentageBoost)
    {
        type = _type;
        percentageBoost = _percentageBoost;
    }

    public override void AssignData(string[] s_data, Controller _player)
    {
        type = Helpers.ParseEnum<SkillType>(s_data[(int)CSVCols.Type]);
        Helpers.ReadFloat(s_data, (int)CSVCols.PercentageBoost, out percentageBoost);
        // The icon comes from the skill type rather than from a column, so every level of a type
        // shares one icon.
        iconSprite = SkillTree.GetIcon(type);
        name = s_data[(int)CSVCols.Name];
    }

}

/// <summary>
/// Charge level rises with button hold time, checked against a per-level threshold table that each
/// subclass fills.
/// </summary>
public abstract class ButtonChargeSkill : BaseSkill {

    public int currentCharge;

    // Charge allocation
    protected float[] timesToIncrementCharge = null;

    public int maximumChargeLevel;

    protected Controller controller;

	protected ButtonChargeSkill() { }

	public virtual bool OnChargingUpdate(float a_timeButtonHeld)
	{
		// You can't get a charge level unless you hold the button for enough frames.
		// This is to prevent trivial button presses resulting in attacks
		int old = currentCharge;
		// Several thresholds can be passed in one call: with thresholds 0.2, 0.6 and 1.2, a
		// maximum of 2 and 0.7 s held, charge goes from 0 to 2. Charge never falls here; only
		// OnAttackCancelled or a subclass resets it.
		while (currentCharge < timesToIncrementCharge.Length && a_timeButtonHeld > timesToIncrementCharge[currentCharge] && currentCharge < maximumChargeLevel)
		{
			currentCharge++;
		}

        // Don't call an RPC every Update, only when a change occurs
        if(old != currentCharge && currentCharge > 0)
            controller.pv.RPC("RpcSetSkillCharge", PhotonTargets.All, (byte)currentCharge);

        return currentCharge > 0;
	}

    /// <summary>
    /// Returns the threshold for reaching the next level, or 0.001 instead of indexing past the end
    /// of the table.
    /// </summary>
    public float GetCurrentChargeDuration()
    {
        if (currentCharge < timesToIncrementCharge.Length)
            return timesToIncrementCharge[currentCharge];
        return 0.001f;
    }

    public float GetPreviousChargeDuration()
    {
        // Returns the threshold of the level already reached, or 0.001 at charge 0.
        if(currentCharge <= timesToIncrementCharge.Length && currentCharge > 0)
            return timesToIncrementCharge[currentCharge - 1];
        return 0.001f;
    }

    public virtual bool OnChargingRelease()
    {
        if (currentCharge == 0)
        {
            return false;
        }

        return true;
    }

    public virtual void OnAttackCancelled()
    {
        currentCharge = 0;
    }

    public override void AssignData(string[] s_data, Controller _player)
    {
        controller = _player;
    }

    public virtual void OnSkillIncreased()
    {
        
    }

    public virtual void OnPlayerLevelUp()
    {

    }

    /// <summary>
    /// Applied on the clients that receive the charge RPC sent from OnChargingUpdate.
    /// </summary>
    public void RpcSetSkillCharge(byte a_chargeAmount)
    {
        currentCharge = a_chargeAmount;
    }
}

/// <summary>
/// Per-controller record of picked skills: the count of a type in activePlayerSkills is its level,
/// and allSkillsDictionary[type][level - 1] holds that level's data.
/// </summary>
public class SkillTree {
    
    public List<SkillType> activePlayerSkills = new List<SkillType>();

    List<BaseSkill> healthBoostsData = new List<BaseSkill>();
    List<BaseSkill> speedBoostsData = new List<BaseSkill>();
    List<BaseSkill> damageBoostsData = new List<BaseSkill>();
    List<BaseSkill> spikeDropsData = new List<BaseSkill>();
    List<BaseSkill> spinData = new List<BaseSkill>();
    List<BaseSkill> reachData = new List<BaseSkill>();

    public Dictionary<SkillType, List<BaseSkill>> allSkillsDictionary = new Dictionary<SkillType, List<BaseSkill>>();

    Controller player;

    const int NUMBER_OF_UPGRADE_CHOICES = 3;
    readonly SkillType[] forcedInitialSkills = new SkillType[] { SkillType.Reach, SkillType.Spin, SkillType.SpikeDrop };

    /// <summary>
    /// Pending picks: AddSkill lowers the count, and ResetSkills gives back every pick it removes.
    /// </summary>
    public int skillsToAdd = 0;
    public bool shouldAddSkillOnRespawn = false;

    public SkillTree(Controller _controller)
    {
        player = _controller;
        // Reads all six title data tables, and every new tree reads them again for its own
        // controller.
        ReadAllDataFromString();
        skillsToAdd = 0;
    }

    //Update each class
    public void Update()
    {
        // For picks Reach, HealthBoost, Reach: Reach level 2 gets Update and Reach level 1 the
        // other hook, HealthBoost level 1 gets both, then Reach level 2 gets the other hook.
        Dictionary<SkillType, int> updatedTypes = new Dictionary<SkillType, int>();
        for(int i = 0; i < activePlayerSkills.Count; ++i)
        {
            SkillType skillType = activePlayerSkills[i];
            if (!updatedTypes.ContainsKey(skillType))
            {
                updatedTypes.Add(skillType, 0);

                // only update one skill (the highest level) from a type last...
                List<BaseSkill> skillsOfType = allSkillsDictionary[skillType];
                int highest = CalculateActiveOfType(skillType);
                skillsOfType[highest - 1].Update();
            }

            // update all skills of a type.
            List<BaseSkill> skills = allSkillsDictionary[skillType];
            skills[updatedTypes[skillType]].UpdateRegardlessOfIsHighestLevel();
            updatedTypes[skillType]++;
        }
    }

    public bool ChargingAttackUpdate(float a_buttonHeldTime)
	{
        // don't bother trying to charge here if the player has no charge skills - prevents UI from showing or playing effects
        if(activePlayerSkills.Count > 0 )
        {
            // The charge skill is the highest level of the first picked type; GetChargeSkill
            // returns null when that level is not a ButtonChargeSkill.
            ButtonChargeSkill chargeSkill = GetChargeSkill();

            bool ret = chargeSkill.OnChargingUpdate(a_buttonHeldTime);

            int maxLevel = chargeSkill.maximumChargeLevel;
            float progress;
            // Progress drives the button fill for the level being charged, and stays at 1 once the
            // maximum level is reached.
            if(chargeSkill.currentCharge == maxLevel)
            {
                progress = 1f;
            }
            else if(CalculateActiveOfType(chargeSkill.type) == 1)
            {
                // At type level 1 the fill is measured from zero hold time.
                progress = a_buttonHeldTime / chargeSkill.GetCurrentChargeDuration();
            }
            else
            {
                // For thresholds 0.2 and 0.6, charge 1 and 0.4 s held, progress is (0.4 - 0.2) /
                // (0.6 - 0.2) = 0.5.
                float prevDuration = chargeSkill.GetPreviousChargeDuration();
                progress = (a_buttonHeldTime - prevDuration) / (chargeSkill.GetCurrentChargeDuration() - prevDuration);
            }

            // Only the local human player's button shows the charge.
            if (player.isMine && !player.isBot)
            {
                AttackButton.instance.SetChargeProgress(chargeSkill.currentCharge, progress);
            }

            return ret;
        }

        return false;
    }

    public bool ChargingAttackRelease()
    {
        // don't bother trying to charge here if the player has no charge skills - prevents UI from showing or playing effects
        if (activePlayerSkills.Count > 0)
        {
            ButtonChargeSkill chargeSkill = GetChargeSkill();
            // The charge reached is sent to every client before the local release logic runs.
            player.pv.RPC("RpcChargeRelease", PhotonTargets.All, (byte)chargeSkill.currentCharge);
            return chargeSkill.OnChargingRelease();
        }

        return false;
    }

    public bool GetIsChargingSkill()
    {
        if (activePlayerSkills.Count > 0)
            return GetChargeSkill().currentCharge > 0;
        return false;
    }

    public ButtonChargeSkill GetChargeSkill()
    {
        // Only the first picked type is considered, so the first pick decides which charged skill
        // the button uses.
        if (activePlayerSkills.Count > 0) {
            SkillType activeType = activePlayerSkills[0];
            int highestOfType = CalculateActiveOfType(activeType);
            BaseSkill skill = allSkillsDictionary[activeType][highestOfType - 1];
            return skill as ButtonChargeSkill;
        }

        return null;
    }

    public void AddSkill(SkillType _typeToAdd, bool _calledFromRPC = false)
    {
        // The pick is added before boosts are computed, so PercentageBoost already counts the new
        // level.
        activePlayerSkills.Add(_typeToAdd);

        skillsToAdd--;

        switch (_typeToAdd)
        {
            case SkillType.HealthBoost:
                // A 10 percent boost at the new level is passed as a multiplier of 1.1.
                player.SetSkillBoostHealth(1 + PercentageBoost(SkillType.HealthBoost));
                break;
            case SkillType.SpeedBoost:
                player.SetSkillBoostSpeed(1 + PercentageBoost(SkillType.SpeedBoost));
                break;
            case SkillType.DamageBoost:
                player.SetSkillBoostDamage(1 + PercentageBoost(SkillType.DamageBoost));
                break;
            case SkillType.Spin: break;
            case SkillType.SpikeDrop: break;
            case SkillType.Reach: break;
            // Any other type throws, after the pick has already been recorded and skillsToAdd
            // lowered.
            default: throw new UnityException("Unhandled skill type: " + _typeToAdd);
        }

        // When a charged type is picked, the previous level of the first picked type is told
        // through OnSkillIncreased, where ReachSkill destroys its indicator. The index is level
        // minus two, so a level 1 pick notifies nothing.
        if (IsSkillCharged(_typeToAdd))
        {
            SkillType activeType = activePlayerSkills[0];
            int highestOfType = CalculateActiveOfType(activeType) - 2;
            if (highestOfType >= 0)
            {
                BaseSkill skill = allSkillsDictionary[activeType][highestOfType];
                (skill as ButtonChargeSkill).OnSkillIncreased();
            }
        }

        // Calls made from an RPC skip the UI and the rebroadcast, so a pick is not echoed back
        // between clients.
        if (!_calledFromRPC)
        {
            // only update and call text if we have added the skill on the player
            if (!player.isBot)
            {
                UIPlayerSkills.Instance.RefreshEquipedButtons(skillsToAdd > 0);

                if (GameModeManager.instance.inTutorial)
                {
                    TutorialManager.instance.OnSkillSelected();
                }

                if (player.controlledPlayer)
                {
                    player.controlledPlayer.statsBar.SetChargeBarsActive(CalculateActiveOfType(activePlayerSkills[0]));
                }
            }

            player.pv.RPC("RpcAddSkill", PhotonTargets.Others, (byte)_typeToAdd);
        }
    }

    public void ResetSkills(bool a_calledFromRPC = false)
    {
        // Each removed pick returns to the pending count: three picks with one pending leave four
        // pending.
        skillsToAdd += activePlayerSkills.Count;
        activePlayerSkills.Clear();
        
        if(skillsToAdd > 0 && !player.isBot)
            UIPlayerSkills.Instance.RefreshEquipedButtons(true);

        if (!a_calledFromRPC)
        {
            player.pv.RPC("RpcResetSkills", PhotonTargets.Others);

            if (player.controlledPlayer)
            {
                player.controlledPlayer.statsBar.SetChargeBarsActive(0);
            }
        }
    }

    /// <summary>
    /// Converts the current level's percentage to a fraction; the cast throws if that type's data
    /// is not CoreSkill.
    /// </summary>
    float PercentageBoost(SkillType _type)
    {
        int count = CalculateActiveOfType(_type);
        if (count > 0)
        {
            CoreSkill unlockedSkill = (CoreSkill)allSkillsDictionary[_type][count - 1];
            return unlockedSkill.percentageBoost * 0.01f;
        }

        return 0f;
    }

    public int CalculateActiveOfType(SkillType _type)
    {
        int count = 0;
        for (int i = 0; i < activePlayerSkills.Count; i++)
        {
            if (activePlayerSkills[i] == _type)
                count += 1;
        }

        return count;
    }

    void ReadAllDataFromString()
    {
        ReadSkillsFromTitleData<CoreSkill>("HealthSkills", SkillType.HealthBoost, ref healthBoostsData);
        ReadSkillsFromTitleData<CoreSkill>("DamageSkills", SkillType.DamageBoost, ref damageBoostsData);
        ReadSkillsFromTitleData<CoreSkill>("SpeedSkills", SkillType.SpeedBoost, ref speedBoostsData);
        ReadSkillsFromTitleData<SpinSkill>("SpinSkills", SkillType.Spin, ref spinData);
        ReadSkillsFromTitleData<SpikeSkill>("SpikeSkills", SkillType.SpikeDrop, ref spikeDropsData);
        ReadSkillsFromTitleData<ReachSkill>("ReachSkills", SkillType.Reach, ref reachData);
    }

    void ReadSkillsFromTitleData<T>(string _path, SkillType _type, ref List<BaseSkill> _listToPopulate) where T : BaseSkill, new()
    {
        string _data = PlayfabManager.instance.GetCorrectVersionData(_path);

        string dataString = _data.Replace("\r\n", "\n");
        string[] lines = dataString.Split(new char[] { '\n' }); //split into lines

        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i];

            if (!string.IsNullOrEmpty(line.Trim())) //ignore empty lines
            {
                string[] columns = line.Split(new char[] { '\t' }); //split into columns!

                T skill = new T ();
                skill.AssignData(columns, player);
                _listToPopulate.Add(skill);
            }
        }

        // Add throws if the same type is read twice for one tree.
        allSkillsDictionary.Add(_type, _listToPopulate);
    }

    public static Sprite GetIcon(SkillType _type)
    {
        return Resources.Load<Sprite>("Skill_" + _type.ToString());
    }

    public string GetName(SkillType _type)
    {
        return allSkillsDictionary[_type][0].name;
    }

    public SkillType[] GetSkillUpgradeChoices()
    {
        List<SkillType> choices = new List<SkillType>();

        int numberOfActiveSkills = activePlayerSkills.Count;
        // The first pick is offered only among the forced charged types.
        if (numberOfActiveSkills == 0)
        {
            for (int i = 0; i < forcedInitialSkills.Length; i++)
            {
                choices.Add(forcedInitialSkills[i]);
            }
            return choices.ToArray();
        }

        List<SkillType> primaryTypes = new List<SkillType>();

        // Get primary types of skill (excludes duplicates)
        for (int i = 0; i < numberOfActiveSkills; ++i)
        {
            if (!primaryTypes.Contains(activePlayerSkills[i]))
                primaryTypes.Add(activePlayerSkills[i]);
        }

        // If three or more owned types qualify, the random fill adds nothing, and more than three
        // choices can be returned.
        int numberOfChoices = 0;
        for (int i = 0; i < primaryTypes.Count; ++i)
        {
            SkillType skillType = primaryTypes[i];
            // An owned type with every level taken is not offered again.
            if (CalculateActiveOfType(skillType) >= allSkillsDictionary[skillType].Count)
                continue;

            // Charged types are skipped while the pick count is odd: holding only Reach gives no
            // owned offers, so all come from the random fill.
            if (IsSkillCharged(skillType) && numberOfActiveSkills % 2 == 1)
                continue;

            choices.Add(skillType);
            numberOfChoices++;
        }
        
        // Fill the remaining choices with random skills
        for(int i = numberOfChoices; i < NUMBER_OF_UPGRADE_CHOICES; ++i)
        {
            // Range(0, 6) yields 0 to 5. Forced initial types are excluded, so the fill comes only
            // from non-charged types with levels left; filling stops when none of them remain.
            if (!HasEligibleFillSkill(choices))
                break;
            SkillType additionalSkill = (SkillType)UnityEngine.Random.Range(0, 6);
            while (!IsEligibleFillSkill(choices, additionalSkill))
            {
                additionalSkill = (SkillType)UnityEngine.Random.Range(0, 6);
            }
            choices.Add(additionalSkill);
            numberOfChoices++;
        }

        return choices.ToArray();
    }

    private bool HasEligibleFillSkill(List<SkillType> choices)
    {
        // Checks every value from 0 to 5, so the random loop above starts only when it can end.
        for (int t = 0; t < 6; ++t)
        {
            if (IsEligibleFillSkill(choices, (SkillType)t))
                return true;
        }
        return false;
    }

    private bool IsEligibleFillSkill(List<SkillType> choices, SkillType a_type)
    {
        return !choices.Contains(a_type) &&
            !Helpers.ArrayContains(forcedInitialSkills, a_type) &&
            CalculateActiveOfType(a_type) < allSkillsDictionary[a_type].Count;
    }

    /// <summary>
    /// These three types use the charge button; HealthBoost, SpeedBoost and DamageBoost are handled
    /// as boosts in AddSkill.
    /// </summary>
    public static bool IsSkillCharged(SkillType a_type)
    {
        return a_type == SkillType.SpikeDrop || a_type == SkillType.Reach || a_type == SkillType.Spin;
    }

}
