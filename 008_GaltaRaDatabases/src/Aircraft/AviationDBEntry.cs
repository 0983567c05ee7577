namespace GaltaRa.Databases.Aircraft
{
    /// <summary>
    /// Performance of one aircraft type.
    /// </summary>
    public class AviationDBEntry
    {
        internal AviationDBEntry(string icao, int speed)
        {
            this.ICAO = icao;
            this.Speed = speed;
        }

        /// <summary>
        /// ICAO type designator, e.g. A320.
        /// </summary>
        public string ICAO { get; }

        /// <summary>
        /// Cruise speed in knots.
        /// </summary>
        public int Speed { get; }
    }
}
