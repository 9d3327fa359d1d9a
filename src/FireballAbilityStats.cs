/*
 * Holds the fireball's per-level lifetime, speed, damage and radius, parsed into the static
 * allStats array by the shared ReadString. Fireball reads them for its destroy timer, its
 * per-frame movement, the damage it deals and the width of its character sphere cast.
 * ReadStatsFromString must run before any getter.
 */
using Warrior.Ability;
using UnityEngine;

public class FireballAbilityStats : AbilityStats
{
    public new class LevelStats : AbilityStats.LevelStats
    {
        /// <summary>
        /// Indices must match the column order of the tab-separated data; Radius is the last
        /// column.
        /// </summary>
        new private enum CSVColumns
        {
	        Level = 0,
	        Cooldown = 1,
	        Lifetime = 2,
	        Speed = 3,
	        Damage = 4,
			Radius = 5,
		}
        
        public float lifetime;
        public float speed;
        public float damage;
		public float radius;

        public override void Initialise(string[] a_data)
        {
            base.Initialise(a_data);

            Helpers.ReadFloat(a_data, (int)CSVColumns.Lifetime, out lifetime);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Speed, out speed);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Damage, out damage);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Radius, out radius);
        }
    }

    public static LevelStats[] allStats;

    public static void ReadStatsFromString(string a_string)
    {
        ReadString(a_string, out allStats);
    }

    public static float GetCooldown(int a_level)
    {
        return allStats[a_level-1].cooldown;
    }

	/// <summary>
	/// Level 1 reads index 0, the first data row after the header.
	/// </summary>
	public static float GetLifeTime(int a_level)
    {
        return allStats[a_level-1].lifetime;
    }

    public static float GetSpeed(int a_level)
    {
        return allStats[a_level-1].speed;
    }

    public static float GetDamage(int a_level)
    {
        return allStats[a_level-1].damage;
    }

	/// <summary>
	/// Used as the SphereCastAll radius, so a larger value lets the fireball strike players further
	/// off its flight line.
	/// </summary>
	public static float GetRadius(int a_level)
	{
		return allStats[a_level-1].radius;
	}
}
