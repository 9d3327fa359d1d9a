/// <summary>
/// What a row of the medal table (MedalTypesStats) rewards. Value1 and Value2 are the row's
/// numbers; a type that needs neither ignores them.
/// </summary>
public enum MedalTypes
{
    FirstKillOfGame,        // own kill that is the first kill of the match
    KillStreak,             // Value1: kills this life, reached exactly
    MultiKill,              // Value1: kills in a chain, reached exactly; Value2: most seconds between two kills of it
    KillAfterDeathsInARow,  // Value1: own deaths in a row without a kill before this kill
    KillOwnKiller,          // kill the player who killed you last
    KillRecentKiller,       // Value1: most seconds since the victim's own kill (of someone else)
    EndKillStreak,          // Value1: victim's kills this life, at least
    KillLeader,             // victim has the best score of the others, above 0
    KillHigherLevel,        // Value1: levels the victim is above you, at least
    KillJustSpawned,        // Value1: seconds the victim had been alive, at most
    KillWithDamageType,     // Value1: the Player.DamageTypes value of the killing blow
    KillWhileCarryingFlag,  // kill while you hold the flag
    KillFlagCarrier,        // kill the flag holder
    KillMultipleWithBomb,   // Value1: players one bomb killed, at least (the highest met is given)
    HookPlayer,             // Value1: distance to the hooked player, at least
    SlamPlayers,            // Value1: players one slam hit, at least (the highest met is given)
    Counter,                // Value1: counters needed for each medal
    ShieldDamage,           // Value1: damage blocked needed for each medal
    Heal,                   // Value1: percent of max health one heal restores, at least
    HealFromLowHealth,      // Value1: health percent before, at most; Value2: health percent after, at least
}
