/*
 * When disableOnDrag is set, this turns off ScreenScroller swipe handling from pointer down or
 * drag start until pointer up or drag end. This lets a draggable child element take the gesture
 * instead. It writes to ScreenScroller.Instance, so that singleton must exist before any of these
 * events fire.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScreenScrollerNotifier : MonoBehaviour , IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{

    [SerializeField] private bool disableOnDrag;

    public void OnBeginDrag(PointerEventData data)
    {
        if (disableOnDrag == true)
        {
            ScreenScroller.Instance.scrollEnabled = false;
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (disableOnDrag == true)
        {
            ScreenScroller.Instance.scrollEnabled = true;
        }
    }

    public void OnPointerDown( PointerEventData data )
    {
        if (disableOnDrag == true)
        {
            ScreenScroller.Instance.scrollEnabled = false;
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (disableOnDrag == true)
        {
            ScreenScroller.Instance.scrollEnabled = true;
        }
    }
}
