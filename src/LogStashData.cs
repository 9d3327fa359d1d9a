/*
 * Collects one player's per-match statistics into a single lazily created object that is
 * serialized whole to JSON for logging. During a match, gameplay code feeds running counters
 * through UseAbility, UseSkill and TakeDamage. RefreshData then copies an end-of-match snapshot
 * from the player's controller, profile, inventory, saved preferences, rune manager, skill tree,
 * medals manager and network layer. ResetData zeroes the match counters, and it has to run between
 * reports because RefreshData adds to some counters instead of assigning them. Device and hardware
 * details are captured once, when Instance first creates the object, and are kept for the life of
 * the process.
 */
using static Player;
using UnityEngine;
using System;
using System.Collections.Generic;
using Warrior;
using Warrior.Ability;
/// <summary>
/// Marked serializable so JsonUtility.ToJson, used by LogstashLogger.ReportLog, writes every public
/// instance field; each field name becomes a JSON key, so renaming a field changes the logged
/// format.
/// </summary>
[Serializable]
public class LogStashData
{
    /// <summary>
    /// Backing store for Instance; being static, it is not part of the serialized JSON.
    /// </summary>
    private static LogStashData m_Instace = null;
    /// <summary>
    /// level, userName and userID are overwritten on every RefreshData call and are not touched by
    /// ResetData.
    /// </summary>
    public int level;
    public string userName;
    public string userID;
    public string createDate;

    /// <summary>
    /// Creates the one shared object on first access; every later caller gets the same instance, so
    /// the counters below are shared by all code that reports through it.
    /// </summary>
    public static LogStashData Instance
    {
        get
        {
            if (m_Instace == null)
            {
                m_Instace = new LogStashData();
                // Hardware and OS details are read only here, once per process, because ResetData
                // leaves them untouched and RefreshData never rewrites them; numeric SystemInfo
                // values are stored as strings.
                m_Instace.deviceType = SystemInfo.deviceType.ToString();
                m_Instace.deviceModel = SystemInfo.deviceModel;
                m_Instace.deviceName = SystemInfo.deviceName;
                m_Instace.deviceOS = SystemInfo.operatingSystem;
                m_Instace.devicePlatform = Application.platform.ToString();
                m_Instace.processorType = SystemInfo.processorType;
                m_Instace.graphicsDeviceID = SystemInfo.graphicsDeviceID.ToString();
                m_Instace.graphicsDeviceName = SystemInfo.graphicsDeviceName;
                m_Instace.graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
                m_Instace.graphicsDeviceVendorID = SystemInfo.graphicsDeviceVendorID.ToString();
                m_Instace.systemMemorySize = SystemInfo.systemMemorySize.ToString();
                m_Instace.graphicsMemorySize = SystemInfo.graphicsMemorySize.ToString();
            }
            return m_Instace;
        }
    }
    
    /// <summary>
    /// Match result and loadout snapshot; result5v5 and rankFFA are copied verbatim from
    /// RefreshData's arguments, so their meaning is set by the caller.
    /// </summary>
    public int result5v5 = 0;
    public int score = 0;
    public int rankFFA = 0;
    public int coins = 0;
    public int gems = 0;
    public int powerGel = 0;
    public int worseWifiCount = 0;
    public int deathCount = 0;
    public int killCount = 0;
    public int holdBallCount = 0;
    public int colourChoice = 0;
    public int weaponChoice = 0;
    public int hatChoice = 0;
    public int faceChoice = 0;
    public int tailChoice = 0;
    public int boostChoice = 0;
    /// <summary>
    /// Ability names as text, from ToString on the controller's ability values; ResetData sets them
    /// to an empty string rather than null.
    /// </summary>
    public string ability1;
    public string ability2;
    public int ability1MetaLevel = 0;
    public int ability2MetaLevel = 0;
    /// <summary>
    /// Per-ability use counts, each raised by one in UseAbility; they grow through the match until
    /// ResetData.
    /// </summary>
    public int slamCount = 0;
    public int dashCount = 0;
    public int fireballCount = 0;
    public int healCount = 0;
    public int counterCount = 0;
    public int shieldCount = 0;
    public int hookCount = 0;
    /// <summary>
    /// Rune multipliers copied from the controller in RefreshData and zeroed by ResetData.
    /// </summary>
    public float damageRuneMult = 0f;
    public float healthRuneMult = 0f;
    public float moveSpeedRuneMult = 0f;
    public float attackSpeedRuneMult = 0f;
    public float magnetRuneMult = 0f;
    /// <summary>
    /// Item ids of the equipped runes, rebuilt from scratch on each RefreshData; empty rune slots
    /// are left out, so the array can be shorter than the slot count.
    /// </summary>
    public string[] equippedRunes;


