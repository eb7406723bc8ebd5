// Stand-in for UnityEngine.EventSystems' event data classes (Unity UI): what a handler receives for a pointer or selection event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        /// <summary>
        /// Null without an event system; Unity's getter throws.
        /// </summary>
        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>
        /// Starts at 0; Unity's constructor sets -1.
        /// </summary>
        public int pointerId { get; set; }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }

        public int clickCount { get; set; }

        public GameObject pointerPress { get; set; }
    }
}
