using System.Text.RegularExpressions;
using GaltaRa.Common.Aviation.Weather;

namespace GaltaRa.Common.FlightSimulator.Weather
{
    /// <summary>
    /// A weather observation from the simulator. Its METAR extends groups with "&amp;..." parts
    /// (layer depths, altitudes) and lists winds and visibilities aloft after the surface ones;
    /// the extensions are dropped and the first groups are the surface.
    /// </summary>
    public class METAR_Simulator : METAR
    {
        public METAR_Simulator(string observation) : base(Regex.Replace(observation ?? "", @"&\S*", ""))
        {
        }
    }
}