    /// <summary>
    /// How many entries of each skill type are in the controller's active skill list; RefreshData
    /// increments these, so they are only correct if ResetData ran since the previous refresh.
    /// </summary>
    public int healthSkillActiveCount = 0;
    public int speedSkillActiveCount = 0;
    public int damageSkillActiveCount = 0;
    public int spikeSkillActiveCount = 0;
    public int reachSkillActiveCount = 0;
    public int spinSkillActiveCount = 0;
    public int healthBoostCount = 0;
    public int speedBoostCount = 0;
    public int damageBoostCount = 0;
    /// <summary>
    /// Skill use counts fed by UseSkill for the names Spike, Spin and Reach.
    /// </summary>
    public int spikeCount = 0;
    public int spinCount = 0;
    public int reachCount = 0;
    /// <summary>
    /// Deaths per damage type, raised by one in TakeDamage when the damage was incoming and the
    /// kill flag is set.
    /// </summary>
    public int killedByBombCount = 0;
    public int killedByChargeCount = 0;
    public int killedByCounterAttackCount = 0;
    public int killedByFireballCount = 0;
    public int killedByFlagDrainCount = 0;
    public int killedByHookCount = 0;
    public int killedByPlayerAttackCount = 0;
    public int killedByReachAttackCount = 0;
    public int killedBySpikeAttackCount = 0;
    public int killedBySpinAttackCount = 0;
    /// <summary>
    /// Kills per damage type, raised by one in TakeDamage when the damage was outgoing and the kill
    /// flag is set.
    /// </summary>
    public int killWithBombCount = 0;
    public int killWithChargeCount = 0;
    public int killWithCounterAttackCount = 0;
    public int killWithFireballCount = 0;
    public int killWithFlagDrainCount = 0;
    public int killWithHookCount = 0;
    public int killWithPlayerAttackCount = 0;
    public int killWithReachAttackCount = 0;
    public int killWithSpikeAttackCount = 0;
    public int killWithSpinAttackCount = 0;
    /// <summary>
    /// Total incoming damage per type; TakeDamage adds each hit's amount, so these hold summed
    /// damage, not hit counts.
    /// </summary>
    public float inDamageByBombCount = 0;
    public float inDamageByChargeCount = 0;
    public float inDamageByCounterAttackCount = 0;
    public float inDamageByFireballCount = 0;
    public float inDamageByFlagDrainCount = 0;
    public float inDamageByHookCount = 0;
    public float inDamageByPlayerAttackCount = 0;
    public float inDamageByReachAttackCount = 0;
    public float inDamageBySpikeAttackCount = 0;
    public float inDamageBySpinAttackCount = 0;
    /// <summary>
    /// Total outgoing damage per type, summed the same way from hits where outDamage is true.
    /// </summary>
    public float outDamageByBombCount = 0;
    public float outDamageByChargeCount = 0;
    public float outDamageByCounterAttackCount = 0;
    public float outDamageByFireballCount = 0;
    public float outDamageByFlagDrainCount = 0;
    public float outDamageByHookCount = 0;
    public float outDamageByPlayerAttackCount = 0;
    public float outDamageByReachAttackCount = 0;
    public float outDamageBySpikeAttackCount = 0;
    public float outDamageBySpinAttackCount = 0;


