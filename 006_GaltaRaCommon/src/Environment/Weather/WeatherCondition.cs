namespace GaltaRa.Common.Environment.Weather
{
    /// <summary>
    /// The significant weather of a report.
    /// </summary>
    public class WeatherCondition
    {
        /// <summary>
        /// Heavy intensity, a thunderstorm, hail, squalls, a funnel cloud, volcanic ash, a sand- or
        /// duststorm.
        /// </summary>
        public bool IsServere { get; set; }

        public CONDITION_DESCRIPTOR Descriptor { get; set; }

        public WEATHER_PHENOMENA Phenomena { get; set; }
    }
}
