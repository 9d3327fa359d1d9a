/*
 * Keeps a match topped up with bots on the master client. FillGameWithBots spawns enough bots to
 * reach the game mode's minimum player count, or a fixed tutorial count. OnPlayerLeft prunes
 * destroyed controllers and adds one bot if the count falls below the minimum. OnPlayerJoined
 * removes one bot when the count exceeds the minimum. All of these read the shared
 * Controller.instances list, and AddBot does nothing during pre-game or before a local player
 * controller exists.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class BotManager : MonoBehaviour
{
    public static BotManager instance;
    public BotController botController;

    [SerializeField]
    float timeToSpawnBotsOver;


    void Awake()
    {
        instance = this;
    }

    public void FillGameWithBots()
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Offline, the local player is counted as the only player.
            int players = PhotonNetwork.offlineMode ? 1 : PhotonNetwork.room.PlayerCount;

            // Example: a minimum of 6 with 2 players in the room gives 4 bots. A zero or negative
            // result spawns nothing because the loop below doesn't run.
            int numBotsToSpawn = PhotonNetworkManager.instance.playersPerModeSorted[GameModeManager.instance.gameMode].minPlayersPerRoom - players;

            if (GameModeManager.instance.inTutorial)
            {
                // In the tutorial, the count comes from the "BotsInTutorialGame" variable and the
                // room's player count is ignored.
                numBotsToSpawn = Variables.GetInt("BotsInTutorialGame");
            }

            for (int i = 0; i < numBotsToSpawn; i++)
            {
                AddBot();
            }

            if (GameModeManager.instance.inTutorial)
            {
                // Marks every bot controller registered at this point so it skips its initial
                // spawn.
                for (int i = 0; i < Controller.instances.Count; i++)
                {
                    if (Controller.instances[i].isBot)
                    {
                        Controller.instances[i].disableInitialSpawn = true;
                    }
                }
            }
        }

    }

    void Update()
    {

    }

    public void AddBot()
    {
        if (PhotonGameController.instance.isInPreGame)
            return;

        if (PlayerController.localInstance == null)
            return;

        // Instantiates the bot controller prefab by its name at the origin. Any controlled
        // character is left to the bot controller.
        PhotonWrapper.Instantiate(botController.name, Vector3.zero, Quaternion.identity, false);
    }

    public void OnPlayerLeft()
    {
        if (PhotonGameController.instance.isInPreGame)
            return;

        // Destroyed controllers test as false under Unity object comparison. Decrementing i after
        // RemoveAt stops the following entry from being skipped.
        for (int i = 0; i < Controller.instances.Count; i++)
        {
            if (!Controller.instances[i])
            {
                Controller.instances.RemoveAt(i);
                i--;
            }
        }

        if (PhotonNetwork.isMasterClient)
        {
            // The check uses the pruned count, so at most one bot is added per departure.
            if (Controller.instances.Count < PhotonNetworkManager.instance.playersPerModeSorted[GameModeManager.instance.gameMode].minPlayersPerRoom)
            {
                AddBot();
            }
        }
    }

    public void OnPlayerJoined()
    {

        if (PhotonGameController.instance.isInPreGame)
            return;

        // Removes at most one bot per join, and only while the registered count is above the mode
        // minimum.
        if (Controller.instances.Count > PhotonNetworkManager.instance.playersPerModeSorted[GameModeManager.instance.gameMode].minPlayersPerRoom)
        {
            List<Controller> bots = new List<Controller>();

            // Bots are collected back to front, so bots[0] is the bot furthest along in
            // Controller.instances.
            for (int i = Controller.instances.Count - 1; i >= 0; i--)
            {
                Controller control = Controller.instances[i];

                if (control.isBot)
                {
                    bots.Add(control);
                }
            }

            // The first bot found on the team with the most players is destroyed together with its
            // controlled character, and the method returns. If no bot is on that team, the
            // fallback below removes bots[0] instead.
            int teamWithMostPlayers = Controller.GetTeamWithMostPlayers();

            for (int i = 0; i < bots.Count; i++)
            {
                if (bots[i].team == teamWithMostPlayers)
                {
                    if (bots[i].controlledPlayer != null)
                    {
                        PhotonNetwork.Destroy(bots[i].controlledPlayer.gameObject);
                    }

                    PhotonNetwork.Destroy(bots[i].gameObject);
                    return;
                }
            }
            if (bots.Count > 0)
            {
                if (bots[0].controlledPlayer != null)
                {
                    PhotonNetwork.Destroy(bots[0].controlledPlayer.gameObject);
                }

                PhotonNetwork.Destroy(bots[0].gameObject);
            }
        }
    }

    public void DisableAllBots()
    {
        // Calls DisablePlayer on every registered controller, human or bot.
        for (int i = 0; i < Controller.instances.Count; i++)
        {
            Controller.instances[i].DisablePlayer();
        }
    }
}
