/*
 * Chooses a host-status state for an icon. On Start, if no state has been chosen yet, it picks
 * Host or Client from PhotonNetwork.isMasterClient; later host changes go through JustBecameHost,
 * and every choice is passed to SetState.
 */
using UnityEngine;
using UnityEngine.UI;

public class HostIcon : MonoBehaviour 
{
    public enum States
    {
        NotSet,
        Host,
        MigratedHost,
        Client
    }

    [SerializeField]
    private Image icon;

    private States state = States.NotSet;

    [SerializeField]
    private Color hostColor = Color.green;
    [SerializeField]
    private Color migratedHostColor = new Color(1, 0.75f, 0, 1);

	void Start () 
    {
        if (state == States.NotSet)
        {
            SetState(PhotonNetwork.isMasterClient ? States.Host : States.Client);
        }
    }

    public void JustBecameHost()
    {
        // A player who was a client when host status arrived is marked MigratedHost; any other
        // current state is marked Host.
        if(state == States.Client)
        {
            SetState(States.MigratedHost);
        }
        else
        {
            SetState(States.Host);
        }
    }

    public void SetState(States a_state)
    {
    }
}
