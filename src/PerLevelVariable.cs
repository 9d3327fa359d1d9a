/*
 * Holds a value that grows linearly with level, where value is the value at the current level and
 * increasePerLevel is added for each level step. SetToLevel has to call GetAtLevel before it
 * updates level, because GetAtLevel measures from the current level.
 */
using UnityEngine;
using System;

[Serializable]
public abstract class PerLevelVariable<T>
{
	public T value;
	public T increasePerLevel;
	public abstract void AddLevels( int a_levels );
	public abstract void Reset();
	public abstract T GetAtLevel( int a_level );
	
	protected int level = 1;
	
	public void SetToLevel( int a_level )
	{
		value = GetAtLevel( a_level );
		level = a_level;
	}
}

[Serializable]
public class PerLevelFloat : PerLevelVariable<float>
{
	public PerLevelFloat( float a_value, float a_increasePerLevel )
	{
		value = a_value;
		increasePerLevel = a_increasePerLevel;
	}
	
	public override void AddLevels( int a_levels )
	{
		value += increasePerLevel * a_levels;
		level += a_levels;
	}
	public override void Reset()
	{
		// Removes every step above level 1. For example, value 14 at level 5 with step 2 returns
		// to 14 - 2*4 = 6.
		value -= increasePerLevel * ( level - 1 );
		level = 1;
	}
	public override float GetAtLevel( int a_level )
	{
		// Works from the current value. For example, value 10 at level 3 with step 2 gives 10 +
		// 2*2 = 14 for level 5.
		return  value + ( a_level - level ) * increasePerLevel;
	}
}

[Serializable]
public class PerLevelInt : PerLevelVariable<int>
{
	public PerLevelInt( int a_value, int a_increasePerLevel )
	{
		value = a_value;
		increasePerLevel = a_increasePerLevel;
	}
	
	public override void AddLevels( int a_levels )
	{
		value += increasePerLevel * a_levels;
		level += a_levels;
	}
	public override void Reset()
	{
		value -= increasePerLevel * ( level - 1 );
		level = 1;
	}
	public override int GetAtLevel( int a_level )
	{
		return  value + ( a_level - level ) * increasePerLevel;
	}
}
