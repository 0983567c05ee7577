namespace GaltaRa.Common.Aviation.Weather
{
    /// <summary>
    /// A METAR as the NOAA Aviation Weather Center serves it in raw format.
    /// </summary>
    public class METAR_NOAA : METAR
    {
        public METAR_NOAA(string rawMetar) : base(rawMetar)
        {
        }
    }
}
