// Host hook, not a Unity API: delivers a pointer click to a GameObject the way Unity's input module and ExecuteEvents do.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class UIInput
    {
        // Sends pointer down, up and click for a left-button tap on go. Each event goes to the nearest object
        // (go or a parent) that handles it, like a tap on a button's label reaches the button. Nothing is sent
        // when go is inactive or a CanvasGroup above it has blocksRaycasts off. Returns true if any handler ran.
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy || !RaycastsReach(go))
            {
                return false;
            }

            EventSystem eventSystem = EventSystem.current;
            PointerEventData eventData = new PointerEventData(eventSystem);
            eventData.pointerId = -1;
            eventData.button = PointerEventData.InputButton.Left;
            eventData.clickCount = 1;
            RectTransform rectTransform = go.transform as RectTransform;
            eventData.position = rectTransform != null ? new Vector2(rectTransform.position.x, rectTransform.position.y) : Vector2.zero;

            bool handled = false;

            // A tap on something that cannot be selected clears the current selection.
            GameObject selectHandler = GetEventHandler<ISelectHandler>(go);
            if (eventSystem != null && selectHandler != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, eventData);
            }

            GameObject pressed = GetEventHandler<IPointerDownHandler>(go);
            if (pressed != null)
            {
                handled |= Send<IPointerDownHandler>(pressed, handler => handler.OnPointerDown(eventData));
            }
            else
            {
                pressed = GetEventHandler<IPointerClickHandler>(go);
            }
            eventData.pointerPress = pressed;

            handled |= Send<IPointerUpHandler>(pressed, handler => handler.OnPointerUp(eventData));

            if (pressed != null && pressed == GetEventHandler<IPointerClickHandler>(go))
            {
                handled |= Send<IPointerClickHandler>(pressed, handler => handler.OnPointerClick(eventData));
            }

            eventData.pointerPress = null;
            return handled;
        }

        internal static bool Send<T>(GameObject target, Action<T> send) where T : class, IEventSystemHandler
        {
            List<T> handlers = GetHandlers<T>(target);
            for (int i = 0; i < handlers.Count; i++)
            {
                try
                {
                    send(handlers[i]);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            return handlers.Count > 0;
        }

        private static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            Transform current = root != null ? root.transform : null;
            while (current != null)
            {
                if (GetHandlers<T>(current.gameObject).Count > 0)
                {
                    return current.gameObject;
                }
                current = current.parent;
            }
            return null;
        }

        private static List<T> GetHandlers<T>(GameObject target) where T : class, IEventSystemHandler
        {
            List<T> handlers = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return handlers;
            }

            foreach (Component component in target.GetComponents<Component>())
            {
                T handler = component as T;
                if (handler == null)
                {
                    continue;
                }

                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                handlers.Add(handler);
            }
            return handlers;
        }

        // A CanvasGroup with blocksRaycasts off hides its whole subtree from the pointer.
        private static bool RaycastsReach(GameObject go)
        {
            Transform current = go.transform;
            while (current != null)
            {
                CanvasGroup group = current.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
                current = current.parent;
            }
            return true;
        }
    }
}
