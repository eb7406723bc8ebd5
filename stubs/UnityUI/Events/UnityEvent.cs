// Stand-in for UnityEngine.Events' UnityEvent family (Unity engine): runtime listeners called in order; no persistent (inspector) listeners exist here.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized, so a cloned object starts without them (as in Unity). They are kept
        // outside the instance's fields so that no field-by-field copy of the event can carry them over.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Calls = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        private List<Delegate> Calls
        {
            get { return s_Calls.GetValue(this, owner => new List<Delegate>()); }
        }

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call)
        {
            Calls.RemoveAll(existing => existing.Equals(call));
        }

        // Listeners added or removed while the event runs take effect on the next Invoke, as in Unity.
        protected Delegate[] GetCallsSnapshot()
        {
            return Calls.ToArray();
        }

        protected static void LogListenerException(Exception exception)
        {
            Debug.LogException(exception);
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }

        public string GetPersistentMethodName(int index)
        {
            return string.Empty;
        }

        public Object GetPersistentTarget(int index)
        {
            return null;
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in GetCallsSnapshot())
            {
                try
                {
                    ((UnityAction)call)();
                }
                catch (Exception exception)
                {
                    LogListenerException(exception);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in GetCallsSnapshot())
            {
                try
                {
                    ((UnityAction<T0>)call)(arg0);
                }
                catch (Exception exception)
                {
                    LogListenerException(exception);
                }
            }
        }
    }
}
