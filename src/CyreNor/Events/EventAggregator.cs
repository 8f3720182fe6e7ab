namespace CyreNor.Events
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System;

    using UnityEngine.SceneManagement;
    using UnityEngine;

    using CyreNor.Diagnostics;

    /// <summary>
    /// This event aggregator is built to avoid memory leaks as much as possible.  It holds references to objects weakly, meaning it can clean itself up when listeners are not being used anymore, but still
    /// allows listeners to easily stop listening altogether.
    /// </summary>
    public static class EventAggregator
    {
        /// <summary>
        /// Class related to listening for events.  This is used by the event aggregator to handle automatic garbage collection of listeners.  It does that by holding the listener in a weak reference.
        /// </summary>
        class WeakListener
        {
            /// <summary>
            /// Fixed at registration, so the destroyed-object check below applies only to listeners
            /// that were Unity objects then.
            /// </summary>
            readonly bool _isUnityObject;
            /// <summary>
            /// The listener is held weakly, the handler only while the listener lives, and liveness is judged by the listener alone.
            /// </summary>
            public readonly WeakReference Listener;
            readonly ConditionalWeakTable<object, object> _handler = new ConditionalWeakTable<object, object>();
            /// <summary>
            /// Stored as object so one list can hold Action and Action&lt;T..&gt; handlers alike.
            /// The CallListener overloads recover the type.
            /// </summary>
            public object Handler
            {
                get
                {
                    object handler;
                    var target = Listener.Target;
                    return target != null && _handler.TryGetValue(target, out handler) ? handler : null;
                }
            }
            public WeakListener(object listener, object handler)
            {
                Listener = new WeakReference(listener);
                if (listener != null)
                {
                    _handler.Add(listener, handler);
                }
                _isUnityObject = listener is UnityEngine.Object;
            }
            /// <summary>
            /// Most things in Unity are labled as not null, but will actually be dead reflecting a C++ delete on the native object.  A MonoBehaviour will return true for IsAlive before, but it won't be valid
            /// after the engine deletes it in Unity.  In the event of a Unity object, we check that it's not null to get an isAlive that is closer to what we're used to in Unity.  Before when we were checking only
            /// IsAlive = Listener.IsAlive, it would return that Listener was alive when it wasn't really alive.
            /// 
            /// I'm keeping the GarbageCollect code because we want event listening to be a contract that doesn't affect lifetime, so a listening class should not asked to be held after its assumed to be destroyed.
            /// </summary>
            public bool IsAlive
            {
                get
                {
                    // A destroyed Unity object compares equal to null through Unity's overloaded
                    // operator even while its managed wrapper is still reachable. A collected
                    // target also casts to null and counts as dead.
                    var unityObject = _isUnityObject && ((UnityEngine.Object)Listener.Target) == null;
                    return Listener.IsAlive && unityObject == false;
                }
            }
        }

        /// <summary>
        /// Cache all listeners for events.
        /// </summary>
        private static Dictionary<EventDef, List<WeakListener>> _listeners;

        /// <summary>
        /// Constructor for the Event Aggregator.  Listens to OnSceneLoadedEvent to garbage collect listeners.
        /// </summary>
        static EventAggregator()
        {
            // Runs on first use of the class. 128 is only the starting capacity.
            _listeners = new Dictionary<EventDef, List<WeakListener>>(128);
            // Every scene load, additive ones included, prunes dead listeners.
            SceneManager.sceneLoaded += SceneLoaded;
        }

        /// <summary>
        /// Handles cleanup of listeners.
        /// </summary>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        private static void SceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            FlushStaleListeners();
        }

        /// <summary>
        /// Drops live listeners too. They must Listen again to receive events.
        /// </summary>
        public static void ClearAllListeners()
        {
            _listeners.Clear();
        }

        /// <summary>
        /// Cleans up listeners.
        /// </summary>
        public static void FlushStaleListeners()
        {
            // foreach key in the array
            foreach (var eventDef in _listeners.Keys.ToArray())
            {
                // get the listener list for the key
                var listenList = _listeners[eventDef];
                // remove listeners based on if they're alive
                listenList.RemoveAll(l => l.IsAlive == false);
               
                // if the listener list is empty, remove the key from the dictionary
                if (listenList.Count == 0)
                {
                    // Removing keys here is allowed only because the loop walks a ToArray copy of
                    // the keys.
                    _listeners.Remove(eventDef);
                }
            }
        }

        /// <summary>
        /// Emits an event with no external variables.
        /// </summary>
        /// <param name="eventDef"></param>
        public static void Emit(EventDef eventDef)
        {
            // get all of the listeners for the event
            var listeners = GetLiveListeners(eventDef);

            // When no listener ever registered, or all were flushed, this is null and the emit
            // does nothing.
            if (listeners != null)
            {
                // call action for each listener (copy the listeners if any actions add a new listener), copy happens when we ToList
                foreach (var listener in listeners.ToList())
                {
                    // Liveness is checked once before the snapshot, so a listener destroyed by an
                    // earlier handler in the same emit is still called.
                    CallListener(listener);
                }
            }
        }

        /// <summary>
        /// Emits an event with a datatype T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="eventDef"></param>
        /// <param name="param0"></param>
        public static void Emit<T>(EventDef eventDef, T param0)
        {
            // get all of the listeners for the event
            var listeners = GetLiveListeners(eventDef);

            if (listeners != null)
            {
                // call action for each listener
                foreach (var listener in listeners.ToList())
                {
                    CallListener<T>(listener, param0);
                }
            }
        }

        /// <summary>
        /// Emits an event with datatype T and U.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="eventDef"></param>
        /// <param name="param0"></param>
        /// <param name="param1"></param>
        public static void Emit<T, U>(EventDef eventDef, T param0, U param1)
        {
            // get all of the listeners for the event
            var listeners = GetLiveListeners(eventDef);

            if (listeners != null)
            {
                // call action for each listener
                foreach (var listener in listeners.ToList())
                {
                    CallListener<T, U>(listener, param0, param1);
                }
            }
        }

        /// <summary>
        /// Emits an event with datatype T, U, and V.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="eventDef"></param>
        /// <param name="param0"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        public static void Emit<T, U, V>(EventDef eventDef, T param0, U param1, V param2)
        {
            // get all of the listeners for the event
            var listeners = GetLiveListeners(eventDef);

            if (listeners != null)
            {
                // call action for each listener
                foreach (var listener in listeners.ToList())
                {
                    CallListener<T, U, V>(listener, param0, param1, param2);
                }
            }
        }

        /// <summary>
        /// Handles which invoke to call.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="listener"></param>
        /// <param name="param0"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        private static void CallListener<T, U, V>(EventAggregator.WeakListener listener, T param0, U param1, V param2)
        {
            // if the handler was an action of the expected types
            if (listener.Handler is Action<T, U, V>)
            {
                (listener.Handler as Action<T, U, V>)(param0, param1, param2);
            }
            else
            {
                // Handlers fall back to shorter forms. An Action<T> registered on an event emitted
                // with three values receives only the first.
                CallListener<T, U>(listener, param0, param1);
            }
        }

        /// <summary>
        /// Handles which invoke to call.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="listener"></param>
        /// <param name="param0"></param>
        /// <param name="param1"></param>
        private static void CallListener<T, U>(EventAggregator.WeakListener listener, T param0, U param1)
        {
            // if the handler was an action of the expected types
            if (listener.Handler is Action<T, U>)
            {
                (listener.Handler as Action<T, U>)(param0, param1);
            }
            else
            {
                // The type test needs matching type arguments. For example, Emit<int>(e, 5) does
                // not match an Action<long> handler and drops to the plain Action check.
                CallListener<T>(listener, param0);
            }
        }

        /// <summary>
        /// Handles which invoke to call.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="listener"></param>
        /// <param name="param0"></param>
        private static void CallListener<T>(EventAggregator.WeakListener listener, T param0)
        {
            // if the handler was an action of the expected types
            if (listener.Handler is Action<T>)
            {
                (listener.Handler as Action<T>)(param0);
            }
            else
            {
                // A parameterless Action handler runs for every Emit overload and ignores the
                // values.
                CallListener(listener);
            }
        }

        /// <summary>
        /// Handles which invoke to call.
        /// </summary>
        /// <param name="listener"></param>
        private static void CallListener(EventAggregator.WeakListener listener)
        {
            // if the handler was an action
            if (listener.Handler is Action)
            {
                (listener.Handler as Action)();
            }
            else
            {
                // No handler shape matched. This is logged, not thrown, and the remaining
                // listeners still run.
                Log.WarningFormat("Handler for event was of unexpected type. Listener is '{0}'", listener.Listener.Target);
            }
        }

        /// <summary>
        /// Gets all of the live listeners for an event.
        /// </summary>
        /// <returns></returns>
        private static List<WeakListener> GetLiveListeners(EventDef eventDef)
        {
            if (_listeners.ContainsKey(eventDef) == false)
            {
                return null;
            }

            var listeners = _listeners[eventDef];
            // Walks backward so RemoveAt does not shift entries not yet checked.
            for (var index = listeners.Count - 1; index >= 0; --index)
            {
                if (listeners[index].IsAlive == false)
                {
                    listeners.RemoveAt(index);
                }
            }

            // May be empty. The key stays until FlushStaleListeners removes it.
            return listeners;
        }

        /// <summary>
        /// Listens to an event using a delegate with no argument.
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="eventDef"></param>
        /// <param name="handler"></param>
        public static void Listen(this object listener, EventDef eventDef, Action handler)
        {
            // An extension on any object, so plain C# objects can listen too. Registering the same
            // listener twice adds two entries, and it is called twice per emit.
            AddListener(eventDef, listener, handler);
        }

        /// <summary>
        /// Listens to an event using a delegate with one argument.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="listener"></param>
        /// <param name="eventDef"></param>
        /// <param name="handler"></param>
        public static void Listen<T>(this object listener, EventDef eventDef, Action<T> handler)
        {
            AddListener(eventDef, listener, handler);
        }

        /// <summary>
        /// Listens to an event using a delegate with two arguments.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="listener"></param>
        /// <param name="eventDef"></param>
        /// <param name="handler"></param>
        public static void Listen<T, U>(this object listener, EventDef eventDef, Action<T, U> handler)
        {
            AddListener(eventDef, listener, handler);
        }

        /// <summary>
        /// Listens to an event using a delegate with three arguments.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="listener"></param>
        /// <param name="eventDef"></param>
        /// <param name="handler"></param>
        public static void Listen<T, U, V>(this object listener, EventDef eventDef, Action<T, U, V> handler)
        {
            AddListener(eventDef, listener, handler);
        }

        /// <summary>
        /// Adds a listener to the event list.
        /// </summary>
        /// <param name="eventDef"></param>
        /// <param name="listener"></param>
        /// <param name="handler"></param>
        private static void AddListener(EventDef eventDef, object listener, object handler)
        {
            // if the listeners don't contain this event, add an empty list
            if (_listeners.ContainsKey(eventDef) == false)
            {
                // 16 is only a starting capacity.
                _listeners[eventDef] = new List<WeakListener>(16);
            }

            // add the handler to the event list
            _listeners[eventDef].Add(new WeakListener(listener, handler));
        }

        /// <summary>
        /// Stops the listener from listening to the given event.
        /// </summary>
        /// <param name="eventDef"></param>
        public static void StopListening(this object listener, EventDef eventDef)
        {
            if (_listeners.ContainsKey(eventDef))
            {
                // Removes every entry of this listener for the event, whatever its handler,
                // matching by reference. Dead entries are left for later pruning, and the key
                // stays even if the list becomes empty.
                _listeners[eventDef].RemoveAll(l => l.IsAlive && l.Listener.Target == listener);
            }
        }
    }
}
