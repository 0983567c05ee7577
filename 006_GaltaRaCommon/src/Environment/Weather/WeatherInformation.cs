namespace GaltaRa.Common.Environment.Weather
{
    /// <summary>
    /// The weather at an airport's surface.
    /// </summary>
    public class WeatherInformation
    {
        public Wind Wind_Surface { get; set; }

        public WeatherCondition Condition { get; set; }

        /// <summary>
        /// Degrees Celsius; NaN when unknown.
        /// </summary>
        public double Temperature_Surface { get; set; }

        public Visibility Visibility_Surface { get; set; }
    }
}
