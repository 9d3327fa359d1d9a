/// <summary>
/// Sent as the damage-type byte of CallTakeDamageOnOwningPlayer and read back as
/// Player.DamageTypes, so each value equals its DamageTypes counterpart (ESpin = SpinAttack).
/// </summary>
public enum InstaKillSource
{
    ESpin = 2
}
