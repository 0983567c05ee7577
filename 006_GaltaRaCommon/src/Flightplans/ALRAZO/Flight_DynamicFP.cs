using System.Collections.ObjectModel;

namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// A flight a dynamic plan may draw for a registration on its days of operation.
    /// </summary>
    public abstract class Flight_DynamicFP
    {
        /// <summary>
        /// Days of the week, 0 to 6.
        /// </summary>
        public ObservableCollection<int> DaysOfOperation { get; set; } = new ObservableCollection<int>();
        public ALRAZO_FLIGHTTYPE Flighttype { get; set; }
        /// <summary>
        /// The chance, 0 to 1, that the flight is a candidate on a day.
        /// </summary>
        public double Possibility { get; set; }
        public string Flightnumber { get; set; }
    }
}
