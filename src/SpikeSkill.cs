using System.Collections;
using UnityEngine;

/// <summary>
/// The SpikeDrop charge skill. On release the owner drops a trail of spikes (the networked "Spike"
/// prefab) for the charge's drop duration; Controller.RpcChargeRelease clears the previous trail
/// and plays the animation for that duration on every client.
/// </summary>
public class SpikeSkill : ButtonChargeSkill
{
    // Per-charge arrays are indexed by the charge count; entry 0 (no charge) is 0.
    public float[] spikeDropDurationPerCharge;
    float[] damagePerCharge;

    // The charge being or last released; the owner reads it when the release RPC arrives.
    public int lastUsedCharge;

    float dropInterval;
    float spikeLifetime;

    Coroutine dropSpikes;

    /// <summary>
    /// Column order of one level's row. HoldTimes, DropDurations and Damages hold one
    /// comma-separated value per charge.
    /// </summary>
    protected enum CSVCols
    {
        Name = 0,
        Type,
        SpritePath,
        MaximumChargeLevel,
        HoldTimes,
        DropDurations,
        Damages,
        DropInterval,
        SpikeLifetime,
    }

    public override void AssignData(string[] s_data, Controller _player)
    {
        base.AssignData(s_data, _player);

        name = s_data[(int)CSVCols.Name];
        type = Helpers.ParseEnum<SkillType>(s_data[(int)CSVCols.Type]);
        iconSprite = Resources.Load<Sprite>(s_data[(int)CSVCols.SpritePath]);
        Helpers.ReadInt(s_data, (int)CSVCols.MaximumChargeLevel, out maximumChargeLevel);
        timesToIncrementCharge = Helpers.ReadFloats(s_data, (int)CSVCols.HoldTimes, 0);
        spikeDropDurationPerCharge = Helpers.ReadFloats(s_data, (int)CSVCols.DropDurations, 1);
        damagePerCharge = Helpers.ReadFloats(s_data, (int)CSVCols.Damages, 1);
        Helpers.ReadFloat(s_data, (int)CSVCols.DropInterval, out dropInterval);
        Helpers.ReadFloat(s_data, (int)CSVCols.SpikeLifetime, out spikeLifetime);
    }

    public override bool OnChargingUpdate(float a_timeButtonHeld)
    {
        bool charged = base.OnChargingUpdate(a_timeButtonHeld);
        if (charged)
        {
            lastUsedCharge = currentCharge;
        }
        return charged;
    }

    public override bool OnChargingRelease()
    {
        if (!base.OnChargingRelease())
            return false;

        lastUsedCharge = currentCharge;
        currentCharge = 0;

        if (!controller.controlledPlayer)
            return false;

        if (dropSpikes != null)
            controller.StopCoroutine(dropSpikes);
        dropSpikes = controller.StartCoroutine(DropSpikes(lastUsedCharge));

        if (controller.isMe)
        {
            LogStashData.Instance.UseSkill("Spike");
        }

        return true;
    }

    IEnumerator DropSpikes(int a_charge)
    {
        // Damage is in percent of the victim's max health, raised by the meta upgrade percentage.
        float damage = damagePerCharge[a_charge] * (1 + 0.01f * controller.GetSkillMetaLevelModifier(SkillType.SpikeDrop));
        float endTime = Time.time + spikeDropDurationPerCharge[a_charge];
        WaitForSeconds wait = new WaitForSeconds(dropInterval);

        while (Time.time < endTime)
        {
            Player player = controller.controlledPlayer;
            if (!player || player.isDead)
                break;

            PhotonNetwork.Instantiate("Spike", player.position, Quaternion.identity, 0, new object[] { controller.PlayerId, damage, spikeLifetime });
            yield return wait;
        }

        dropSpikes = null;
    }
}
