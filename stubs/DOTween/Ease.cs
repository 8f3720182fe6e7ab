// Stand-in for DOTween's Ease enum and easing functions (Demigiant), with the standard easing formulas.
// Members keep DOTween's order because the game serializes Ease fields by index.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's enum continues past InOutFlash with two internal members, which this stub lacks.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }

    public static class EaseManager
    {
        public static float Evaluate(Tween t, float time) =>
            t.duration <= 0 ? 1 : Evaluate(t.easeType, time / t.duration, t.easeOvershootOrAmplitude, t.easePeriod);

        public static float Evaluate(Ease e, float x, float s, float period)
        {
            const float Pi = MathF.PI;
            switch (e)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1 - MathF.Cos(x * Pi / 2);
                case Ease.OutSine: return MathF.Sin(x * Pi / 2);
                case Ease.InOutSine: return -(MathF.Cos(Pi * x) - 1) / 2;
                case Ease.InQuad: case Ease.InCubic: case Ease.InQuart: case Ease.InQuint:
                    return MathF.Pow(x, Power(e));
                case Ease.OutQuad: case Ease.OutCubic: case Ease.OutQuart: case Ease.OutQuint:
                    return 1 - MathF.Pow(1 - x, Power(e));
                case Ease.InOutQuad: case Ease.InOutCubic: case Ease.InOutQuart: case Ease.InOutQuint:
                    return x < 0.5f ? MathF.Pow(2, Power(e) - 1) * MathF.Pow(x, Power(e)) : 1 - MathF.Pow(2 - 2 * x, Power(e)) / 2;
                case Ease.InExpo: return x <= 0 ? 0 : MathF.Pow(2, 10 * x - 10);
                case Ease.OutExpo: return x >= 1 ? 1 : 1 - MathF.Pow(2, -10 * x);
                case Ease.InOutExpo:
                    return x <= 0 ? 0 : x >= 1 ? 1 : x < 0.5f ? MathF.Pow(2, 20 * x - 10) / 2 : (2 - MathF.Pow(2, 10 - 20 * x)) / 2;
                case Ease.InCirc: return 1 - MathF.Sqrt(1 - x * x);
                case Ease.OutCirc: return MathF.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.InOutCirc:
                    return x < 0.5f ? (1 - MathF.Sqrt(1 - 4 * x * x)) / 2 : (MathF.Sqrt(1 - (2 - 2 * x) * (2 - 2 * x)) + 1) / 2;
                case Ease.InElastic: case Ease.OutElastic: case Ease.InOutElastic:
                    return Elastic(e, x, s, period);
                case Ease.InBack: return x * x * ((s + 1) * x - s);
                case Ease.OutBack: return 1 + (s + 1) * MathF.Pow(x - 1, 3) + s * (x - 1) * (x - 1);
                case Ease.InOutBack:
                    s *= 1.525f;
                    return x < 0.5f ? 2 * x * x * ((s + 1) * 2 * x - s) : ((2 * x - 2) * (2 * x - 2) * ((s + 1) * (2 * x - 2) + s) + 2) / 2;
                case Ease.InBounce: return 1 - OutBounce(1 - x);
                case Ease.OutBounce: return OutBounce(x);
                case Ease.InOutBounce: return x < 0.5f ? (1 - OutBounce(1 - 2 * x)) / 2 : (1 + OutBounce(2 * x - 1)) / 2;
                case Ease.Flash: case Ease.InFlash: case Ease.OutFlash: case Ease.InOutFlash:
                    return Flash(e, x, s);
                default: return 1 - (1 - x) * (1 - x);
            }
        }

        static int Power(Ease e) => ((int)e - (int)Ease.InQuad) / 3 + 2;

        static float Elastic(Ease e, float x, float a, float p)
        {
            if (x <= 0 || x >= 1)
            {
                return x <= 0 ? 0 : 1;
            }
            if (p == 0)
            {
                p = e == Ease.InOutElastic ? 0.45f : 0.3f;
            }
            float s = p / 4;
            if (a < 1)
            {
                a = 1;
            }
            else
            {
                s = p / (2 * MathF.PI) * MathF.Asin(1 / a);
            }
            float w = 2 * MathF.PI / p;
            switch (e)
            {
                case Ease.InElastic: return -(a * MathF.Pow(2, 10 * (x - 1)) * MathF.Sin((x - 1 - s) * w));
                case Ease.OutElastic: return a * MathF.Pow(2, -10 * x) * MathF.Sin((x - s) * w) + 1;
                default:
                    x = 2 * x - 1;
                    return x < 0
                        ? -0.5f * a * MathF.Pow(2, 10 * x) * MathF.Sin((x - s) * w)
                        : 0.5f * a * MathF.Pow(2, -10 * x) * MathF.Sin((x - s) * w) + 1;
            }
        }

        static float OutBounce(float x)
        {
            const float n = 7.5625f, d = 2.75f;
            if (x < 1 / d) return n * x * x;
            if (x < 2 / d) return n * (x -= 1.5f / d) * x + 0.75f;
            if (x < 2.5f / d) return n * (x -= 2.25f / d) * x + 0.9375f;
            return n * (x -= 2.625f / d) * x + 0.984375f;
        }

        // Flash: the overshoot is the number of flashes; each flash is one leg, alternately towards
        // the end value and back, so an even count ends at the start value and an odd one at the end.
        static float Flash(Ease e, float x, float flashes)
        {
            // The period argument is ignored here; DOTween uses it as the flash's ease power, from
            // -1 to 1, while this stub shapes each leg only by which Flash member is chosen.
            int n = Math.Max(1, (int)MathF.Round(flashes));
            int leg = Math.Min((int)(x * n), n - 1);
            float f = x * n - leg;
            f = e == Ease.InFlash ? f * f : e == Ease.OutFlash ? 1 - (1 - f) * (1 - f) : e == Ease.InOutFlash ? Evaluate(Ease.InOutQuad, f, 0, 0) : f;
            return leg % 2 == 0 ? f : 1 - f;
        }
    }
}
