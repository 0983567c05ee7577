using GaltaRa.Common.FlightSimulator.Flightplans;

namespace GaltaRa.TrafficController.Classes.TrafficFiles
{
    internal class QUAVELIN_Leg
    {
        public Leg Leg { get; private set; }
        public int Passengers { get; private set; }
        public bool RefuelingRequired { get; private set; }
        public bool CateringRequired { get; private set; }

        /// <summary>
        /// Derives passenger, refuelling and catering data once, when the object is constructed.
        /// Later changes to the Leg are not reflected.
        /// </summary>
        internal QUAVELIN_Leg(Leg leg)
        {
            Leg = leg;

            // Calculate numbers of pax on board
            CalculatePaxCount();

            // Check if airplane needs refueling
            CheckRefuelingRequired();

            // Check if airplane needs catering
            CheckCateringRequired();
        }

        private void CalculatePaxCount()
        {
            // Check if AircraftDB Entry exists.
            // No DBEntry no PAXcount data
            if (Leg.Aircraft.Variation.DBEntry != null)
            {
                try
                {
                    Passengers = Leg.Aircraft.Variation.DBEntry.Title.AvgPassengers;
                }
                catch
                {
                    // Something went wrong.
                    Passengers = 0;
                }
            }
        }

        private void CheckRefuelingRequired()
        {
            // Ground time is in minutes. Exactly 30 minutes already counts as needing fuel.
            if (Leg.Groundtime_Previous < 30) RefuelingRequired = false;
            else RefuelingRequired = true;
        }

        private void CheckCateringRequired()
        {
            // if the air plane was on the ground for more than 2 hours, we need catering
            if (Leg.Groundtime_Previous > 120)
            {
                CateringRequired = true;
                return;
            }

            // if the plane has flown more than 4 hours, we need catering
            if (Leg.Flighttime_Total_Minutes > 240)
            {
                CateringRequired = true;
                return;
            }

            // overwise we don't need catering.
            CateringRequired = false;
            return;
        }
    }
}
