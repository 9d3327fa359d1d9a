/*
 * Implements an on-screen joystick. A pointer down moves the knob to the touch. A drag sets a unit
 * direction from the rest position and keeps the knob within padRadius. Release returns the knob
 * and zeroes the direction. Each of three roles registers itself in its own static slot in Awake,
 * and the aim roles also push direction3D into PlayerController.localInstance. When
 * controlledByOtherScript is set, the pointer handlers do nothing and another script drives the
 * stick through the Callback methods.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VirtualStick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {

	public enum StickTypes
	{
		PlayerControl,
		WeaponAim,
		AbilityOrPickupAim
	}
	public StickTypes stickType = StickTypes.PlayerControl;

	[SerializeField]
	private Image stickImage;
	[SerializeField]
	private Image stickPad;
	[SerializeField]
	private Vector2 positionOverride;
	[SerializeField]
	private Vector2 sizeOverride;
	[SerializeField]
	private Vector2 padSizeOverride;
	[SerializeField]
	private float padRadius = 2.0f;
	[SerializeField]
	private Transform edgeIndicator;

	internal Vector3 defaultPosition;
	
	/// <summary>
	/// direction is a unit vector in the canvas plane, or zero while the stick is released.
	/// direction3D maps its y onto world z.
	/// </summary>
	public Vector2 direction { get; private set; }
	public Vector3 direction3D { get; set; }

	public bool IsVisible()
	{
		return stickImage.enabled;
	}

	private void Awake()
	{
		// A second stick with the same role throws here while its slot is still filled.
		switch( stickType )
		{
		case StickTypes.PlayerControl:
			if( controlInstance != null )
			{
				throw new UnityException("VirtualStick's controlInstance is not null, Singleton already created");
			}
			controlInstance = this;
			break;
		case StickTypes.WeaponAim:
			if( weaponAimInstance != null )
			{
				throw new UnityException("VirtualStick's aimInstance is not null, Singleton already created");
			}
			weaponAimInstance = this;
			break;
		case StickTypes.AbilityOrPickupAim:
			if( abilityOrPickupAimInstance != null )
			{
				throw new UnityException("VirtualStick's abilityOrPickupAimInstance is not null, Singleton already created");
			}
			abilityOrPickupAimInstance = this;
			break;
		default:
			throw new UnityException("Unhandled VritualStick type " + stickType);
		}
	}

	private void Start()
	{
		// A zero override keeps the layout set in the scene.
		if( positionOverride != Vector2.zero )
		{
			( transform as RectTransform ).anchoredPosition = positionOverride;
		}
		if( sizeOverride != Vector2.zero )
		{
			( transform as RectTransform ).sizeDelta = sizeOverride;
		}

		if( padSizeOverride != Vector2.zero )
		{
			( stickPad.transform as RectTransform ).sizeDelta = padSizeOverride;
		}
		
		// Flattens local z before defaultPosition is captured, so the rest point that the drag
		// math measures from lies in the canvas plane.
		transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, 0 );
		
		defaultPosition = transform.position;
		if( stickPad != null )
		{
			stickPad.transform.position = defaultPosition;
		}
		
		if( edgeIndicator != null )
		{
			edgeIndicator.transform.position = defaultPosition;
		}
	}
	
	private void Update()
	{
		// readyToBeClicked becomes true only once the primary button is seen up, so a press that
		// is already held when the stick first updates is ignored.
		if(!Input.GetMouseButton(0))
		{
			readyToBeClicked = true;
		}
	}

	public void SetVisible( bool a_visible )
	{
		stickImage.enabled = a_visible;
		if( stickPad != null )
		{
			stickPad.gameObject.SetActive( a_visible );
		}

		// Aim sticks also show or hide the cancel button, when one exists.
		if( stickType != StickTypes.PlayerControl && CancelStickAimButton.instance )
		{
			CancelStickAimButton.instance.gameObject.SetActive(a_visible);
		}
	}

	public void OnDrag( PointerEventData data )
	{
		if(!readyToBeClicked)
			return;

		if( controlledByOtherScript ) { return; }
		
		DragCallback( data );
	}

	public void DragCallback( PointerEventData data )
	{
		if(HUDManager.instance.paused) { return; }

		if(!readyToBeClicked)
			return;

		// Maps the touch through the UI camera's viewport into centred canvas coordinates, which
		// places the knob under the finger.
		transform.localPosition = ViewportToCanvas(CanvasAccessor.uiCamera.ScreenToViewportPoint( data.position ));

		float magnitude = ( transform.position - defaultPosition ).magnitude;
		// Dividing by the distance gives a unit direction. For example, an offset of (3,4) has
		// magnitude 5 and gives direction (0.6,0.8).
		SetDirection( ( transform.position - defaultPosition ) / magnitude );
		
		// Beyond padRadius, the knob is pulled back onto the circle along the direction. For
		// example, radius 2 with direction (0.6,0.8) puts the knob at offset (1.2,1.6).
		if( magnitude > padRadius )
		{
			transform.position = defaultPosition + new Vector3( direction.x * padRadius, direction.y * padRadius, 0 );
		}

		if( stickType == StickTypes.WeaponAim )
		{
			PlayerController.localInstance.attackChargeDirection = direction3D;
		}
		else if(stickType == StickTypes.AbilityOrPickupAim)
		{
			PlayerController.localInstance.abilityOrPickupChargeDirection = direction3D;
		}
	}
	
	public void SetDirection(Vector2 a_direction)
	{
		direction = a_direction;
		direction3D = new Vector3(direction.x,0,direction.y);
		if( edgeIndicator != null )
		{
			if( a_direction == Vector2.zero )
			{
				edgeIndicator.gameObject.SetActive(false);
			}
			else
			{
				edgeIndicator.gameObject.SetActive(true);
				// The angle comes from Atan2 in degrees about z. For example, direction (0,1)
				// turns the indicator 90 degrees.
				edgeIndicator.rotation = Quaternion.Euler(0,0, Mathf.Rad2Deg * Mathf.Atan2(direction.y,direction.x) );
			}
		}
	}
	
	/// <summary>
	/// Treats sizeDelta as the canvas size and ignores viewport z. For example, viewport x 0.75 on
	/// an 800-wide canvas gives 600 - 400 = 200.
	/// </summary>
	public static Vector2 ViewportToCanvas( Vector3 viewport )
	{
		RectTransform canvasRect = CanvasAccessor.transform;
		return new Vector2(
			viewport.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
			viewport.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f
		);
	}
	
	public static VirtualStick controlInstance;
	public static VirtualStick weaponAimInstance;
	public static VirtualStick abilityOrPickupAimInstance;

	public void OnPointerDown( PointerEventData data )
	{
		if( controlledByOtherScript ) { return; }
		
		PointerDownCallback( data );
	}

	public void PointerDownCallback( PointerEventData data )
	{
		if(HUDManager.instance.paused) { return; }

		if(!readyToBeClicked)
			return;

		transform.localPosition = ViewportToCanvas(CanvasAccessor.uiCamera.ScreenToViewportPoint( data.position ));
		SetVisible(true);
		// When controlledByOtherScript is set, this OnDrag call returns at once, so only the knob
		// position and visibility change until the next DragCallback.
		OnDrag( data );
	}

	public void OnPointerUp( PointerEventData data )
	{
		if( controlledByOtherScript ) { return; }
		PointerUpCallback( data );
	}

	public void PointerUpCallback( PointerEventData data )
	{
		FingerReleased();
	}

	private bool readyToBeClicked = false;
	
	/// <summary>
	/// Returns the knob to rest and clears the direction, which also hides the edge indicator. It
	/// leaves the stick visible.
	/// </summary>
	public void FingerReleased()
	{
		transform.position = defaultPosition;
		SetDirection( Vector2.zero );
	}
	
	/// <summary>
	/// Moves the rest point but not the knob. Unlike Start, it needs both edgeIndicator and
	/// stickPad to be assigned.
	/// </summary>
	public void RecenterOnNewPosition( Vector3 a_pos )
	{
		defaultPosition = a_pos;
		edgeIndicator.transform.position = a_pos;
		stickPad.transform.position = a_pos;
	}
	
	/// <summary>
	/// Releases both aim sticks through OnPointerUp, which does nothing for a controlled stick, and
	/// then releases the relay that last recorded a touch down.
	/// </summary>
	public static void ResetAllAttackSticks()
	{
		weaponAimInstance.OnPointerUp( null );
		abilityOrPickupAimInstance.OnPointerUp( null );
		if( VirtualStickRelay.buttonTouchedDown )
		{
			VirtualStickRelay.buttonTouchedDown.OnPointerUp( null );
		}
	}

	/// <summary>
	/// VirtualStickRelay.OnEnable sets this, so that the relay drives the stick instead of the
	/// stick's own pointer events.
	/// </summary>
	internal bool controlledByOtherScript = false;

	private void OnDisable()
	{

	}
}
