namespace Warrior.Ability {
    /// <summary>
    /// NONE is 0 and the abilities fill 1..7, so ability list index i is value i + 1. Names match
    /// the catalogue ItemClass, the ABILITY_<Name>Upgrade ids and the Ability_Icon_/Preview_
    /// resources.
    /// </summary>
    public enum EAbilityType {
        NONE = 0,
        Counter,
        Dash,
        Fireball,
        Heal,
        Hook,
        Shield,
        Slam
    }
}
