namespace GaltaRa.Utilities.General
{
    public static class Math
    {
        /// <summary>
        /// The remainder of value by modulus, never negative for a positive modulus.
        /// </summary>
        public static int Mod(int value, int modulus)
        {
            return ((value % modulus) + modulus) % modulus;
        }

        public static double Mod(double value, double modulus)
        {
            return ((value % modulus) + modulus) % modulus;
        }
    }
}
