/*
 * Runs callbacks or sends events after a delay counted in scaled game time, unscaled real time or
 * update ticks. Each public Invoke or SendEvent overload fills one DelayedCallback record, and
 * Schedule stamps it with a target time or frame and appends it to a shared list. On every
 * "events_update" notification, DelaysOnUpdate takes due entries off that list and then runs them.
 * Forget and ForgetEvent remove pending entries by delegate or event name. PauseAll and ResumeAll
 * freeze and later re-base the remaining delay. Setup is lazy: the first call to any scheduling,
 * forgetting or pause method runs Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib {
    public static class Delays
    {
        /// <summary>
        /// Pending entries, in the order they were scheduled; stays null until Init runs.
        /// </summary>
        static List<DelayedCallback> callbacks = null;
        /// <summary>
        /// Counts "events_update" notifications since Init, not engine frames, so frame delays are
        /// measured in update ticks.
        /// </summary>
        static int frame = 0;
        /// <summary>
        /// Time.time as sampled at Init or the latest update. Schedule measures delays from this
        /// cached value, not from the current clock.
        /// </summary>
        static float time = 0f;
        static float realTime = 0f;
        /// <summary>
        /// Guards the lazy Init; every public entry point checks it first.
        /// </summary>
        static bool initialised = false;

        /////////////////////////////////////////////////////////////////////////////
        // private methods
        /////////////////////////////////////////////////////////////////////////////

        static void Init()
        {
            // Set before subscribing so that a re-entrant call during setup cannot run Init a
            // second time.
            initialised = true;
            callbacks = new List<DelayedCallback>();
            time = Time.time;
            realTime = Time.realtimeSinceStartup;
            frame = 0;

            // Ticking depends entirely on this subscription; without update events, no delay ever
            // expires.
            Events.Listen("events_update", DelaysOnUpdate, false);
            Events.Listen("events_scene_changed", DelaysOnSceneChanged, false);
        }

        /// <summary>
        /// Drops every entry flagged cancelOnSceneChange, paused ones included. Entries scheduled
        /// with the flag false survive the scene change.
        /// </summary>
        static void DelaysOnSceneChanged() {
            for (int i = 0; i < callbacks.Count; i++)
            {
                if (!callbacks[i].cancelOnSceneChange) {
                    continue;
                }

                // Removing at i shifts later items down one place, so i is stepped back to
                // re-check the same index.
                callbacks.RemoveAt(i);
                i--;
            }
        }

        /// <summary>
        /// Advances the counters, then works in two passes: it first moves due entries off the
        /// list, then invokes them. A callback that schedules or forgets entries while running
        /// therefore changes only the live list, never the loop that is already iterating it.
        /// </summary>
        static void DelaysOnUpdate()
        {
            frame++;
            time = Time.time;
            realTime = Time.realtimeSinceStartup;

            // A fresh list each tick. Entries scheduled from inside an invoked callback land in
            // callbacks, not here, so they fire on a later tick at the earliest.
            List<DelayedCallback> invokes = new List<DelayedCallback>();

            for (int i = 0; i < callbacks.Count; i++)
            {
                DelayedCallback delayedCallback = callbacks[i];

                // Paused entries keep their stored targets, but they are skipped until ResumeAll
                // re-bases them.
                if (delayedCallback.paused) {
                    continue;
                }

                // Only one target is set per entry, and the other two stay at their MaxValue
                // defaults, so in practice only the chosen clock can trigger. For example,
                // scheduling at time 10 with delay 2 gives afterTime 12, and the entry fires on
                // the first update where Time.time reaches 12.
                if (realTime >= delayedCallback.afterRealTime || time >= delayedCallback.afterTime || frame >= delayedCallback.onFrame)
                {
                    invokes.Add(delayedCallback);
                    callbacks.RemoveAt(i);
                    i--;
                }
            }

            // Every non-null action on the record runs, in this fixed order, followed by the event
            // if a name is set. The Invoke overloads each set only one action.
            foreach (DelayedCallback d in invokes)
            {
                if (d.actionVoid != null) { d.actionVoid(); }
                if (d.actionObjects != null) { d.actionObjects(d.paramObject1, d.paramObject2); }
                if (d.actionBool != null) { d.actionBool(d.paramBool); }
                if (d.actionInt != null) { d.actionInt(d.paramInt); }
                if (d.actionFloat != null) { d.actionFloat(d.paramFloat); }
                if (d.actionString != null) { d.actionString(d.paramString); }
                if (!string.IsNullOrEmpty(d.eventType)) { Events.Send(d.eventType); }
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // invoke public methods
        /////////////////////////////////////////////////////////////////////////////

        public static void Invoke(Action callback, float delay) { Invoke(callback, delay, false); }
        /// <summary>
        /// The shorter overloads fill in defaults down the chain: useFrames false,
        /// cancelOnSceneChange true, useRealTime false. The same pattern repeats for every callback
        /// type and for SendEvent.
        /// </summary>
        public static void Invoke(Action callback, float delay, bool useFrames) { Invoke(callback, delay, useFrames, true); }
        public static void Invoke(Action callback, float delay, bool useFrames, bool cancelOnSceneChange) { Invoke(callback, delay, useFrames, cancelOnSceneChange, false); }
        public static void Invoke(Action callback, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime)
        {
            DelayedCallback delayedCallback = new DelayedCallback();
            delayedCallback.actionVoid = callback;
            Schedule(delayedCallback, delay, useFrames, cancelOnSceneChange, useRealTime);
        }

        public static void Invoke(Action<object, object> callback, object param1, object param2, float delay) { Invoke(callback, param1, param2, delay, false); }
        public static void Invoke(Action<object, object> callback, object param1, object param2, float delay, bool useFrames) { Invoke(callback, param1, param2, delay, useFrames, true); }
        public static void Invoke(Action<object, object> callback, object param1, object param2, float delay, bool useFrames, bool cancelOnSceneChange) { Invoke(callback, param1, param2, delay, useFrames, cancelOnSceneChange, false); }
        public static void Invoke(Action<object, object> callback, object param1, object param2, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime)
        {
            DelayedCallback delayedCallback = new DelayedCallback();
            delayedCallback.actionObjects = callback;
            delayedCallback.paramObject1 = param1;
            delayedCallback.paramObject2 = param2;
            Schedule(delayedCallback, delay, useFrames, cancelOnSceneChange, useRealTime);
        }

        public static void Invoke(Action<bool> callback, bool paramBool, float delay) { Invoke(callback, paramBool, delay, false); }
        public static void Invoke(Action<bool> callback, bool paramBool, float delay, bool useFrames) { Invoke(callback, paramBool, delay, useFrames, true); }
        public static void Invoke(Action<bool> callback, bool paramBool, float delay, bool useFrames, bool cancelOnSceneChange) { Invoke(callback, paramBool, delay, useFrames, cancelOnSceneChange, false); }
        public static void Invoke(Action<bool> callback, bool paramBool, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime) {
            DelayedCallback delayedCallback = new DelayedCallback();
            delayedCallback.actionBool = callback;
            delayedCallback.paramBool = paramBool;
            Schedule(delayedCallback, delay, useFrames, cancelOnSceneChange, useRealTime);
        }

        public static void Invoke(Action<int> callback, int paramInt, float delay) { Invoke(callback, paramInt, delay, false); }
        public static void Invoke(Action<int> callback, int paramInt, float delay, bool useFrames) { Invoke(callback, paramInt, delay, useFrames, true); }
        public static void Invoke(Action<int> callback, int paramInt, float delay, bool useFrames, bool cancelOnSceneChange) { Invoke(callback, paramInt, delay, useFrames, cancelOnSceneChange, false); }
        public static void Invoke(Action<int> callback, int paramInt, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime)
        {
            DelayedCallback delayedCallback = new DelayedCallback();
            delayedCallback.actionInt = callback;
            delayedCallback.paramInt = paramInt;
            Schedule(delayedCallback, delay, useFrames, cancelOnSceneChange, useRealTime);
        }

        public static void Invoke(Action<float> callback, float paramFloat, float delay) { Invoke(callback, paramFloat, delay, false); }
        public static void Invoke(Action<float> callback, float paramFloat, float delay, bool useFrames) { Invoke(callback, paramFloat, delay, useFrames, true); }
        public static void Invoke(Action<float> callback, float paramFloat, float delay, bool useFrames, bool cancelOnSceneChange) { Invoke(callback, paramFloat, delay, useFrames, cancelOnSceneChange, false); }
        public static void Invoke(Action<float> callback, float paramFloat, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime)
        {
            DelayedCallback delayedCallback = new DelayedCallback();
            delayedCallback.actionFloat = callback;
            delayedCallback.paramFloat = paramFloat;
            Schedule(delayedCallback, delay, useFrames, cancelOnSceneChange, useRealTime);
        }

        public static void Invoke(Action<string> callback, string paramString, float delay) { Invoke(callback, paramString, delay, false); }
        public static void Invoke(Action<string> callback, string paramString, float delay, bool useFrames) { Invoke(callback, paramString, delay, useFrames, true); }
        public static void Invoke(Action<string> callback, string paramString, float delay, bool useFrames, bool cancelOnSceneChange) { Invoke(callback, paramString, delay, useFrames, cancelOnSceneChange, false); }
        public static void Invoke(Action<string> callback, string paramString, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime)
        {
            DelayedCallback delayedCallback = new DelayedCallback();
            delayedCallback.actionString = callback;
            delayedCallback.paramString = paramString;
            Schedule(delayedCallback, delay, useFrames, cancelOnSceneChange, useRealTime);
        }

        public static void SendEvent(string eventType, float delay) { SendEvent(eventType, delay, false); }
        public static void SendEvent(string eventType, float delay, bool useFrames) { SendEvent(eventType, delay, useFrames, true); }
        public static void SendEvent(string eventType, float delay, bool useFrames, bool cancelOnSceneChange) { SendEvent(eventType, delay, useFrames, cancelOnSceneChange, false); }
        /// <summary>
        /// Schedules an Events.Send of eventType rather than a delegate call. An empty name is
        /// never sent, because the invoke loop checks it with IsNullOrEmpty.
        /// </summary>
        public static void SendEvent(string eventType, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime)
        {
            DelayedCallback delayedCallback = new DelayedCallback();
            delayedCallback.eventType = eventType;
            Schedule(delayedCallback, delay, useFrames, cancelOnSceneChange, useRealTime);
        }

        /// <summary>
        /// useFrames wins over useRealTime. If both are false, scaled Time.time is used.
        /// </summary>
        static void Schedule(DelayedCallback delayedCallback, float delay, bool useFrames, bool cancelOnSceneChange, bool useRealTime)
        {
            if (!initialised) { Init(); }

            if (useFrames)
            {
                // The delay is truncated toward zero, so 2.7 becomes 2 ticks. A delay of 0 sets
                // onFrame to the current frame, which fires on the next update, once frame has
                // been incremented.
                delayedCallback.onFrame = frame + (int)delay;
            }
            else if (useRealTime)
            {
                // Time.realtimeSinceStartup ignores time scale, so this delay keeps running while
                // the game is slowed or stopped through timeScale.
                delayedCallback.afterRealTime = realTime + delay;
            }
            else
            {
                delayedCallback.afterTime = time + delay;
            }
            delayedCallback.cancelOnSceneChange = cancelOnSceneChange;
            callbacks.Add(delayedCallback);
        }

        /////////////////////////////////////////////////////////////////////////////
        // forget public methods
        /////////////////////////////////////////////////////////////////////////////

        public static void Forget(Action callback) {
            // Init here just ensures the list exists before Unschedule walks it.
            if (!initialised) { Init(); }
            Unschedule(new DelayedCallback() { actionVoid = callback });
        }

        public static void Forget(Action<object, object> callback) {
            if (!initialised) { Init(); }
            Unschedule(new DelayedCallback() { actionObjects = callback });
        }

        public static void Forget(Action<bool> callback) {
            if (!initialised) { Init(); }
            Unschedule(new DelayedCallback() { actionBool = callback });
        }

        public static void Forget(Action<int> callback) {
            if (!initialised) { Init(); }
            Unschedule(new DelayedCallback() { actionInt = callback });
        }

        public static void Forget(Action<float> callback) {
            if (!initialised) { Init(); }
            Unschedule(new DelayedCallback() { actionFloat = callback });
        }

        public static void Forget(Action<string> callback) {
            if (!initialised) { Init(); }
            Unschedule(new DelayedCallback() { actionString = callback });
        }

        /// <summary>
        /// Passing an empty or null name matches nothing, so no entries are removed.
        /// </summary>
        public static void ForgetEvent(string eventType) {
            if (!initialised) { Init(); }
            Unschedule(new DelayedCallback() { eventType = eventType });
        }
        
        /// <summary>
        /// The probe record has a single field set. Every pending entry whose matching field is
        /// equal to that value is removed, so all duplicates go in one call. Delegates are compared
        /// with ==, which matches entries that have the same target and method, not only the same
        /// delegate instance.
        /// </summary>
        static void Unschedule(DelayedCallback forgetCallback)
        {
            for (int i = 0; i < callbacks.Count; i++)
            {
                bool remove = false;
                // The null check keeps a probe from matching the many entries whose unused action
                // fields are also null.
                if (forgetCallback.actionVoid != null && forgetCallback.actionVoid == callbacks[i].actionVoid){ remove = true; }
                if (forgetCallback.actionObjects!=null && forgetCallback.actionObjects==callbacks[i].actionObjects) { remove = true; }
                if (forgetCallback.actionBool != null && forgetCallback.actionBool == callbacks[i].actionBool) { remove = true; }
                if (forgetCallback.actionInt != null && forgetCallback.actionInt == callbacks[i].actionInt) { remove = true; }
                if (forgetCallback.actionFloat != null && forgetCallback.actionFloat == callbacks[i].actionFloat) { remove = true; }
                if (forgetCallback.actionString != null && forgetCallback.actionString == callbacks[i].actionString) { remove = true; }
                if (!string.IsNullOrEmpty(forgetCallback.eventType) && forgetCallback.eventType == callbacks[i].eventType) { remove = true; }

                if (!remove) { continue; }

                // Same step-back-after-RemoveAt pattern as in the other loops.
                callbacks.RemoveAt(i);
                i--;
            }
        }
        
        /////////////////////////////////////////////////////////////////////////////
        // other public methods
        /////////////////////////////////////////////////////////////////////////////

        public static void PauseAll() {
            if (!initialised) { Init(); }
            foreach (DelayedCallback dc in callbacks) {
                if (dc.paused) { continue; }
                // For unused clocks this stores MaxValue minus the current value. ResumeAll
                // ignores those fields because their targets are still MaxValue.
                dc.framesRemaining = dc.onFrame - frame;
                dc.timeRemaining = dc.afterTime - time;
                dc.realTimeRemaining = dc.afterRealTime - realTime;
                dc.paused = true;
            }
        }

        /// <summary>
        /// Re-bases each paused entry on the current clocks. For example, with afterTime 12 paused
        /// at time 10, the remainder is 2; resuming at time 30 gives afterTime 32. A remainder that
        /// was already zero or negative makes the entry fire on the next update.
        /// </summary>
        public static void ResumeAll() {
            if (!initialised) { Init(); }
            foreach (DelayedCallback dc in callbacks) {
                if (!dc.paused) { continue; }
                // Unused targets still hold MaxValue and are left alone, so they keep never
                // firing.
                if (dc.onFrame < int.MaxValue) { dc.onFrame = frame + dc.framesRemaining; }
                if (dc.afterTime < float.MaxValue) { dc.afterTime = time + dc.timeRemaining; }
                if (dc.afterRealTime < float.MaxValue) { dc.afterRealTime = realTime + dc.realTimeRemaining; }
                dc.paused = false;
            }
        }

        /// <summary>
        /// One pending delayed action. In the overloads, each record holds one action or event name
        /// together with its argument.
        /// </summary>
        private class DelayedCallback
        {
            public Action actionVoid = null;
            public Action<object, object> actionObjects = null;
            public Action<bool> actionBool = null;
            public Action<int> actionInt = null;
            public Action<float> actionFloat = null;
            public Action<string> actionString = null;
            public object paramObject1 = null;
            public object paramObject2 = null;
            public bool paramBool = false;
            public int paramInt = 0;
            public float paramFloat = 0f;
            public string paramString = string.Empty;
            public string eventType = string.Empty;
            /// <summary>
            /// MaxValue means this clock is not in use; the update check can never reach it.
            /// </summary>
            public int onFrame = int.MaxValue;
            public float afterTime = float.MaxValue;
            public float afterRealTime = float.MaxValue;
            public bool useRealTime = false;
            /// <summary>
            /// Overwritten by Schedule on every record, so this default applies only to the probe
            /// records built by Forget.
            /// </summary>
            public bool cancelOnSceneChange = true;

            public bool paused = false;
            /// <summary>
            /// Sentinel values; they are meaningful only after PauseAll has filled them and until
            /// ResumeAll uses them.
            /// </summary>
            public int framesRemaining = int.MinValue;
            public float timeRemaining = float.MinValue;
            public float realTimeRemaining = float.MinValue;
        }
    }
}
