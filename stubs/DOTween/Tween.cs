// Stand-in for DOTween's Tween, Tweener and Sequence (Demigiant): real timed tweens advanced by the
// player loop through DOTween's hidden component; delay, easing, loops, callbacks and kill as DOTween does.
// Sequences play their children forward on one timeline (the game loops no sequence).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's third loop type, Incremental, is absent in this stub.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public abstract class Tween
    {
        public object target, id;
        public bool active = true, isPlaying = true, playedOnce, isComplete, isIndependentUpdate, autoKill = true, isNested;
        public float delay, elapsedDelay, duration, position;
        public int loops = 1, completedLoops;
        public LoopType loopType;
        public Ease easeType = DOTween.defaultEaseType;
        public float easeOvershootOrAmplitude = 1.70158f, easePeriod;
        public TweenCallback onStart, onUpdate, onStepComplete, onComplete, onKill;
        bool started;
        float elapsed;

        protected abstract void Startup();
        protected abstract void Apply(float loopPosition);

        public float FullDuration => delay + (loops < 0 ? 0 : duration * loops);

        public void Step(float dt)
        {
            if (!isPlaying)
            {
                return;
            }
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                {
                    return;
                }
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            Goto(elapsed + dt);
        }

        public void GotoWithDelay(float t)
        {
            if (t >= delay)
            {
                elapsedDelay = delay;
                Goto(t - delay);
            }
        }

        void Goto(float t)
        {
            if (target is UnityEngine.Object o && !o)
            {
                DoKill(false, false);
                return;
            }
            if (!started)
            {
                started = playedOnce = true;
                if (!Try(Startup))
                {
                    return;
                }
                Fire(onStart);
            }
            float total = duration <= 0 ? 0 : loops < 0 ? float.PositiveInfinity : duration * loops;
            bool done = t >= total;
            elapsed = done ? total : t;
            int before = completedLoops;
            int loop = done ? Math.Max(loops, 1) - 1 : (int)(t / duration);
            completedLoops = done ? Math.Max(loops, 1) : loop;
            position = done ? duration : t - loop * duration;
            if (!Try(() => Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - position : position)))
            {
                return;
            }
            Fire(onUpdate);
            if (!active)
            {
                return;
            }
            for (int i = before; i < completedLoops; i++)
            {
                Fire(onStepComplete);
            }
            if (done)
            {
                isComplete = true;
                isPlaying = false;
                Fire(onComplete);
                if (autoKill && !isNested)
                {
                    DoKill(false);
                }
            }
        }

        public void DoKill(bool complete, bool callbacks = true)
        {
            if (!active)
            {
                return;
            }
            if (complete && !isComplete && loops >= 0)
            {
                elapsedDelay = delay;
                Goto(duration * loops);
            }
            if (!active)
            {
                return;
            }
            active = isPlaying = false;
            OnKilled(callbacks);
            if (callbacks)
            {
                Fire(onKill);
            }
        }

        protected virtual void OnKilled(bool callbacks) { }

        bool Try(Action a)
        {
            try
            {
                a();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: tween killed after an error in its target or setter: " + e.Message);
                DoKill(false, false);
                return false;
            }
        }

        protected static void Fire(TweenCallback c)
        {
            try
            {
                c?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e);
            }
        }
    }

    public class Tweener : Tween
    {
        public Action startup;
        public Action<float> setter;

        protected override void Startup() => startup?.Invoke();

        protected override void Apply(float loopPosition) => setter(EaseManager.Evaluate(this, loopPosition));
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> _items = new List<(float, Tween)>();

        public Sequence()
        {
            easeType = Ease.Linear;
        }

        public Sequence Insert(float at, Tween t)
        {
            DOTween.Detach(t);
            t.isNested = true;
            _items.Add((at, t));
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        protected override void Startup() { }

        /// <summary>
        /// Children that have completed are skipped, so on a Restart or Yoyo loop of the sequence
        /// nothing replays after the first pass, whereas DOTween plays the children again on every
        /// loop.
        /// </summary>
        protected override void Apply(float loopPosition)
        {
            float p = loopPosition >= duration ? float.PositiveInfinity : EaseManager.Evaluate(this, loopPosition) * duration;
            foreach (var (at, t) in _items)
            {
                if (p >= at && t.active && !t.isComplete)
                {
                    t.GotoWithDelay(p - at);
                }
            }
        }

        protected override void OnKilled(bool callbacks)
        {
            foreach (var (_, t) in _items)
            {
                t.DoKill(false, callbacks);
            }
        }
    }
}
