/// <summary>
/// Exactly 0..5 (random skills are drawn as Random.Range(0, 6)). Names match the skill tables'
/// Type column, the catalogue ItemClass, the SKILL_<Name>Upgrade ids and the Skill_<Name>
/// resources.
/// </summary>
public enum SkillType
{
    Reach = 0,
    HealthBoost = 1,
    DamageBoost = 2,
    SpeedBoost = 3,
    SpikeDrop = 4,
    Spin = 5
}
