// Stand-in for UnityEngine.Input (Unity engine): mouse/pointer state set by the host (EngineHost.SetPointer), one button change per frame; no touches or keys.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Input
    {
        private struct PointerEvent
        {
            public Vector2 position;
            public bool down;
        }

        private static readonly Queue<PointerEvent> s_Pending = new Queue<PointerEvent>();
        private static Vector3 s_MousePosition;
        private static bool s_Button;
        private static bool s_ButtonDown;
        private static bool s_ButtonUp;

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        public static int touchCount
        {
            // This stub always reports 0 touches. Unity counts the active touches on a touch
            // screen.
            get { return 0; }
        }

        public static bool GetMouseButton(int button)
        {
            // Only button 0 is tracked here. Unity also reports buttons 1 and 2.
            return button == 0 && s_Button;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_ButtonDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && s_ButtonUp;
        }

        internal static void Enqueue(Vector2 position, bool down)
        {
            s_Pending.Enqueue(new PointerEvent { position = position, down = down });
        }

        // Applies queued pointer moves up to and including the first button change.
        internal static void BeginFrame()
        {
            s_ButtonDown = false;
            s_ButtonUp = false;
            while (s_Pending.Count > 0)
            {
                PointerEvent e = s_Pending.Dequeue();
                s_MousePosition = new Vector3(e.position.x, e.position.y, 0f);
                if (e.down != s_Button)
                {
                    s_Button = e.down;
                    s_ButtonDown = e.down;
                    s_ButtonUp = !e.down;
                    break;
                }
            }
        }

        internal static void ResetState()
        {
            s_Pending.Clear();
            s_MousePosition = new Vector3(0f, 0f, 0f);
            s_Button = false;
            s_ButtonDown = false;
            s_ButtonUp = false;
        }
    }
}
