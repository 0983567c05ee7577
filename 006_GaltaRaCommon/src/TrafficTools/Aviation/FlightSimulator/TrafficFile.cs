using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GaltaRa.TrafficTools.Aviation.FlightSimulator
{
    public static class TrafficFile
    {
        private static Dictionary<string, int> msa;

        /// <summary>
        /// The minimum safe altitude in hundreds of feet of the one-degree cell that holds the point,
        /// from Resources/MSA.csv beside the program (lines "lat;lon;msa", lat and lon the cell's
        /// south-west corner in whole degrees). 0 for a cell the table does not hold.
        /// </summary>
        public static int CalculateMSA(double lat, double lon)
        {
            if (msa == null)
            {
                msa = File.ReadLines(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources", "MSA.csv"))
                    .Skip(1)
                    .Select(n => n.Split(';'))
                    .ToDictionary(n => n[0] + ";" + n[1], n => int.Parse(n[2], CultureInfo.InvariantCulture));
            }
            int found;
            return msa.TryGetValue((int)System.Math.Floor(lat) + ";" + (int)System.Math.Floor(lon), out found) ? found : 0;
        }
    }
}
