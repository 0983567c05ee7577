namespace GaltaRa.Common.Environment.Weather
{
    public class Wind
    {
        /// <summary>
        /// Degrees true the wind blows from; -1 when variable.
        /// </summary>
        public int Direction { get; set; }

        /// <summary>
        /// Knots.
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Knots; 0 without gusts.
        /// </summary>
        public double Gust { get; set; }
    }
}
