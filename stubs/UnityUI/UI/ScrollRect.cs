// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): keeps the scroll position as normalized values; onValueChanged fires when one changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private RectTransform m_Viewport;

        [SerializeField]
        private bool m_Horizontal = true;

        [SerializeField]
        private bool m_Vertical = true;

        // Content starts at its top-left corner, as a freshly laid out Unity scroll view does.
        [SerializeField]
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(new Vector2(value, m_NormalizedPosition.y)); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(new Vector2(m_NormalizedPosition.x, value)); }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// Only stores the value and raises the event, where Unity's ScrollRect also moves the
        /// content within the viewport and reads its position back from the content bounds.
        /// </summary>
        private void SetNormalizedPosition(Vector2 position)
        {
            if (position.x == m_NormalizedPosition.x && position.y == m_NormalizedPosition.y)
            {
                return;
            }
            m_NormalizedPosition = position;
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }
    }
}
