/*
 * Parses a METAR once, in the constructor, into the first wind and visibility groups, one weather
 * condition and the temperature, which the getters return unchanged. Tokens after the DDHHMMZ
 * group are tried in turn against the wind, visibility, weather and temperature patterns. Reading
 * stops at the first remarks or trend marker. Weather groups are reduced by readWeatherGroup, and
 * a severe group can replace a milder one found earlier.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GaltaRa.Common.Environment.Weather;

namespace GaltaRa.Common.Aviation.Weather
{
    /// <summary>
    /// A METAR report, parsed up to its trend or remarks: the first wind and visibility groups,
    /// the weather groups and the temperature.
    /// </summary>
    public abstract class METAR
    {
        private const double MetresPerStatuteMile = 1609.344;
        /// <summary>
        /// Order matters here and in Phenomena: the enum values are the array index plus one, so
        /// inserting or reordering an entry shifts every mapped value.
        /// </summary>
        private static readonly string[] Descriptors = { "MI", "PR", "BC", "DR", "BL", "SH", "TS", "FZ" };
        private static readonly string[] Phenomena = { "DZ", "RA", "SN", "SG", "IC", "PL", "GR", "GS", "UP", "BR", "FG", "FU", "VA", "DU", "SA", "HZ", "PY", "PO", "SQ", "FC", "SS", "DS" };
        private static readonly string[] SeverePhenomena = { "GR", "SQ", "FC", "VA", "SS", "DS" };
        private static readonly Regex WindGroup = new Regex(@"^(\d{3}|VRB)(\d{2,3})(?:G(\d{2,3}))?(KT|MPS|KMH)$");
        private static readonly Regex MetricVisibility = new Regex(@"^(\d{4})(?:NDV)?$");
        /// <summary>
        /// Every part before SM is optional, so a bare SM also matches, which parse excludes; the
        /// underscore joins a whole number to its fraction.
        /// </summary>
        private static readonly Regex MilesVisibility = new Regex(@"^[PM]?(?:(\d+)_?)?(?:(\d+)/(\d+))?SM$");
        private static readonly Regex WeatherGroup = new Regex(@"^(-|\+|VC)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((?:DZ|RA|SN|SG|IC|PL|GR|GS|UP|BR|FG|FU|VA|DU|SA|HZ|PY|PO|SQ|FC|SS|DS)*)$");
        private static readonly Regex TemperatureGroup = new Regex(@"^(M?\d{2})/(M?\d{2})?$");

        private Wind wind;
        private Visibility visibility;
        private WeatherCondition condition = new WeatherCondition();

        protected METAR(string report)
        {
            this.Report = report;
            // A null report is kept as received in Report but parsed as empty, leaving wind and
            // visibility null, Temperature NaN and the default condition.
            this.parse(report ?? "");
        }

        /// <summary>
        /// The text as received.
        /// </summary>
        public string Report { get; }

        /// <summary>
        /// Degrees Celsius; NaN when the report has none.
        /// </summary>
        public double Temperature { get; private set; } = double.NaN;

        /// <summary>
        /// Null when the report has no wind group.
        /// </summary>
        public Wind GetSurfaceWind()
        {
            return this.wind;
        }

        /// <summary>
        /// The first severe weather group, else the first weather group; no weather gives NONE.
        /// </summary>
        public WeatherCondition GetCondition()
        {
            return this.condition;
        }

        /// <summary>
        /// Null when the report has no visibility group.
        /// </summary>
        public Visibility GetSurfaceVisibility()
        {
            return this.visibility;
        }

        /// <summary>
        /// The space inside 1 1/2SM becomes an underscore before splitting, so the group survives
        /// as the single token 1_1/2SM.
        /// </summary>
        private void parse(string report)
        {
            // "1 1/2SM" is one group.
            string[] tokens = Regex.Replace(report.Trim(), @"\b(\d+) (\d+/\d+SM)\b", "$1_$2").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Everything up to and including the time group is skipped; without one, only the
            // first token is skipped.
            int timeGroup = Array.FindIndex(tokens, n => Regex.IsMatch(n, @"^\d{6}Z$"));
            bool conditionFound = false;
            foreach (string token in tokens.Skip(timeGroup >= 0 ? timeGroup + 1 : 1))
            {
                // Nothing after the first of these markers is read.
                if (token == "RMK" || token == "TEMPO" || token == "BECMG" || token == "NOSIG")
                {
                    break;
                }
                Match match;
                // The null checks keep only the first wind and first visibility; later matches
                // fall through to the weather and temperature tests.
                if (this.wind == null && (match = WindGroup.Match(token)).Success)
                {
                    // Speeds are stored in knots (KT keeps factor 1): 24015G25MPS gives direction
                    // 240, speed 15 × 1.943844 ≈ 29.16 and gust 25 × 1.943844 ≈ 48.60. VRB becomes
                    // -1 and a missing gust 0.
                    double factor = match.Groups[4].Value == "MPS" ? 1.943844 : match.Groups[4].Value == "KMH" ? 0.539957 : 1;
                    this.wind = new Wind
                    {
                        Direction = match.Groups[1].Value == "VRB" ? -1 : int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                        Speed = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) * factor,
                        Gust = match.Groups[3].Success ? int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture) * factor : 0
                    };
                }
                else if (this.visibility == null && token == "CAVOK")
                {
                    this.visibility = new Visibility { VisibilityInMeters = 10000 };
                }
                else if (this.visibility == null && (match = MetricVisibility.Match(token)).Success)
                {
                    int metres = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    // 9999 is the coded value for 10 km or more and is stored as 10000.
                    this.visibility = new Visibility { VisibilityInMeters = metres == 9999 ? 10000 : metres };
                }
                else if (this.visibility == null && (match = MilesVisibility.Match(token)).Success && token != "SM")
                {
                    // P and M prefixes are dropped, so P6SM gives 6 and M1/4SM gives 0.25.
                    // Example: 1_1/2SM gives 1 + 1/2 = 1.5 miles, times 1609.344 = 2414.016
                    // metres.
                    double miles = (match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0)
                        + (match.Groups[2].Success ? double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) / double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture) : 0);
                    this.visibility = new Visibility { VisibilityInMeters = miles * MetresPerStatuteMile };
                }
                else if ((match = WeatherGroup.Match(token)).Success && (match.Groups[2].Success || match.Groups[3].Length > 0))
                {
                    // The pattern also matches an intensity alone such as VC, hence the test that
                    // a descriptor or phenomenon is present.
                    WeatherCondition group = readWeatherGroup(match);
                    // The first group stays unless a later one is severe and the kept one is not:
                    // -RA +TSRA keeps +TSRA, and a second severe group never replaces the first.
                    if (!conditionFound || (group.IsServere && !this.condition.IsServere))
                    {
                        this.condition = group;
                        conditionFound = true;
                    }
                }
                else if ((match = TemperatureGroup.Match(token)).Success)
                {
                    // Only the temperature half is read, M meaning minus: M05/M07 gives -5. A
                    // later match would overwrite it.
                    this.Temperature = double.Parse(match.Groups[1].Value.Replace('M', '-'), CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Severity comes from a + intensity, a TS descriptor or any listed severe phenomenon. The
        /// phenomena are walked two letters at a time, which the pattern guarantees; only the first
        /// one is mapped, so RASN gives RA. A missing descriptor or phenomenon has IndexOf -1,
        /// giving enum value 0, and TS forces THUNDERSTORM.
        /// </summary>
        private static WeatherCondition readWeatherGroup(Match match)
        {
            string descriptor = match.Groups[2].Value;
            string phenomena = match.Groups[3].Value;
            string first = phenomena.Length > 0 ? phenomena.Substring(0, 2) : "";
            bool severe = match.Groups[1].Value == "+" || descriptor == "TS";
            for (int i = 0; i < phenomena.Length; i += 2)
            {
                severe |= SeverePhenomena.Contains(phenomena.Substring(i, 2));
            }
            return new WeatherCondition
            {
                IsServere = severe,
                Descriptor = (CONDITION_DESCRIPTOR)(Array.IndexOf(Descriptors, descriptor) + 1),
                Phenomena = descriptor == "TS" ? WEATHER_PHENOMENA.THUNDERSTORM : (WEATHER_PHENOMENA)(Array.IndexOf(Phenomena, first) + 1)
            };
        }
    }
}
