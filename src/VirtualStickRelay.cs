/*
 * Lets a button take over a VirtualStick. When HoldToAimEnabled is true, a touch down records the
 * time and enters TouchedDown. A drag after timeBeforeTappingBecomesDragging seconds shows the
 * stick, can recenter it on this button, and switches to Dragging, where later drags move the
 * stick. Release returns the stick to rest, applies its released visibility, and goes back to
 * Idle.
 */
using UnityEngine;

using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public abstract class VirtualStickRelay : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IDragHandler {

	[SerializeField]
	[Header("Virtual Stick Relay")]
	protected VirtualStick virtualStick;
	[SerializeField]
	private bool stickVisibleWhenReleased;
	[SerializeField]
	private bool overrideSticksPositionOnTouchDown;
	[SerializeField]
	private float timeBeforeTappingBecomesDragging = 0.2f;

	protected enum VirtualStickStates
	{
		Idle,
		TouchedDown,
		Dragging
	}
	protected VirtualStickStates virtualStickState = VirtualStickStates.Idle;
	private float touchDownTime = 0;
	
	protected abstract bool HoldToAimEnabled();

	/// <summary>
	/// Set on each touch down that has a controlled player, and never cleared on release.
	/// ResetAllAttackSticks releases it.
	/// </summary>
	public static VirtualStickRelay buttonTouchedDown;

	protected virtual void OnEnable()
	{
		// Stops the stick's own pointer handlers so that only this relay moves it.
		virtualStick.controlledByOtherScript = true;
		virtualStick.SetVisible(stickVisibleWhenReleased);
	}

	public virtual void OnDrag( PointerEventData eventData ) {

		if( virtualStickState == VirtualStickStates.TouchedDown )
		{
			// Drags before the threshold, 0.2 seconds by default, leave the state at TouchedDown,
			// so a quick tap never shows the stick.
			if( HoldToAimEnabled() && Time.time - touchDownTime > timeBeforeTappingBecomesDragging )
			{
				if(overrideSticksPositionOnTouchDown)
				{
					virtualStick.RecenterOnNewPosition(transform.position);
				}
				virtualStick.SetVisible(true);
				// Places the knob at the touch. Its inner OnDrag returns because the stick is
				// controlled, so the next drag sets the direction.
				virtualStick.PointerDownCallback(eventData);
				virtualStickState = VirtualStickStates.Dragging;
			}
		}
		else if( virtualStickState == VirtualStickStates.Dragging )
		{
			virtualStick.DragCallback( eventData );
		}
	}

	public virtual void OnPointerDown( PointerEventData eventData ) {

		if( PlayerController.localInstance.controlledPlayer == null )
		{
			return;
		}
		buttonTouchedDown = this;

		if( HoldToAimEnabled() )
		{
			if( virtualStick.stickType == VirtualStick.StickTypes.AbilityOrPickupAim )
			{
				// Seeds the ability aim with the player's facing before any drag changes it.
				PlayerController.localInstance.abilityOrPickupChargeDirection = PlayerController.localInstance.controlledPlayer.transform.forward;
			}

			touchDownTime = Time.time;
			virtualStickState = VirtualStickStates.TouchedDown;
		}
	}

	public virtual void OnPointerUp( PointerEventData eventData )	{
		
		if( HoldToAimEnabled() )
		{
			virtualStick.PointerUpCallback( eventData );
			virtualStick.SetVisible( stickVisibleWhenReleased );
			virtualStickState = VirtualStickStates.Idle;
		}
	}

	public virtual void OnPointerExit( PointerEventData eventData ) {
		
	}
}
