/*
 * Quintic ease-out 1 − (1 − t)^5, steep at first: 0.5 maps to about 0.97.
 */
namespace com.jalbero.Tween.Easing.Penner
{
    public static class Quint
    {
        public static float EaseOut(float t)
        {
            float u = 1f - t;
            return 1f - u * u * u * u * u;
        }
    }
}
