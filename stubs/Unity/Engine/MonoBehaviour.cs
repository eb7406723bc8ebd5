// Stand-in for UnityEngine.MonoBehaviour (Unity engine): base of the game's scripts; script messages are found by name and coroutines run on the frame loop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Live;
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal bool m_StartQueued;
        [NonSerialized] private ScriptMessages m_Messages;

        internal ScriptMessages messages
        {
            get
            {
                if (m_Messages == null)
                {
                    m_Messages = ScriptMessages.For(GetType());
                }
                return m_Messages;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_GameObject == null || m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
                return null;
            }
            return CoroutineScheduler.Start(this, routine);
        }

        /// <summary>
        /// Both StopCoroutine overloads ignore a null routine in this stub, unlike Unity, which
        /// throws a NullReferenceException.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                CoroutineScheduler.Stop(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine != null)
            {
                CoroutineScheduler.Stop(this, routine);
            }
        }

        public void StopAllCoroutines()
        {
            CoroutineScheduler.StopAll(this);
        }
    }
}
