/*
 * Single global instance that respawns a controller by resetting its state.
 */
using UnityEngine;

public class RespawnManager : MonoBehaviour {

    public static RespawnManager instance = null;

    void Awake()
    {
        instance = this;
    }

    public void Respawn(Controller a_player)
    {
        a_player.ResetState();
    }
}
