namespace Framework.Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// The exponent of a power of two (8 gives 3); for other values, that of its highest bit.
        /// </summary>
        public static int GetExponentOfPower2(int value)
        {
            int exponent = 0;
            while (value > 1)
            {
                value >>= 1;
                exponent++;
            }
            return exponent;
        }
    }
}
