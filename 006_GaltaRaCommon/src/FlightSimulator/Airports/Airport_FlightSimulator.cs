using System.Collections.Generic;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.FlightSimulator.Airports
{
    /// <summary>
    /// An airport with its ground layout as the simulator has it: taxi network and stands, read
    /// from the scenery's airport record or handed in by the simulator.
    /// </summary>
    public class Airport_FlightSimulator : Airport
    {
        private AirportBGLInfo bgl;

        public Airport_FlightSimulator(string id)
        {
            this.ID = id;
        }

        public Airport_FlightSimulator(string id, string name) : this(id)
        {
            this.Name = name;
        }

        public string Name { get; }

        public string ICAO
        {
            get { return this.ID; }
        }

        public List<TaxiwayPoint> TaxiwayPoints { get; } = new List<TaxiwayPoint>();

        public List<Taxiway> Taxiways { get; } = new List<Taxiway>();

        public List<ParkingSpot> ParkingSpots { get; } = new List<ParkingSpot>();

        /// <summary>
        /// Attaches the airport record to read; it replaces one attached before.
        /// </summary>
        public void AddBGL(AirportBGLInfo info)
        {
            this.bgl = info;
        }

        /// <summary>
        /// Replaces the taxi network and stands with those of the attached record. The record's
        /// position is taken when the airport has none.
        /// </summary>
        public void ReadAirportBGLRecord()
        {
            AirportBGLRecord record = AirportBGLRecord.Read(this.bgl);
            this.ClearLayout();
            foreach (TaxiPointBGLEntry point in record.TaxiPoints)
            {
                this.TaxiwayPoints.Add(new TaxiwayPoint(point));
            }
            foreach (TaxiPathBGLEntry path in record.TaxiPaths)
            {
                this.Taxiways.Add(new Taxiway(path));
            }
            foreach (ParkingBGLEntry parking in record.Parkings)
            {
                this.ParkingSpots.Add(new Parking_FlightSimulator(parking));
            }
            if (this.Location == null)
            {
                this.Location = new GeoPoint(record.Lat, record.Lon);
            }
        }

        /// <summary>
        /// Drops the attached record and the layout read from it.
        /// </summary>
        public void ClearBGL()
        {
            this.bgl = null;
            this.ClearLayout();
        }

        private void ClearLayout()
        {
            this.TaxiwayPoints.Clear();
            this.Taxiways.Clear();
            this.ParkingSpots.Clear();
        }
    }
}
