// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): knows the current selection; the enabled one is EventSystem.current.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        [System.NonSerialized]
        private GameObject m_CurrentSelected;
        [System.NonSerialized]
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                // Destroyed systems are pruned on each read here; Unity's getter returns the first
                // entry as is.
                m_EventSystems.RemoveAll(eventSystem => eventSystem == null);
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                // An unknown system is ignored here; Unity logs an error.
                if (index >= 0)
                {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }

            UIInput.Send<IDeselectHandler>(m_CurrentSelected, handler => handler.OnDeselect(pointer));
            m_CurrentSelected = selected;
            UIInput.Send<ISelectHandler>(m_CurrentSelected, handler => handler.OnSelect(pointer));
            m_SelectionGuard = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this))
            {
                m_EventSystems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
