using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Each wait ends as soon as its tween is killed, since every check requires t.active.
    /// </summary>
    public static class DOTweenCYInstruction
    {
        /// <summary>
        /// Waits until the tween has completed
        /// </summary>
        public class WaitForCompletion : CustomYieldInstruction
        {
            readonly Tween t;
            public override bool keepWaiting { get { return t.active && !t.IsComplete(); } }
            public WaitForCompletion(Tween tween) { t = tween; }
        }

        /// <summary>
        /// Waits until the tween has rewinded
        /// </summary>
        public class WaitForRewind : CustomYieldInstruction
        {
            readonly Tween t;
            /// <summary>
            /// Waits until the tween has played and the product below reaches 0. For example,
            /// position 0.5 with 2 loops done gives 1.5 and keeps waiting, while position 0 gives 0
            /// and ends the wait.
            /// </summary>
            public override bool keepWaiting { get { return t.active && (!t.playedOnce || t.position * (t.CompletedLoops() + 1) > 0); } }
            public WaitForRewind(Tween tween) { t = tween; }
        }

        /// <summary>
        /// Waits until the tween has been Killed
        /// </summary>
        public class WaitForKill : CustomYieldInstruction
        {
            readonly Tween t;
            public override bool keepWaiting { get { return t.active; } }
            public WaitForKill(Tween tween) { t = tween; }
        }

        /// <summary>
        /// Waits until the tween has gone through the given amount of loops
        /// </summary>
        public class WaitForElapsedLoops : CustomYieldInstruction
        {
            readonly Tween t;
            readonly int elapsedLoops;
            /// <summary>
            /// An elapsedLoops of 0 or less ends the wait at once.
            /// </summary>
            public override bool keepWaiting { get { return t.active && t.CompletedLoops() < elapsedLoops; } }
            public WaitForElapsedLoops(Tween tween, int elapsedLoops)
            {
                t = tween;
                this.elapsedLoops = elapsedLoops;
            }
        }

        /// <summary>
        /// Waits until the tween has reached the given position (loops included, delays excluded)
        /// </summary>
        public class WaitForPosition : CustomYieldInstruction
        {
            readonly Tween t;
            readonly float position;
            /// <summary>
            /// Compares position times completed loops plus one. Position 0.5 after 1 loop gives
            /// 1.0, so a target of 1 ends the wait.
            /// </summary>
            public override bool keepWaiting { get { return t.active && t.position * (t.CompletedLoops() + 1) < position; } }
            public WaitForPosition(Tween tween, float position)
            {
                t = tween;
                this.position = position;
            }
        }

        /// <summary>
        /// Waits until the tween has started (meaning when the tween is set in a playing state the first time, after any eventual delay)
        /// </summary>
        public class WaitForStart : CustomYieldInstruction
        {
            readonly Tween t;
            /// <summary>
            /// A tween killed before it ever plays also ends this wait.
            /// </summary>
            public override bool keepWaiting { get { return t.active && !t.playedOnce; } }
            public WaitForStart(Tween tween) { t = tween; }
        }
    }
}
