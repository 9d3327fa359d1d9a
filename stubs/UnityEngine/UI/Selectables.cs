// Stand-in for Unity's UI controls (engine, not rebuilt): data components holding their state. A run
// presses a button with onClick.Invoke().
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Animator animator { get { return GetComponent<Animator>(); } }
    }

    public class Button : Selectable
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_Value;
        public float minValue = 0f;
        public float maxValue = 1f;
        /// <summary>
        /// This setter only clamps, unlike Unity's, which also rounds when wholeNumbers is on and
        /// raises onValueChanged.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public RectTransform viewport;
        public MovementType movementType = MovementType.Elastic;
        public bool horizontal = true;
        public bool vertical = true;
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
