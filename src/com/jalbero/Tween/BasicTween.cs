/*
 * Holds one float that Update moves from a start value to the target along the easing curve.
 * Setting a target or a value restarts the timing from the current value, so retargeting midway
 * continues without a jump.
 */
using System;

namespace com.jalbero.Tween
{
    // Eases a value towards a target (SetValue jumps there and rests): SPEED moves `rate` units per second on average, DURATION takes `rate` seconds.
    public class BasicTween
    {
        public enum RateLogic
        {
            SPEED,
            DURATION
        }

        private readonly Func<float, float> easing;
        private readonly RateLogic logic;
        private readonly float rate;
        /// <summary>
        /// Unbounded by default, so with the constructor that takes no min and max, the clamps in
        /// SetTarget and SetValue change nothing.
        /// </summary>
        private readonly float min = float.NegativeInfinity;
        private readonly float max = float.PositiveInfinity;
        private float value;
        private float start;
        private float target;
        private float elapsed;
        private float duration;

        public BasicTween(float value, Func<float, float> easing, RateLogic logic, float rate)
        {
            this.easing = easing;
            this.logic = logic;
            this.rate = rate;
            this.value = start = target = value;
        }

        public BasicTween(float value, float min, float max, Func<float, float> easing, RateLogic logic, float rate)
            : this(Math.Clamp(value, min, max), easing, logic, rate)
        {
            this.min = min;
            this.max = max;
        }

        public void SetTarget(float v, bool add)
        {
            // With add, the offset applies to the previous target, not the current value, so two
            // quick +5 calls from rest at 0 aim at 10.
            target = Math.Clamp(add ? target + v : v, min, max);
            Restart();
        }

        public void SetValue(float v, bool add)
        {
            value = target = Math.Clamp(add ? value + v : v, min, max);
            Restart();
        }

        private void Restart()
        {
            start = value;
            elapsed = 0f;
            // Example: SPEED with rate 4 from 2 to 10 gives 8/4 = 2 seconds, while DURATION always
            // takes rate seconds, whatever the distance.
            duration = logic == RateLogic.SPEED ? Math.Abs(target - start) / rate : rate;
        }

        public void Update(float dt)
        {
            if (value == target)
            {
                return;
            }
            elapsed += dt;
            float t = duration > 0f ? Math.Min(elapsed / duration, 1f) : 1f;
            // Snapping to the exact target at t = 1 lets the equality check above stop further
            // work. For example, SmoothStep halfway through a tween from 0 to 10 gives 5.
            value = t >= 1f ? target : start + (target - start) * easing(t);
        }

        public float GetValue()
        {
            return value;
        }
    }
}