    /// <summary>
    /// Medal tallies for this match, copied in RefreshData from the medals manager; each field
    /// matches a medal key with its spaces turned into underscores, so for example the key Double
    /// Kill fills Double_Kill.
    /// </summary>
    public int Comeback = 0;
    public int Revenge = 0;
    public int First_Kill = 0;
    public int Survivor = 0;
    public int Double_Kill = 0;
    public int Triple_Kill = 0;
    public int Quad_Kill = 0;
    public int Relentless = 0;
    public int Unstoppable = 0;
    public int Buzz_Kill = 0;
    public int Bomber = 0;
    public int Nuclear = 0;
    public int Scorpion = 0;
    public int Dead_Eye = 0;
    public int Body_Slam = 0;
    public int Parry = 0;
    public int King_Slayer = 0;
    public int Medic = 0;
    public int Tank = 0;
    public int Lance = 0;
    public int Spiketrap = 0;
    public int Bladestorm = 0;
    public int Offense = 0;
    public int Defence = 0;
    public int Giant_Slayer = 0;
    public int Vulture = 0;
    public int Avenger = 0;
    public int Throwdown = 0;
    public int Mega_Kill = 0;
    public int Dominating = 0;
    public int Killing_Spree = 0;
    public int Wicked_Sick = 0;


    /// <summary>
    /// Number of bot controllers present when RefreshData runs; it is incremented rather than
    /// assigned, so it needs ResetData between reports.
    /// </summary>
    public int AICount = 0;
    /// <summary>
    /// Photon round-trip time, read at the end of RefreshData.
    /// </summary>
    public int Ping = 0;
    public double searchingGameDuration = 0;
    public int MaxLevelTime = 0;
    public string deviceType;
    public string deviceModel;
    public string deviceName;
    public string deviceOS;
    public string devicePlatform;
    public string processorType;
    public string graphicsDeviceID;
    public string graphicsDeviceName;
    public string graphicsDeviceVendor;
    public string graphicsDeviceVendorID;
    public string systemMemorySize;
    public string graphicsMemorySize;

