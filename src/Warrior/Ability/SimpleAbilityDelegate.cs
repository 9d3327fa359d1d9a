/*
 * A callback type that takes the Ability concerned and returns nothing.
 */
namespace Warrior.Ability {
    public delegate void SimpleAbilityDelegate(Ability a_ability);
}
