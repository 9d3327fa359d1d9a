using UnityEngine;

[RequireComponent(typeof(Animator), typeof(CanvasGroup))]
public class EmoteButton : MonoBehaviour
{
	//------------------------------------------
	// Members

	[SerializeField] byte 					emote;

	CanvasGroup 							canvasGroup;		// used to make non interactable when disabled
	Animator								animator;			// used to trigger enable/disable animations

	//------------------------------------------
	// My Functions

	void Awake()
	{
		this.canvasGroup = GetComponent<CanvasGroup>();
		this.animator = GetComponent<Animator>();
	}

	public void SetEnabled( bool a_enabled )
	{
		if ( a_enabled )
		{
			this.animator.Play("On");
		}
		else
		{
			this.animator.Play("Off");
		}


		// Interactability follows the flag at once, whatever state the animation is in.
		this.canvasGroup.interactable = a_enabled;
	}

	// Local player pressed the emote button
	public void PlayEmote()
	{
		// No new emote is sent while one is playing.
		if ( PlayerController.localInstance.isPlayingEmote )
		{
			return;
		}

		// Sent to all clients, the sender included, so it shows locally through the same RPC.
		PlayerController.localInstance.pv.RPC("RpcAddEmote", PhotonTargets.All, this.emote);
	}
}
