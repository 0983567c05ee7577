namespace GaltaRa.Common.Environment.Weather
{
    public class Visibility
    {
        /// <summary>
        /// 10000 stands for 10 km or more.
        /// </summary>
        public double VisibilityInMeters { get; set; }
    }
}
