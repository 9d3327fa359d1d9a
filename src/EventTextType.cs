/// <summary>
/// Kinds of event text: damage, ability damage, level-up and score gain.
/// </summary>
public enum EventTextType
{
    DAMAGE,
    DAMAGE_ABILITY,
    LEVEL_UP,
    SCORE_GAIN
}
