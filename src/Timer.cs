/*
 * Runs delayed callbacks that the static Start overloads schedule. Each Start builds a
 * TimerCallback holding one delegate, its argument and a countdown, and appends it to a shared
 * static list. The first Start, FindTimer(s) or Stop call runs Init, which creates a persistent
 * GameObject whose TimerComponent calls Timer.Update every frame. Each Update counts unpaused
 * timers down in frames, unscaled real seconds or scaled game seconds, moves expired ones out of
 * the list, and invokes them after the scan. The handle Start returns, FindTimer/FindTimers and
 * the Stop overloads let callers look up, pause, resume or cancel pending timers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Timer
{

        /// <summary>
        /// Holds one pending timer. Each Start overload sets one delegate field and its matching
        /// param, and Update invokes every non-null delegate field once the countdown for the
        /// selected mode reaches zero.
        /// </summary>
        public class TimerCallback
        {
                public Action callback;
                public Action<string> callbackString;
                public Action<float> callbackFloat;
                public Action<int> callbackInt;
                public Action<bool> callbackBool;
                public Action<object, object> callBackObject;

                /// <summary>
                /// Arguments passed to the matching delegate when the timer fires; callBackObject
                /// receives paramObject1 and paramObject2 in that order.
                /// </summary>
                public string paramString;
                public float paramFloat;
                public int paramInt;
                public bool paramBool;
                public object paramObject1;
                public object paramObject2;

                /// <summary>
                /// While paused, Update skips the timer, so none of its counters decrease. For
                /// real-time timers the paused interval is not made up later, because lastRealTime
                /// still advances every frame.
                /// </summary>
                public bool paused;
                /// <summary>
                /// useFrames takes precedence over useRealTime in Update; with neither set, the
                /// timer counts down by scaled Time.deltaTime.
                /// </summary>
                public bool useFrames;
                public bool useRealTime;

                /// <summary>
                /// All three counters start at the same delay and only the one for the timer's mode
                /// is decremented. framesRemaining counts Update calls as a float, so a delay of
                /// 2.5 fires on the third Update (2.5 → 1.5 → 0.5 → -0.5).
                /// </summary>
                public float timeRemaining;
                public float realTimeRemaining;
                public float framesRemaining;


                /// <summary>
                /// Removes this timer from the schedule so it will not fire; if it has already
                /// fired or been stopped, there is nothing to remove and the list is unchanged.
                /// </summary>
                public void Stop()
                {
                        Timer.Stop(this);
                }

                /// <summary>
                /// Pause and Resume only flip the flag; the countdown keeps its value, so a timer
                /// with 0.4 s left still has 0.4 s left after resuming.
                /// </summary>
                public void Pause()
                {
                        paused = true;
                }

                public void Resume()
                {
                        paused = false;
                }

        }

        /// <summary>
        /// The scene component that drives Update; Init replaces any instance already assigned
        /// here.
        /// </summary>
        public static TimerComponent timerComponent;

        /// <summary>
        /// Pending timers in scheduling order, created by Init, so it stays null until the first
        /// call that runs Init.
        /// </summary>
        static List<TimerCallback> callbacks;

        /// <summary>
        /// Realtime stamp taken at the end of the previous Update, or at Init, used to measure
        /// unscaled elapsed time for real-time timers.
        /// </summary>
        static float lastRealTime;

        static bool init;

        public static void Init()
        {
                // The flag is never cleared in this class, so Init does its work only once and
                // every later call returns here.
                if (init)
                        return;
                init = true;
                if (timerComponent != null)
                {
                        // Destroys only that component, not its GameObject, so just the freshly
                        // created driver ticks timers.
                        GameObject.Destroy(timerComponent);
                }
                timerComponent = new GameObject("Timer").AddComponent<TimerComponent>();
                // Keeps the driver alive across scene loads, so pending timers keep counting after
                // a scene change.
                GameObject.DontDestroyOnLoad(timerComponent.gameObject);

                callbacks = new List<TimerCallback>();
                // Seeds the baseline so the first real-time delta is measured from Init rather
                // than from application startup.
                lastRealTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Appends without a duplicate check, so several timers can share one delegate; FindTimers
        /// and the Stop overloads account for that.
        /// </summary>
        static void Schedule(TimerCallback callback)
        {
                Init();
                callbacks.Add(callback);
        }

        /// <summary>
        /// Removes one timer by reference; a null or already-removed timer leaves the list
        /// unchanged.
        /// </summary>
        static void UnSchedule(TimerCallback callback)
        {
                Init();

                if (callback == null)
                {
                        return;
                }

                callbacks.Remove(callback);
                callback = null;
        }

        /// <summary>
        /// Returns the first pending timer, in scheduling order, whose plain Action equals the
        /// argument, or null if none. Delegates compare equal when they wrap the same method on the
        /// same target. The other FindTimer overloads do the same for their own delegate field.
        /// </summary>
        public static TimerCallback FindTimer(Action callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callback != null && callbacks[i].callback == callback)
                        {
                                return callbacks[i];
                        }
                }

                return null;
        }
        public static TimerCallback FindTimer(Action<string> callback)
        {
                Init();


                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackString != null && callbacks[i].callbackString == callback)
                        {
                                return callbacks[i];
                        }
                }

                return null;
        }

        public static TimerCallback FindTimer(Action<float> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackFloat != null && callbacks[i].callbackFloat == callback)
                        {
                                return callbacks[i];
                        }
                }

                return null;
        }
        public static TimerCallback FindTimer(Action<int> callback)
        {
                Init();
                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackInt != null && callbacks[i].callbackInt == callback)
                        {
                                return callbacks[i];
                        }
                }

                return null;
        }
        public static TimerCallback FindTimer(Action<bool> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackBool != null && callbacks[i].callbackBool == callback)
                        {
                                return callbacks[i];
                        }
                }

                return null;
        }

        public static TimerCallback FindTimer(Action<object, object> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callBackObject != null && callbacks[i].callBackObject == callback)
                        {
                                return callbacks[i];
                        }
                }

                return null;
        }

        /// <summary>
        /// Collects every matching pending timer into a new list, which is empty rather than null
        /// when nothing matches. Later Start or Stop calls do not change a list already returned.
        /// The other overloads differ only in the delegate field compared.
        /// </summary>
        public static List<TimerCallback> FindTimers(Action callback)
        {
                Init();

                List<TimerCallback> list = new List<TimerCallback>();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callback != null && callbacks[i].callback == callback)
                        {
                                list.Add(callbacks[i]);
                        }
                }

                return list;
        }
        public static List<TimerCallback> FindTimers(Action<string> callback)
        {
                Init();

                List<TimerCallback> list = new List<TimerCallback>();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackString != null && callbacks[i].callbackString == callback)
                        {
                                list.Add(callbacks[i]);
                        }
                }

                return list;
        }

        public static List<TimerCallback> FindTimers(Action<float> callback)
        {
                Init();

                List<TimerCallback> list = new List<TimerCallback>();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackFloat != null && callbacks[i].callbackFloat == callback)
                        {
                                list.Add(callbacks[i]);
                        }
                }

                return list;
        }
        public static List<TimerCallback> FindTimers(Action<int> callback)
        {
                Init();

                List<TimerCallback> list = new List<TimerCallback>();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackInt != null && callbacks[i].callbackInt == callback)
                        {
                                list.Add(callbacks[i]);
                        }
                }

                return list;
        }
        public static List<TimerCallback> FindTimers(Action<bool> callback)
        {
                Init();

                List<TimerCallback> list = new List<TimerCallback>();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackBool != null && callbacks[i].callbackBool == callback)
                        {
                                list.Add(callbacks[i]);
                        }
                }

                return list;
        }

        public static List<TimerCallback> FindTimers(Action<object, object> callback)
        {
                Init();

                List<TimerCallback> list = new List<TimerCallback>();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callBackObject != null && callbacks[i].callBackObject == callback)
                        {
                                list.Add(callbacks[i]);
                        }
                }

                return list;
        }

        //Stop overloads

        public static void Stop(Action callback)
        {
                // Removes every pending timer holding this Action, not just the first one found.
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callback != null && callbacks[i].callback == callback)
                        {
                                UnSchedule(callbacks[i]); //Schedule forces multiple timers per call.(so we can find and delete multiple)
                                i--;
                        }
                }
        }
        public static void Stop(Action<string> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackString != null && callbacks[i].callbackString == callback)
                        {
                                UnSchedule(callbacks[i]);
                                i--;
                        }
                }
        }
        public static void Stop(Action<float> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackFloat != null && callbacks[i].callbackFloat == callback)
                        {
                                UnSchedule(callbacks[i]);
                                i--;
                        }
                }
        }
        public static void Stop(Action<int> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackInt != null && callbacks[i].callbackInt == callback)
                        {
                                UnSchedule(callbacks[i]);
                                i--;
                        }
                }
        }
        public static void Stop(Action<bool> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callbackBool != null && callbacks[i].callbackBool == callback)
                        {
                                UnSchedule(callbacks[i]);
                                i--;
                        }
                }
        }

        public static void Stop(Action<object, object> callback)
        {
                Init();

                for (int i = 0; i < callbacks.Count; i++)
                {
                        if (callbacks[i].callBackObject != null && callbacks[i].callBackObject == callback)
                        {
                                UnSchedule(callbacks[i]);
                                i--;
                        }
                }
        }

        /// <summary>
        /// Cancels only the timer behind this handle, leaving other timers that share its delegate
        /// scheduled.
        /// </summary>
        public static void Stop(TimerCallback callback)
        {
                Init();

                UnSchedule(callback);
        }
        //Start functions

        public static TimerCallback Start(Action callBack, float delay, bool useFrames = false, bool useRealtime = false)
        {
                // The delay feeds all three counters. It is a frame count with useFrames and
                // seconds otherwise, and a delay of zero or less fires on the first Update that
                // processes the timer.
                var timer = new TimerCallback() { callback = callBack, useFrames = useFrames, useRealTime = useRealtime, timeRemaining = delay, realTimeRemaining = delay, framesRemaining = delay };
                Schedule(timer);
                // The returned handle can be paused, resumed or stopped directly, without a
                // FindTimer lookup.
                return timer;
        }


        /// <summary>
        /// param is stored now and passed unchanged to callBack when the timer fires.
        /// </summary>
        public static TimerCallback Start(Action<string> callBack, float delay, string param, bool useFrames = false, bool useRealtime = false)
        {
                var timer = new TimerCallback() { callbackString = callBack, paramString = param, useFrames = useFrames, useRealTime = useRealtime, timeRemaining = delay, realTimeRemaining = delay, framesRemaining = delay };
                Schedule(timer);
                return timer;
        }

        public static TimerCallback Start(Action<int> callBack, float delay, int param, bool useFrames = false, bool useRealtime = false)
        {
                var timer = new TimerCallback() { callbackInt = callBack, paramInt = param, useFrames = useFrames, useRealTime = useRealtime, timeRemaining = delay, realTimeRemaining = delay, framesRemaining = delay };
                Schedule(timer);
                return timer;
        }

        public static TimerCallback Start(Action<float> callBack, float delay, float param, bool useFrames = false, bool useRealtime = false)
        {
                var timer = new TimerCallback() { callbackFloat = callBack, paramFloat = param, useFrames = useFrames, useRealTime = useRealtime, timeRemaining = delay, realTimeRemaining = delay, framesRemaining = delay };
                Schedule(timer);
                return timer;
        }

        public static TimerCallback Start(Action<bool> callBack, float delay, bool param, bool useFrames = false, bool useRealtime = false)
        {
                var timer = new TimerCallback() { callbackBool = callBack, paramBool = param, useFrames = useFrames, useRealTime = useRealtime, timeRemaining = delay, realTimeRemaining = delay, framesRemaining = delay };
                Schedule(timer);
                return timer;
        }

        /// <summary>
        /// Both objects stay referenced by the timer until it fires or is stopped, then are passed
        /// to callBack in the given order.
        /// </summary>
        public static TimerCallback Start(Action<object, object> callBack, float delay, object param1, object param2, bool useFrames = false, bool useRealtime = false)
        {
                var timer = new TimerCallback();
                timer.callBackObject = callBack;
                timer.paramObject1 = param1;
                timer.paramObject2 = param2;
                timer.useFrames = useFrames;
                timer.useRealTime = useRealtime;
                timer.timeRemaining = delay;
                timer.realTimeRemaining = delay;
                timer.framesRemaining = delay;
                Schedule(timer);
                return timer;
        }

        /// <summary>
        /// Pauses only timers currently in the list; timers started afterwards run unpaused.
        /// </summary>
        public static void PauseAll()
        {
                for (int i = 0; i < callbacks.Count; i++)
                {
                        callbacks[i].Pause();
                }
        }

        /// <summary>
        /// Clears the paused flag on every pending timer, including timers paused individually
        /// through their handle.
        /// </summary>
        public static void ResumeAll()
        {
                for (int i = 0; i < callbacks.Count; i++)
                {
                        callbacks[i].Resume();
                }
        }

        /// <summary>
        /// Called each frame by TimerComponent. The scan moves expired timers into emitList, and
        /// only then are they invoked, so callbacks can start or stop timers without disturbing the
        /// scan. A timer started from a callback is first checked on the next Update.
        /// </summary>
        public static void Update()
        {
                List<TimerCallback> emitList = new List<TimerCallback>();
                for (int i = 0; i < callbacks.Count; i++)
                {
                        TimerCallback tcb = callbacks[i];
                        if (!tcb.paused)
                        {
                                if (tcb.useFrames)
                                {
                                        tcb.framesRemaining -= 1f;
                                        if (tcb.framesRemaining <= 0f)
                                        {
                                                emitList.Add(tcb);
                                                // Removing the current entry shifts later entries
                                                // left, so i is decremented to revisit the same
                                                // index; the two branches below do the same.
                                                callbacks.Remove(tcb);
                                                i--;
                                        }
                                }
                                else if (tcb.useRealTime)
                                {
                                        // Subtracts unscaled seconds since the previous Update,
                                        // which Time.timeScale does not affect. For example,
                                        // realtime 10.25 now and 10.00 last frame takes 0.25 from
                                        // a 1.0 s countdown, leaving 0.75.
                                        tcb.realTimeRemaining -= (Time.realtimeSinceStartup - lastRealTime);
                                        if (tcb.realTimeRemaining <= 0f)
                                        {
                                                emitList.Add(tcb);
                                                callbacks.Remove(tcb);
                                                i--;
                                        }
                                }
                                else
                                {
                                        // Scaled game time: while Time.timeScale is 0, deltaTime
                                        // is 0, so these timers do not advance.
                                        tcb.timeRemaining -= Time.deltaTime;
                                        if (tcb.timeRemaining <= 0f)
                                        {
                                                emitList.Add(tcb);
                                                callbacks.Remove(tcb);
                                                i--;
                                        }
                                }
                        }
                }
               
                // Expired timers are already out of the list here, so stopping one from inside
                // another callback does not stop it firing in this batch. If a callback throws,
                // the remaining timers in emitList are not invoked and lastRealTime is not updated
                // this frame.
                for (int i = 0; i < emitList.Count; i++)
                {
                        // Every non-null delegate field is invoked, in this order; each Start sets
                        // one field, so a timer normally makes one call.
                        if (emitList[i].callback != null)
                        {
                                emitList[i].callback();
                        }
                        if (emitList[i].callBackObject != null)
                        {
                                emitList[i].callBackObject(emitList[i].paramObject1, emitList[i].paramObject2);
                        }
                        if (emitList[i].callbackBool != null)
                        {
                                emitList[i].callbackBool(emitList[i].paramBool);
                        }
                        if (emitList[i].callbackInt != null)
                        {
                                emitList[i].callbackInt(emitList[i].paramInt);
                        }
                        if (emitList[i].callbackFloat != null)
                        {
                                emitList[i].callbackFloat(emitList[i].paramFloat);
                        }
                        if (emitList[i].callbackString != null)
                        {
                                emitList[i].callbackString(emitList[i].paramString);
                        }
                }

                // Taken after the callbacks, so the next real-time delta also covers the time
                // spent running them.
                lastRealTime = Time.realtimeSinceStartup;
        }

}
