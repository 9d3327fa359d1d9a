/*
 * Decides the game mode once when the scene's component wakes, then derives the score limit and
 * whether teams are used. Other scripts read it through the static instance, which is set at the
 * end of Awake.
 */
using UnityEngine;

/// <summary>
/// This class maintains the state of which game mode we're in.
/// </summary>
public class GameModeManager : MonoBehaviour 
{
	/// <summary>
	/// Stays in force when there is no room or the room has no "C1" property.
	/// </summary>
	internal GameMode gameMode = GameMode.FREE_FOR_ALL;
	public static GameModeManager instance;
	internal bool teamsEnabled = false;

	public enum GameMode
	{
		TEAM_2V2,
		TEAM_5V5,
		FREE_FOR_ALL,
		OFFLINE_BOTS,
		TUTORIAL,
		TEAM_5V5_TUTORIAL
	}

	/// <summary>
	/// Stays -1 in modes without teams, where no score limit is loaded.
	/// </summary>
	private int scoreToWin = -1;


	public bool inTutorial {
		get {
			return (gameMode == GameMode.TUTORIAL);
		}
	}

	void Awake()
	{
		Menu.playedGameBefore = true;

		// get the gamemode from room custom properties if set.
		if (PhotonNetwork.room != null)
		{
			var roomProperties = PhotonNetwork.room.CustomProperties;
			object outObj = null;
			if (roomProperties.TryGetValue ("C1", out outObj))
			{
				// The property must be stored as a byte; unboxing any other type throws
				// InvalidCastException.
				gameMode = (GameModeManager.GameMode)(byte)outObj;
			}
		}

		switch (gameMode)
		{
		case GameMode.TEAM_2V2:
			scoreToWin = Variables.GetInt ("ScoreLimit2v2");
			teamsEnabled = true;
			break;
		case GameMode.TEAM_5V5:
		case GameMode.TEAM_5V5_TUTORIAL:
			scoreToWin = Variables.GetInt ("ScoreLimit5v5");
			teamsEnabled = true;
			break;
		case GameMode.FREE_FOR_ALL:
		case GameMode.OFFLINE_BOTS:
		case GameMode.TUTORIAL:
			teamsEnabled = false;
			break;
		}

		instance = this;
	}

	public int GetScoreToWin()
	{
		return scoreToWin;
	}
}
