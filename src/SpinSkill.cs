using System.Collections;
using UnityEngine;

/// <summary>
/// The Spin charge skill. While charging, the owner sees a circle of the spin's reach; on release
/// it spawns the networked "SpinAttack" around the player, which hits everyone in the radius every
/// HitInterval seconds for the charge's duration, slowing the player and locking the HUD buttons
/// meanwhile (SpinAttack.OnDestroy restores both).
/// </summary>
public class SpinSkill : ButtonChargeSkill
{
    // Per-charge arrays are indexed by the charge count minus one.
    public int currentSpinChargeIndex;
    public float[][] radiusPerChargePerLevel;
    public string[] spinAttackPFXResourcesPaths;
    float[] damagePerCharge;
    float[] durationPerCharge;

    float hitInterval;
    float speedMultiplier;
    string spinIndicatorResourcePath;

    public CircleIndicator spinIndicator;

    SpinAttack spinAttack;

    /// <summary>
    /// Column order of one level's row. HoldTimes, Damages (percent of max health per hit),
    /// Durations, Radii (at player size 1) and SpinAttackPFXResourcePaths hold one comma-separated
    /// value per charge.
    /// </summary>
    protected enum CSVCols
    {
        Name = 0,
        Type,
        SpritePath,
        MaximumChargeLevel,
        HoldTimes,
        Damages,
        Durations,
        Radii,
        HitInterval,
        SpeedMultiplier,
        SpinIndicatorResourcePath,
        SpinAttackPFXResourcePaths,
    }

    public override void AssignData(string[] s_data, Controller _player)
    {
        base.AssignData(s_data, _player);

        name = s_data[(int)CSVCols.Name];
        type = Helpers.ParseEnum<SkillType>(s_data[(int)CSVCols.Type]);
        iconSprite = Resources.Load<Sprite>(s_data[(int)CSVCols.SpritePath]);
        Helpers.ReadInt(s_data, (int)CSVCols.MaximumChargeLevel, out maximumChargeLevel);
        timesToIncrementCharge = Helpers.ReadFloats(s_data, (int)CSVCols.HoldTimes);
        damagePerCharge = Helpers.ReadFloats(s_data, (int)CSVCols.Damages);
        durationPerCharge = Helpers.ReadFloats(s_data, (int)CSVCols.Durations);
        Helpers.ReadFloat(s_data, (int)CSVCols.HitInterval, out hitInterval);
        Helpers.ReadFloat(s_data, (int)CSVCols.SpeedMultiplier, out speedMultiplier);
        spinIndicatorResourcePath = s_data[(int)CSVCols.SpinIndicatorResourcePath];
        spinAttackPFXResourcesPaths = s_data[(int)CSVCols.SpinAttackPFXResourcePaths].Split(',');

        // The reach grows with the player: each level's radius is the charge's radius times that
        // level's size.
        float[] radii = Helpers.ReadFloats(s_data, (int)CSVCols.Radii);
        radiusPerChargePerLevel = new float[radii.Length][];
        for (int i = 0; i < radii.Length; i++)
        {
            radiusPerChargePerLevel[i] = new float[PlayerStats.GetMaxPlayerLevel()];
            for (int j = 0; j < radiusPerChargePerLevel[i].Length; j++)
            {
                radiusPerChargePerLevel[i][j] = radii[i] * PlayerStats.GetPlayerStats(j + 1).scale.x;
            }
        }
    }

    public override bool OnChargingUpdate(float a_timeButtonHeld)
    {
        int old = currentCharge;
        if (base.OnChargingUpdate(a_timeButtonHeld))
        {
            // The indicator is rebuilt only when the charge level changes.
            if (currentCharge != old)
            {
                DestroyIndicator();

                Player player = controller.controlledPlayer;
                spinIndicator = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(spinIndicatorResourcePath), player.position, player.transform.rotation, player.transform).GetComponent<CircleIndicator>();
                spinIndicator.Initialise(controller, radiusPerChargePerLevel[currentCharge - 1][controller.level - 1]);
            }

            return true;
        }

        DestroyIndicator();
        return false;
    }

    public override bool OnChargingRelease()
    {
        DestroyIndicator();

        if (!base.OnChargingRelease())
            return false;

        int chargeIndex = currentCharge - 1;
        currentCharge = 0;

        Player player = controller.controlledPlayer;
        // One spin at a time.
        if (!player || spinAttack != null)
            return false;

        // Read by SpinAttack.Awake on this client.
        currentSpinChargeIndex = chargeIndex;

        if (controller.isMine && !controller.isBot)
        {
            HUDManager.instance.SetButtonsEnabled(false);
        }
        controller.SetUsingAbilitySpeedMult(player, speedMultiplier);

        spinAttack = PhotonNetwork.Instantiate("SpinAttack", player.position, player.transform.rotation, 0, new object[] { controller.PlayerId }).GetComponent<SpinAttack>();
        controller.StartCoroutine(Spin(spinAttack, chargeIndex));

        if (controller.isMe)
        {
            LogStashData.Instance.UseSkill("Spin");
        }

        return true;
    }

    IEnumerator Spin(SpinAttack a_spinAttack, int a_chargeIndex)
    {
        // Damage is in percent of the victim's max health, raised by the meta upgrade percentage.
        float damage = damagePerCharge[a_chargeIndex] * (1 + 0.01f * controller.GetSkillMetaLevelModifier(SkillType.Spin));
        float endTime = Time.time + durationPerCharge[a_chargeIndex];
        WaitForSeconds wait = new WaitForSeconds(hitInterval);

        // The spin removes itself if its player goes first.
        while (a_spinAttack != null && Time.time < endTime)
        {
            a_spinAttack.Attack(damage);
            yield return wait;
        }

        if (a_spinAttack != null)
        {
            PhotonNetwork.Destroy(a_spinAttack.gameObject);
        }
    }

    void DestroyIndicator()
    {
        if (spinIndicator != null)
        {
            UnityEngine.Object.Destroy(spinIndicator.gameObject);
        }
    }

    public override void OnAttackCancelled()
    {
        base.OnAttackCancelled();
        DestroyIndicator();
    }

    public override void OnPlayerLevelUp()
    {
        base.OnPlayerLevelUp();

        if (spinIndicator)
        {
            spinIndicator.OnPlayerLevelUp();
        }
    }

    public override void OnSkillIncreased()
    {
        DestroyIndicator();
    }
}
