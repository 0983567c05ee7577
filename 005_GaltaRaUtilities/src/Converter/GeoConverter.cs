using System.Globalization;

namespace GaltaRa.Utilities.Converter
{
    /// <summary>
    /// Decimal degrees to the sexagesimal text of flight-plan files, e.g. N37° 15' 23.24" and
    /// W073° 45' 03.07": hemisphere letter, degrees, minutes, seconds with two decimals.
    /// </summary>
    public static class GeoConverter
    {
        public static string LatitudeFromDecimalToSexagesimal(double latitude)
        {
            return ToSexagesimal(latitude, latitude < 0 ? 'S' : 'N', "00");
        }

        public static string LongitudeFromDecimalToSexagesimal(double longitude)
        {
            return ToSexagesimal(longitude, longitude < 0 ? 'W' : 'E', "000");
        }

        private static string ToSexagesimal(double value, char hemisphere, string degreeFormat)
        {
            // Whole hundredths of a second, so rounding never shows 60.00 seconds.
            long hundredths = (long)System.Math.Round(System.Math.Abs(value) * 360000);
            long degrees = hundredths / 360000;
            long minutes = hundredths / 6000 % 60;
            double seconds = hundredths % 6000 / 100.0;
            return hemisphere + degrees.ToString(degreeFormat, CultureInfo.InvariantCulture) + "° "
                + minutes.ToString("00", CultureInfo.InvariantCulture) + "' "
                + seconds.ToString("00.00", CultureInfo.InvariantCulture) + "\"";
        }
    }
}
