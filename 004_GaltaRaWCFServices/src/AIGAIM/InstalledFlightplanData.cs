/*
 * Data contract carrying one installed airline's flightplan details: airline, season, logo and map
 * URLs, and an outdated flag. These are serialized through the properties marked as data members.
 */
using System.Runtime.Serialization;

namespace GaltaRa.WCF.Services.AIGAIM
{
    [DataContract]
    public class InstalledFlightplanData
    {
        /// <summary>
        /// These initializers give instances built in code non-null strings and an Outdated value
        /// of false.
        /// </summary>
        private string airline = "";
        private string season = "";
        private string logoURL = "";
        private string gcmapURL = "";
        private bool outdated = false;

        [DataMember]
        public string Airline { get => airline; set => airline = value; }
        [DataMember]
        public string Season { get => season; set => season = value; }
        [DataMember]
        public string LogoURL { get => logoURL; set => logoURL = value; }
        [DataMember]
        public string GCMapURL { get => gcmapURL; set => gcmapURL = value; }
        [DataMember]
        public bool Outdated { get => outdated; set => outdated = value; }
    }
}
