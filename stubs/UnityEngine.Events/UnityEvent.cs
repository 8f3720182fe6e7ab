// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): listeners kept in order and invoked; a throwing
// listener is logged and the rest still run. Runtime listeners are not serialized, so a copy (Instantiate) starts
// without them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Holds only runtime listeners; Unity's UnityEventBase also keeps persistent calls set in the
    /// Inspector, which this one lacks.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase : ISerializationCallbackReceiver
    {
        private List<Delegate> _listeners = new List<Delegate>();

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            _listeners = new List<Delegate>();
        }

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                _listeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d) => _listeners.Remove(d);

        protected void InvokeAll(Action<Delegate> call)
        {
            foreach (Delegate d in _listeners.ToArray())
            {
                try
                {
                    call(d);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// No RemoveListener or RemoveAllListeners here, unlike Unity's UnityEvent.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}
