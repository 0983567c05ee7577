/*
 * Builds a parking spot from a scenery BGL parking entry, turning its numeric name code into text
 * and copying number, index, position, type, radius and jetway flag.
 */
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.FlightSimulator.Airports
{
    public class Parking_FlightSimulator : ParkingSpot
    {
        private static readonly string[] Names = { "NONE", "PARKING", "N PARKING", "NE PARKING", "E PARKING", "SE PARKING", "S PARKING", "SW PARKING", "W PARKING", "NW PARKING", "GATE", "DOCK" };

        public Parking_FlightSimulator()
        {
        }

        /// <summary>
        /// Name codes from 12 on are the lettered gates, GATE A to GATE Z.
        /// </summary>
        public Parking_FlightSimulator(ParkingBGLEntry bgl)
        {
            // Codes past the table are lettered: with 12 names, code 12 gives "GATE A" and code 13
            // "GATE B".
            this.Name = bgl.Name < Names.Length ? Names[bgl.Name] : "GATE " + (char)('A' + bgl.Name - Names.Length);
            this.Number = bgl.Number;
            this.Index = bgl.Index;
            this.Location = new GeoPoint(bgl.Latitude, bgl.Longitude);
            // The BGL type number is cast straight to ParkingType, so the enum's values must match
            // the file's codes.
            this.Type = (ParkingType)bgl.Type;
            this.Radius = bgl.Radius;
            this.HasJetway = bgl.HasJetway;
        }

        public ParkingType Type { get; set; }

        public bool HasJetway { get; set; }

        /// <summary>
        /// Metres.
        /// </summary>
        public double Radius { get; set; }
    }
}
