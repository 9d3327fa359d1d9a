/*
 * Passes pointer down, drag and up events from its own rect to the assigned VirtualStick, so
 * touches in this rect act on the stick. The stick's handlers still skip them while
 * controlledByOtherScript is set.
 */
using UnityEngine;

using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class VirtualStickCollisionArea : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {

	[SerializeField]
	private VirtualStick virtualStick;

	public void OnDrag( PointerEventData eventData ) { virtualStick.OnDrag( eventData ); }
	public void OnPointerDown( PointerEventData eventData ) { virtualStick.OnPointerDown( eventData ); }
	public void OnPointerUp( PointerEventData eventData ) { virtualStick.OnPointerUp( eventData ); }
	
}
