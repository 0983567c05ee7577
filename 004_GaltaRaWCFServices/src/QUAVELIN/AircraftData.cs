/*
 * Data contract describing one aircraft reported by the traffic service: identifier, title,
 * registration, airports, four scheduled and estimated times, airline, flight number and delay
 * reason. Each private field backs a property marked DataMember, and the serializer writes the
 * property names.
 */
using System.Runtime.Serialization;

namespace GaltaRa.WCF.Services.QUAVELIN
{
    [DataContract]
    public class AircraftData
    {
        /// <summary>
        /// Same uint type as the objectID taken by RemoveALRAZOSimObject, so an ID read from a
        /// returned record can be passed straight back.
        /// </summary>
        private uint id = 0;
        private string title = "";
        private string registration = "";
        private string departureApt = "";
        private string destinationApt = "";
        private int std = 0;
        private int etd = 0;
        private int sta = 0;
        private int eta = 0;
        private string airline = "";
        private string flightnumber = "";
        private string delayreson = "";

        [DataMember]
        public uint ID { get => id; set => id = value; }
        [DataMember]
        public string Title { get => title; set => title = value; }
        [DataMember]
        public string Registration { get => registration; set => registration = value; }
        [DataMember]
        public string DepartureApt { get => departureApt; set => departureApt = value; }
        [DataMember]
        public string DestinationApt { get => destinationApt; set => destinationApt = value; }
        [DataMember]
        public int STD { get => std; set => std = value; }
        [DataMember]
        public int ETD { get => etd; set => etd = value; }
        [DataMember]
        public int STA { get => sta; set => sta = value; }
        [DataMember]
        public int ETA { get => eta; set => eta = value; }
        [DataMember]
        public string Airline { get => airline; set => airline = value; }
        [DataMember]
        public string Flightnumber { get => flightnumber; set => flightnumber = value; }
        /// <summary>
        /// Serialized under the property name DelayReason, not under the backing field's spelling.
        /// </summary>
        [DataMember]
        public string DelayReason { get => delayreson; set => delayreson = value; }
    }
}
