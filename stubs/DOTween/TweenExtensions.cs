// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions (Demigiant): chained settings,
// sequence building and control of a tween. A null or killed tween is ignored, as DOTween does.
namespace DG.Tweening
{
    /// <summary>
    /// Setters store the value on the tween and return it with no null or active check, so a null
    /// tween throws here, whereas DOTween returns it unchanged.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t.SetEase(ease, 1.70158f);

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.easeType = ease;
            t.easeOvershootOrAmplitude = overshoot;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            t.id = objectId;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) => s.Insert(s.duration, t);

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.duration += interval;
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isComplete)
            {
                t.isPlaying = true;
            }
            return t;
        }

        public static bool IsComplete(this Tween t) => t != null && t.active && t.isComplete;

        public static int CompletedLoops(this Tween t) => t != null && t.active ? t.completedLoops : 0;
    }
}
