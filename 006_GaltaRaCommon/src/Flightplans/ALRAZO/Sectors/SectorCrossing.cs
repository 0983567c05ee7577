using GaltaRa.Common.FlightSimulator.Flightplans;

namespace GaltaRa.Common.Flightplans.ALRAZO.Sectors
{
    /// <summary>
    /// The stretch of time a leg's aircraft spends in one sector, in minutes of its rotation.
    /// Outbound is less than Inbound when the stretch runs over the end of the rotation.
    /// </summary>
    public class SectorCrossing
    {
        public SectorCrossing(Leg leg, int latID, int lonID, int inbound)
        {
            this.Leg = leg;
            this.LatID = latID;
            this.LonID = lonID;
            this.Inbound = inbound;
        }

        public Leg Leg { get; }
        public int LatID { get; }
        public int LonID { get; }
        public int Inbound { get; }
        public int Outbound { get; internal set; }
    }
}
