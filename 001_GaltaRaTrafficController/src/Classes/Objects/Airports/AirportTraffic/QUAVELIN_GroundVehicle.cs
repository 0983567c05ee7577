using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Controller;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.AirportTraffic
{
    /// <summary>
    /// The ground traffic the program creates in the simulator, vehicles and staff, all under
    /// REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE. A simulator answers its creations in order, so each
    /// assigned object id belongs to the oldest creation on that connection still waiting for one.
    /// </summary>
    static class QUAVELIN_GroundVehicle
    {
        internal enum VehicleStatus
        {
            NotActive,
            Active
        }

        private static readonly ConditionalWeakTable<SimConnect_AIG, Queue<QUAVELIN_AISimObject>> waiting = new ConditionalWeakTable<SimConnect_AIG, Queue<QUAVELIN_AISimObject>>();

        /// <summary>
        /// Queues the object and asks the simulator to create it.
        /// </summary>
        internal static void Create(QUAVELIN_AISimObject simObject, SimConnect_AIG simConnect, DATA_INITPOSITION position)
        {
            lock (waiting)
            {
                Requested(simObject, simConnect);
                simConnect.AICreateSimulatedObject(simObject.Title, position, REQUEST_IDENTIFIER_QUAVELIN.REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE);
            }
        }

        /// <summary>
        /// Queues an object whose creation is asked for next.
        /// </summary>
        internal static void Requested(QUAVELIN_AISimObject simObject, SimConnect_AIG simConnect)
        {
            lock (waiting)
            {
                waiting.GetOrCreateValue(simConnect).Enqueue(simObject);
            }
        }

        /// <summary>
        /// The object an assigned object id belongs to; null when none is waiting.
        /// </summary>
        internal static QUAVELIN_AISimObject Created(SimConnect_AIG simConnect)
        {
            lock (waiting)
            {
                Queue<QUAVELIN_AISimObject> queue = waiting.GetOrCreateValue(simConnect);
                return queue.Count > 0 ? queue.Dequeue() : null;
            }
        }
    }
}
