/*
 * Builds an in-memory list of ground vehicle variants from an XML catalogue as soon as the class
 * is constructed. The constructor calls read, which loads the file and walks every GroundVehicle
 * element. Each child node of that element becomes one entry. The title and simulator come from
 * the child, and the vehicle type comes from the parent element. Callers then use the Vehicles
 * list, and read sets none of the entries' offsets.
 */
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.Utilities;
using System.Collections.Generic;
using System.Xml;

namespace GaltaRa.TrafficController.Classes.Database
{
    class GroundVehicleDB
    {
        /// <summary>
        /// Filled once by the constructor, in file order; duplicate variants in the file stay
        /// duplicated here.
        /// </summary>
        internal List<GroundVehicleDBEntry> Vehicles = new List<GroundVehicleDBEntry>();

        public GroundVehicleDB()
        {
            read();
        }

        void read()
        {
            XmlDocument doc = new XmlDocument();
            // The file is looked up next to the entry assembly, under Resources/QUAVELIN; a
            // missing or malformed file makes Load, and so the constructor, throw.
            doc.Load(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
 System.Reflection.Assembly.GetEntryAssembly().Location), "Resources", "QUAVELIN", "AIG_GroundVehicleDB.xml"));
            XmlNodeList vehicles = doc.GetElementsByTagName("GroundVehicle");

            foreach (XmlNode vehicle in vehicles)
            {
                XmlNodeList nodes = vehicle.ChildNodes;
                // Each child is one variant, so a GroundVehicle with type "Bus" and two children
                // marked P3D and MSFS2020 yields two BUS entries, one per simulator.
                foreach (XmlNode node in nodes)
                {
                    GroundVehicleDBEntry vehicleDB = new GroundVehicleDBEntry();

                    // A child without a title or sim attribute gets null from the indexer and
                    // throws when Value is read.
                    vehicleDB.SimObjectTitle = node.Attributes["title"].Value.Trim();

                    // Any other sim value leaves FSType at its enum default.
                    switch (node.Attributes["sim"].Value)
                    {
                        case "P3D":
                            vehicleDB.FSType = Utilities.FlightSimulator.FSType.P3D;
                            break;
                        case "MSFS2020":
                            vehicleDB.FSType = Utilities.FlightSimulator.FSType.MSFS2020;
                            break;
                    }

                    // The type is read from the parent element, so all its children share it; an
                    // unlisted name leaves VehicleType as UNKNOWN, the enum's zero value.
                    switch (vehicle.Attributes["type"].Value)
                    {
                        case "FollowMe":
                            vehicleDB.VehicleType = VEHICLE_TYPE.FOLLOW_ME;
                            break;
                        case "Bus":
                            vehicleDB.VehicleType = VEHICLE_TYPE.BUS;
                            break;
                        case "Stair":
                            vehicleDB.VehicleType = VEHICLE_TYPE.STAIRS;
                            break;
                        case "Cleaning":
                            vehicleDB.VehicleType = VEHICLE_TYPE.CLEANING;
                            break;
                        case "TechnicalService":
                            vehicleDB.VehicleType = VEHICLE_TYPE.SERVICE;
                            break;
                        case "Fueltruck":
                            vehicleDB.VehicleType = VEHICLE_TYPE.FUELTRUCK;
                            break;
                        case "Catering":
                            vehicleDB.VehicleType = VEHICLE_TYPE.CATERING;
                            break;
                        case "Police":
                            vehicleDB.VehicleType = VEHICLE_TYPE.POLICE;
                            break;
                        case "Firefighter":
                            vehicleDB.VehicleType = VEHICLE_TYPE.FIREFIGHTER;
                            break;
                        case "Ambulance":
                            vehicleDB.VehicleType = VEHICLE_TYPE.AMBULANCE;
                            break;
                        case "BaggageLoader":
                            vehicleDB.VehicleType = VEHICLE_TYPE.BAG_LOADER;
                            break;
                        case "CrewBus":
                            vehicleDB.VehicleType = VEHICLE_TYPE.CREWBUS;
                            break;
                        case "Supervisor":
                            vehicleDB.VehicleType = VEHICLE_TYPE.SUPERVISOR;
                            break;
                        case "GroundPowerUnitTruck":
                            vehicleDB.VehicleType = VEHICLE_TYPE.GPUTRUCK;
                            break;
                        case "RampAgent":
                            vehicleDB.VehicleType = VEHICLE_TYPE.RAMP_AGENT;
                            break;
                        case "RampWorker":
                            vehicleDB.VehicleType = VEHICLE_TYPE.RAMP_WORKER;
                            break;
                    }

                    Vehicles.Add(vehicleDB);
                }
            }
        }
    }
}
