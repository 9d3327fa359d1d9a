/*
 * Holds a room's minimum and maximum player counts as bytes, set together.
 */
using UnityEngine;

internal struct PlayersPerModeWithoutMode
{
	public byte minPlayersPerRoom;
	public byte maxPlayersPerRoom;

	public PlayersPerModeWithoutMode(byte a_minPlayers, byte a_maxPlayers)
	{
		this.minPlayersPerRoom = a_minPlayers;
		this.maxPlayersPerRoom = a_maxPlayers;
	}
}
