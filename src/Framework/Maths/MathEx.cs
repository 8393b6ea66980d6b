namespace Framework.Maths
{
    public static class MathEx
    {
        /// <summary>
        /// Where v lies between a and b, clamped to 0..1; 0 when a equals b.
        /// </summary>
        public static float InverseLerp(float a, float b, float v)
        {
            if (a == b)
            {
                return 0f;
            }
            return Clamp01((v - a) / (b - a));
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        private static float Clamp01(float t)
        {
            return t < 0f ? 0f : (t > 1f ? 1f : t);
        }
    }
}