    /// <summary>
    /// Zeroes the per-match counters, choices, rune multipliers, medals and bot count, and blanks
    /// both ability names. level, userName, userID, the rune list and Ping are skipped here, since
    /// RefreshData overwrites all of them; device details also survive.
    /// </summary>
    public void ResetData()
    {
        this.result5v5 = 0;
        this.score = 0;
        this.rankFFA = 0;
        this.coins = 0;
        this.gems = 0;
        this.powerGel = 0;
        this.worseWifiCount = 0;
        this.deathCount = 0;
        this.killCount = 0;
        this.holdBallCount = 0;
        this.colourChoice = 0;
        this.weaponChoice = 0;
        this.hatChoice = 0;
        this.faceChoice = 0;
        this.tailChoice = 0;
        this.boostChoice = 0;
        this.ability1 = string.Empty;
        this.ability2 = string.Empty;
        this.ability1MetaLevel = 0;
        this.ability2MetaLevel = 0;
        this.slamCount = 0;
        this.dashCount = 0;
        this.fireballCount = 0;
        this.healCount = 0;
        this.counterCount = 0;
        this.shieldCount = 0;
        this.hookCount = 0;
        this.damageRuneMult = 0f;
        this.healthRuneMult = 0f;
        this.moveSpeedRuneMult = 0f;
        this.attackSpeedRuneMult = 0f;
        this.magnetRuneMult = 0f;
        // These must return to zero here because RefreshData only increments them; without the
        // reset, two reports in a row would double every active-skill count.
        this.healthSkillActiveCount = 0;
        this.speedSkillActiveCount = 0;
        this.damageSkillActiveCount = 0;
        this.spikeSkillActiveCount = 0;
        this.reachSkillActiveCount = 0;
        this.spinSkillActiveCount = 0;
        this.healthBoostCount = 0;
        this.speedBoostCount = 0;
        this.damageBoostCount = 0;
        this.spikeCount = 0;
        this.spinCount = 0;
        this.reachCount = 0;
        this.killedByBombCount = 0;
        this.killedByChargeCount = 0;
        this.killedByCounterAttackCount = 0;
        this.killedByFireballCount = 0;
        this.killedByFlagDrainCount = 0;
        this.killedByHookCount = 0;
        this.killedByPlayerAttackCount = 0;
        this.killedByReachAttackCount = 0;
        this.killedBySpikeAttackCount = 0;
        this.killedBySpinAttackCount = 0;
        this.killWithBombCount = 0;
        this.killWithChargeCount = 0;
        this.killWithCounterAttackCount = 0;
        this.killWithFireballCount = 0;
        this.killWithFlagDrainCount = 0;
        this.killWithHookCount = 0;
        this.killWithPlayerAttackCount = 0;
        this.killWithReachAttackCount = 0;
        this.killWithSpikeAttackCount = 0;
        this.killWithSpinAttackCount = 0;
        this.inDamageByBombCount = 0f;
        this.inDamageByChargeCount = 0f;
        this.inDamageByCounterAttackCount = 0f;
        this.inDamageByFireballCount = 0f;
        this.inDamageByFlagDrainCount = 0f;
        this.inDamageByHookCount = 0f;
        this.inDamageByPlayerAttackCount = 0f;
        this.inDamageByReachAttackCount = 0f;
        this.inDamageBySpikeAttackCount = 0f;
        this.inDamageBySpinAttackCount = 0f;
        this.outDamageByBombCount = 0f;
        this.outDamageByChargeCount = 0f;
        this.outDamageByCounterAttackCount = 0f;
        this.outDamageByFireballCount = 0f;
        this.outDamageByFlagDrainCount = 0f;
        this.outDamageByHookCount = 0f;
        this.outDamageByPlayerAttackCount = 0f;
        this.outDamageByReachAttackCount = 0f;
        this.outDamageBySpikeAttackCount = 0f;
        this.outDamageBySpinAttackCount = 0f;
        this.Comeback = 0;
        this.Revenge = 0;
        this.First_Kill = 0;
        this.Survivor = 0;
        this.Double_Kill = 0;
        this.Triple_Kill = 0;
        this.Quad_Kill = 0;
        this.Relentless = 0;
        this.Unstoppable = 0;
        this.Buzz_Kill = 0;
        this.Bomber = 0;
        this.Nuclear = 0;
        this.Scorpion = 0;
        this.Dead_Eye = 0;
        this.Body_Slam = 0;
        this.Parry = 0;
        this.King_Slayer = 0;
        this.Medic = 0;
        this.Tank = 0;
        this.Lance = 0;
        this.Spiketrap = 0;
        this.Bladestorm = 0;
        this.Offense = 0;
        this.Defence = 0;
        this.Giant_Slayer = 0;
        this.Vulture = 0;
        this.Avenger = 0;
        this.Throwdown = 0;
        this.Mega_Kill = 0;
        this.Dominating = 0;
        this.Killing_Spree = 0;
        this.Wicked_Sick = 0;
        // Reset for the same reason: RefreshData adds one per bot rather than assigning a total.
        this.AICount = 0;
    }

