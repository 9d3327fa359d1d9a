using System;

/// <summary>
/// Room size limits of one game mode, set in PhotonNetworkManager's inspector.
/// </summary>
[Serializable]
public class PlayersPerMode
{
	public GameModeManager.GameMode mode;
	public byte minPlayersPerRoom;
	public byte maxPlayersPerRoom;
}
