// Stand-in for DOTween's static DOTween class (Demigiant): creates tweens and sequences, kills them by
// target or id, and advances every live tween each frame from a hidden DontDestroyOnLoad component,
// with Time.deltaTime (Time.unscaledDeltaTime for SetUpdate(true)). Tweens of destroyed targets die silently;
// destroying that component (EngineLoop.Reset) drops every tween.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update();

        void OnDestroy() => DOTween.Clear();
    }
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        static readonly List<Tween> _tweens = new List<Tween>();
        static DOTweenComponent _component;

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            To(null, getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e);

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            To(null, getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            To(null, getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e);

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            To(() => startValue, setter, endValue, duration);

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in _tweens.ToArray())
            {
                if (IsTweenOf(t, targetOrId))
                {
                    t.DoKill(complete);
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// DOTween's version takes an optional second argument that also requires the tween to be
        /// playing; this stub lacks it, so a paused live tween counts as tweening here.
        /// </summary>
        public static bool IsTweening(object targetOrId) => _tweens.Exists(t => IsTweenOf(t, targetOrId));

        static bool IsTweenOf(Tween t, object targetOrId) =>
            t.active && targetOrId != null && (ReferenceEquals(targetOrId, t.target) || targetOrId.Equals(t.id));

        /// <summary>
        /// This generic To with a lerp delegate, along with Make and Detach, has no counterpart in
        /// DOTween's public API, which builds tweens through its plugins.
        /// </summary>
        public static Tweener To<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            return Make(target, () => start = getter(), e => setter(lerp(start, endValue, e)), duration);
        }

        public static Tweener Make(object target, Action startup, Action<float> setter, float duration) =>
            Add(new Tweener { target = target, startup = startup, setter = setter, duration = duration });

        public static void Clear()
        {
            _tweens.ForEach(t => t.DoKill(false, false));
            _tweens.Clear();
        }

        public static void Detach(Tween t) => _tweens.Remove(t);

        static T Add<T>(T t) where T : Tween
        {
            if (!_component)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _component = go.AddComponent<DOTweenComponent>();
            }
            _tweens.Add(t);
            return t;
        }

        public static void Update()
        {
            foreach (var t in _tweens.ToArray())
            {
                if (t.active && !t.isNested)
                {
                    t.Step(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
            }
            _tweens.RemoveAll(t => !t.active || t.isNested);
        }
    }
}
