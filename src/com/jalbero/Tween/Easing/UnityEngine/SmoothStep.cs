/*
 * Smoothstep 3t² − 2t³, flat at both ends: 0.5 maps to 0.5, and 0.25 to about 0.16.
 */
namespace com.jalbero.Tween.Easing.UnityEngine
{
    public static class SmoothStep
    {
        public static float EaseInOut(float t)
        {
            return t * t * (3f - 2f * t);
        }
    }
}
