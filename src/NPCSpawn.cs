/*
 * Spawns NPCs for a networked match. Start first reads the per-mode NPC cap into
 * maxNoOfNPCsForCurrentMode and starts a timed coroutine, then on the master client spawns the
 * mode's startup batch. The coroutine spawns one NPC per interval, only on the master client and
 * only while the live NPC count is below that cap. Spawn itself refuses during pre-game, during
 * tutorial steps other than gameplay, and after the game ends. SpawnFromPlayer sends an RPC to the
 * master client, which creates an NPC at that player's position, gives it the player's colour and
 * launches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class SpawnType
{
	public GameObject NPC;

	public uint relativeProbability;
	[HideInInspector]
	public float chanceEnd;

}

/// <summary>
///  Attached to the NPCSpawner object in the scene.
/// Will spawn npcs at a configured rate, positioning them at a random
/// position inside the game area.
/// </summary>
public class NPCSpawner : Photon.MonoBehaviour, IPunObservable
{
	public GameObject npcPrefab;
	public GameObject spawnFromPlayerNPC;
	/// <summary>
	/// Stays 0 for game modes that SetUpSpawning does not list, so the timed check
	/// NPC.instances.Count &lt; 0 never passes and no timed spawns happen in those modes.
	/// </summary>
	uint maxNoOfNPCsForCurrentMode;
	[SerializeField]
	float playerDeathNPCSpawnRadius;

	public static NPCSpawner instance;

	void Awake()
	{
		// The newest instance to wake overwrites this static reference.
		instance = this;
	}

	// Use this for initialization
	void Start()
	{
		SetUpSpawning();
		if(PhotonNetwork.isMasterClient)
		{
			SpawnInitialXPPips();
		}
	}

	public void SpawnInitialXPPips()
	{
		uint initialNPCCount;
		switch (GameModeManager.instance.gameMode)
		{
			case GameModeManager.GameMode.FREE_FOR_ALL:
				initialNPCCount = (uint)Variables.GetInt ("FFAStartupNPCs");
				break;
			case GameModeManager.GameMode.TEAM_2V2:
				initialNPCCount = (uint)Variables.GetInt ("2v2StartupNPCs");
				break;
			case GameModeManager.GameMode.TEAM_5V5:
			case GameModeManager.GameMode.TEAM_5V5_TUTORIAL:
				initialNPCCount = (uint)Variables.GetInt ("5v5StartupNPCs");	
				break;
			default:
				initialNPCCount = 0;
				break;
		}
		// Each call goes through Spawn's guards, so a batch started while isInPreGame is true
		// creates nothing: 30 startup NPCs would become 0.
		for (int i=0 ; i<initialNPCCount ; i++)
		{
			Spawn();
		}
	}

	public void SetUpSpawning()
	{
		switch (GameModeManager.instance.gameMode)
		{
			case GameModeManager.GameMode.FREE_FOR_ALL:
				maxNoOfNPCsForCurrentMode = (uint)Variables.GetInt ("FFAMaxNPCs");
				break;
			case GameModeManager.GameMode.TEAM_2V2:
				maxNoOfNPCsForCurrentMode = (uint)Variables.GetInt ("2v2MaxNPCs");
				break;
			case GameModeManager.GameMode.TEAM_5V5:
			case GameModeManager.GameMode.TEAM_5V5_TUTORIAL:
				maxNoOfNPCsForCurrentMode = (uint)Variables.GetInt ("5v5MaxNPCs");	
				break;
			case GameModeManager.GameMode.TUTORIAL:
				maxNoOfNPCsForCurrentMode = (uint)Variables.GetInt ("FFAMaxNPCs");
				break;
		}

		StartCoroutine (SpawnOverTime ());
	}

	private IEnumerator SpawnOverTime()
	{
		// Built once and reused, so the spawn rate is read only when the coroutine starts.
		WaitForSeconds spawnWait = new WaitForSeconds (Variables.GetFloat("NPCSpawnRate"));

		while (true)
		{
			// wait until next spawn, then spawn
			yield return spawnWait;
			// Checked on every tick rather than once, because which client is master can change
			// during a match.
			if (PhotonNetwork.isMasterClient && NPC.instances != null && NPC.instances.Count < maxNoOfNPCsForCurrentMode)
			{
				Spawn ();
			}
		}
	}
		
	void Spawn ()
	{
		// don't spawn before the game has started
		if(PhotonGameController.instance.isInPreGame)
		{
			return;
		}

		if(GameModeManager.instance.inTutorial && !(TutorialManager.instance.step is TutorialStep_Gameplay))
		{
			return;
		}

		if (PhotonGameController.instance.isGameEnded)
		{
			return;
		}

		GameObject go = PhotonWrapper.Instantiate (this.npcPrefab.name, SpawnPosManager.instance.GetRandomNPCSpawnPosition (), Quaternion.identity, false);
		NPC npc = go.GetComponent<NPC> ();
		npc.SetRandomColor ();
	}
		
	public void SpawnFromPlayer (Player a_player, bool a_onlySpawnBehind)
	{
		if(PhotonGameController.instance.isInPreGame)
		{
			return;
		}

		// Only the master client instantiates these NPCs, so the player is sent by PlayerId and
		// looked up again there.
		this.photonView.RPC ("MasterClientSpawnFromPlayer", PhotonNetwork.masterClient, a_player.controller.PlayerId, a_onlySpawnBehind);
	}

	[PunRPC]
	void MasterClientSpawnFromPlayer (int a_playerIndex, bool a_onlySpawnBehind)
	{
		if(PhotonGameController.instance.isInPreGame)
		{
			return;
		}

		Player player = Player.GetPlayerFromIndex (a_playerIndex);

		if (player == null)
		{
			throw new UnityException ("Invalid player when spawning NPC from a player on the master client!");
		}

		// Faces the NPC opposite to the player's forward direction before it is launched.
		GameObject go = PhotonWrapper.Instantiate (this.spawnFromPlayerNPC.name, player.transform.position, Quaternion.LookRotation (-player.transform.forward), false);
		NPC npc = go.GetComponent<NPC> ();
		npc.SetColorIdx (player.controller.equip.colour);
		npc.LaunchFromPlayer(player, playerDeathNPCSpawnRadius, a_onlySpawnBehind);
	}

	public void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
	{
	}
}