    /// <summary>
    /// Fills the snapshot just before it is serialized: copies identity, score, currencies, loadout
    /// and rune data, then adds up active skills, copies medal counts, counts bots and reads the
    /// ping. Needs PlayfabManager.instance, MedalsManager.instance and a non-null controller with a
    /// skill tree, since each is dereferenced without a check. Example: with Spin listed twice in
    /// the active skills and no reset since a previous call that saw the same list,
    /// spinSkillActiveCount goes from 2 to 4.
    /// </summary>
    public void RefreshData(int _result5v5, int _rankFFA, PlayerController controller)
    {
        // Level comes from the stored profile stat, with 0 as the fallback.
        this.level = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0);
        this.userName = PlayfabManager.instance.UserDisplayName;
        this.userID = PlayfabManager.instance.UserID;
        this.score = controller.score;
        this.result5v5 = _result5v5;
        this.rankFFA = _rankFFA;
        // Currency amounts are read from the inventory at report time.
        this.coins = Inventory.currencies.Get(Inventory.CurrencyTypes.Coins);
        this.gems = Inventory.currencies.Get(Inventory.CurrencyTypes.Gems);
        this.powerGel = Inventory.currencies.Get(Inventory.CurrencyTypes.PowerBlobs);
        this.deathCount = controller.deaths;
        this.killCount = controller.kills;
        // Each cosmetic choice is saved as an id under a PlayfabPrefs key; GetIndexOfItemWithId
        // maps it to an index within its equipment type, and string.Empty is the fallback id when
        // nothing is saved.
        this.colourChoice = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.COLOR, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.colourChoice, string.Empty), true);
        this.weaponChoice = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.WEAPON, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.weaponChoice, string.Empty), true);
        this.hatChoice = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.HAT, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.hatChoice, string.Empty), true);
        this.faceChoice = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.FACE, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.faceChoice, string.Empty), true);
        this.tailChoice = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.TAIL, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.tailChoice, string.Empty), true);
        // Boost choice is stored directly as an int, so no id lookup is needed; 0 is the default.
        this.boostChoice = PlayfabPrefs.GetInt("boostChoice", 0);
        this.ability1 = controller.ability1.ToString();
        this.ability2 = controller.ability2.ToString();
        this.ability1MetaLevel = controller.ability1MetaLevel;
        this.ability2MetaLevel = controller.ability2MetaLevel;
        this.damageRuneMult = controller.damageRuneMult;
        this.healthRuneMult = controller.healthRuneMult;
        this.moveSpeedRuneMult = controller.moveSpeedRuneMult;
        this.attackSpeedRuneMult = controller.attackSpeedRuneMult;
        this.magnetRuneMult = controller.magnetRuneMult;
        // Builds the rune list from the rune manager's slots: null or empty slot ids are skipped,
        // and every other slot's instance id is looked up in ownedRunesByInstanceId to get the
        // rune's item id. Example: slots holding two rune instance ids plus one empty slot give a
        // two-element array.
        List<string> _equippedRunes = new List<string>();
        for (int j = 0; j < RuneManager.equippedRunes.Length; j++)
        {
            if(!string.IsNullOrEmpty(RuneManager.equippedRunes[j]))
                _equippedRunes.Add(RuneManager.ownedRunesByInstanceId[RuneManager.equippedRunes[j]].itemId);
        }
        this.equippedRunes = _equippedRunes.ToArray();

        // Counts each active skill by type; types outside these six cases are ignored, and a type
        // listed more than once counts once per entry.
        foreach (var item in controller.mySkillTree.activePlayerSkills)
        {
            switch (item)
            {
                case SkillType.DamageBoost:
                    this.damageSkillActiveCount++;
                    break;
                case SkillType.HealthBoost:
                    this.healthSkillActiveCount++;
                    break;
                case SkillType.Reach:
                    this.reachSkillActiveCount++;
                    break;
                case SkillType.SpikeDrop:
                    this.spikeSkillActiveCount++;
                    break;
                case SkillType.Spin:
                    this.spinSkillActiveCount++;
                    break;
                case SkillType.SpeedBoost:
                    this.speedSkillActiveCount++;
                    break;
                default:
                    break;
            }
        }

        // Each obtained medal's key is checked against every known name with an exact,
        // case-sensitive match, and its count is copied to the matching field; unknown keys change
        // nothing, and medals not obtained keep the value left by ResetData.
        foreach (var item in MedalsManager.instance.medalsObtainedThisGame)
        {
            if (item.Key.Equals("Comeback"))
            {
                this.Comeback = item.Value;
            }
            if (item.Key.Equals("Revenge"))
            {
                this.Revenge = item.Value;
            }
            if (item.Key.Equals("First Kill"))
            {
                this.First_Kill = item.Value;
            }
            if (item.Key.Equals("Survivor"))
            {
                this.Survivor = item.Value;
            }
            if (item.Key.Equals("Double Kill"))
            {
                this.Double_Kill = item.Value;
            }
            if (item.Key.Equals("Triple Kill"))
            {
                this.Triple_Kill = item.Value;
            }
            if (item.Key.Equals("Quad Kill"))
            {
                this.Quad_Kill = item.Value;
            }
            if (item.Key.Equals("Relentless"))
            {
                this.Relentless = item.Value;
            }
            if (item.Key.Equals("Unstoppable"))
            {
                this.Unstoppable = item.Value;
            }
            if (item.Key.Equals("Buzz Kill"))
            {
                this.Buzz_Kill = item.Value;
            }
            if (item.Key.Equals("Bomber"))
            {
                this.Bomber = item.Value;
            }
            if (item.Key.Equals("Nuclear"))
            {
                this.Nuclear = item.Value;
            }
            if (item.Key.Equals("Scorpion"))
            {
                this.Scorpion = item.Value;
            }
            if (item.Key.Equals("Dead Eye"))
            {
                this.Dead_Eye = item.Value;
            }
            if (item.Key.Equals("Body Slam"))
            {
                this.Body_Slam = item.Value;
            }
            if (item.Key.Equals("Parry"))
            {
                this.Parry = item.Value;
            }
            if (item.Key.Equals("King Slayer"))
            {
                this.King_Slayer = item.Value;
            }
            if (item.Key.Equals("Medic"))
            {
                this.Medic = item.Value;
            }
            if (item.Key.Equals("Tank"))
            {
                this.Tank = item.Value;
            }
            if (item.Key.Equals("Lance"))
            {
                this.Lance = item.Value;
            }
            if (item.Key.Equals("Spiketrap"))
            {
                this.Spiketrap = item.Value;
            }
            if (item.Key.Equals("Bladestorm"))
            {
                this.Bladestorm = item.Value;
            }
            if (item.Key.Equals("Offense"))
            {
                this.Offense = item.Value;
            }
            if (item.Key.Equals("Defence"))
            {
                this.Defence = item.Value;
            }
            if (item.Key.Equals("Giant Slayer"))
            {
                this.Giant_Slayer = item.Value;
            }
            if (item.Key.Equals("Vulture"))
            {
                this.Vulture = item.Value;
            }
            if (item.Key.Equals("Avenger"))
            {
                this.Avenger = item.Value;
            }
            if (item.Key.Equals("Throwdown"))
            {
                this.Throwdown = item.Value;
            }
            if (item.Key.Equals("Mega Kill"))
            {
                this.Mega_Kill = item.Value;
            }
            if (item.Key.Equals("Dominating"))
            {
                this.Dominating = item.Value;
            }
            if (item.Key.Equals("Killing Spree"))
            {
                this.Killing_Spree = item.Value;
            }
            if (item.Key.Equals("Wicked Sick"))
            {
                this.Wicked_Sick = item.Value;
            }
        }

        // Counts the controllers flagged as bots among all Controller instances at this moment.
        foreach (var item in Controller.instances)
        {
            if (item.isBot)
            {
                this.AICount++;
            }
        }
        this.Ping = PhotonNetwork.GetPing();
    }

    /// <summary>
    /// Records one use of an ability by raising its counter; ability types without a case here are
    /// ignored, and counts accumulate across calls until ResetData.
    /// </summary>
    public void UseAbility(EAbilityType ability)
    {
        switch (ability)
        {
            case EAbilityType.Counter:
                this.counterCount++;
                break;
            case EAbilityType.Dash:
                this.dashCount++;
                break;
            case EAbilityType.Fireball:
                this.fireballCount++;
                break;
            case EAbilityType.Heal:
                this.healCount++;
                break;
            case EAbilityType.Hook:
                this.hookCount++;
                break;
            case EAbilityType.Shield:
                this.shieldCount++;
                break;
            case EAbilityType.Slam:
                this.slamCount++;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Records one use of a skill named Spike, Spin or Reach; the match is exact and
    /// case-sensitive, any other name is ignored, and skillName must not be null because Equals is
    /// called on it.
    /// </summary>
    public void UseSkill(string skillName)
    {
        if (skillName.Equals("Spike"))
        {
            this.spikeCount++;
        }
        else if (skillName.Equals("Spin"))
        {
            this.spinCount++;
        }
        else if (skillName.Equals("Reach"))
        {
            this.reachCount++;
        }
    }

    /// <summary>
    /// Accumulates one damage event: the type picks the field pair, outDamage picks the
    /// outDamage/killWith fields or the inDamage/killedBy fields, and kill adds one to that kill
    /// count. Example: TakeDamage(Fireball, 12.5, true, true) adds 12.5 to outDamageByFireballCount
    /// and 1 to killWithFireballCount; with outDamage false, the same call updates
    /// inDamageByFireballCount and killedByFireballCount instead.
    /// </summary>
    public void TakeDamage(Player.DamageTypes type, float amount, bool outDamage, bool kill)
    {
        switch (type)
        {
            case DamageTypes.Bomb:
                if (outDamage)
                {
                    this.outDamageByBombCount += amount;
                    // kill is counted as 0 or 1, so a non-lethal hit adds damage without changing
                    // the kill count.
                    this.killWithBombCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByBombCount += amount;
                    this.killedByBombCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.Charge:
                if (outDamage)
                {
                    this.outDamageByChargeCount += amount;
                    this.killWithChargeCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByChargeCount += amount;
                    this.killedByChargeCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.CounterAttack:
                if (outDamage)
                {
                    this.outDamageByCounterAttackCount += amount;
                    this.killWithCounterAttackCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByCounterAttackCount += amount;
                    this.killedByCounterAttackCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.Fireball:
                if (outDamage)
                {
                    this.outDamageByFireballCount += amount;
                    this.killWithFireballCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByFireballCount += amount;
                    this.killedByFireballCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.FlagDrain:
                if (outDamage)
                {
                    this.outDamageByFlagDrainCount += amount;
                    this.killWithFlagDrainCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByFlagDrainCount += amount;
                    this.killedByFlagDrainCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.Hook:
                if (outDamage)
                {
                    this.outDamageByHookCount += amount;
                    this.killWithHookCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByHookCount += amount;
                    this.killedByHookCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.PlayerAttack:
                if (outDamage)
                {
                    this.outDamageByPlayerAttackCount += amount;
                    this.killWithPlayerAttackCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByPlayerAttackCount += amount;
                    this.killedByPlayerAttackCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.ReachAttack:
                if (outDamage)
                {
                    this.outDamageByReachAttackCount += amount;
                    this.killWithReachAttackCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageByReachAttackCount += amount;
                    this.killedByReachAttackCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.SpikeAttack:
                if (outDamage)
                {
                    this.outDamageBySpikeAttackCount += amount;
                    this.killWithSpikeAttackCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageBySpikeAttackCount += amount;
                    this.killedBySpikeAttackCount += kill ? 1 : 0;
                }
                break;
            case DamageTypes.SpinAttack:
                if (outDamage)
                {
                    this.outDamageBySpinAttackCount += amount;
                    this.killWithSpinAttackCount += kill ? 1 : 0;
                }
                else
                {
                    this.inDamageBySpinAttackCount += amount;
                    this.killedBySpinAttackCount += kill ? 1 : 0;
                }
                break;
            // Damage types without a case are ignored, so a new type records nothing until a case
            // is added here.
            default:
                break;
        }
    }
}
