/*
 * Base for the traffic pack types: it holds a flight plan, settable within the assembly, and a
 * directory that only this class or its subclasses can set.
 */
using GaltaRa.Common.FlightSimulator.Flightplans;

namespace GaltaRa.TrafficController.Classes.TrafficFiles
{
    class TrafficPack
    {
        public Flightplan Flightplan { get; internal set; }
        public string Directory { get; protected set; }
    }
}
