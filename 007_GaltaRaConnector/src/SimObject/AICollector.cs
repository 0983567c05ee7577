/*
 * Each 1sec event sends three type requests, one per kind, and the replies come one message per
 * object, with the request id naming the kind. An object seen for the first time is built as a
 * class that depends on its kind. The last entry of an answer, or an empty answer, prunes the held
 * objects of that kind against the reported set and then clears that set. The constructor has to
 * run before messages are pumped, because it creates the per-kind dictionaries the handler
 * indexes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using Microsoft.FlightSimulator.SimConnect;

namespace GaltaRa.Connector.SimObject
{
    /// <summary>
    /// Keeps AIObjects equal to the AI aircraft, helicopters and ground vehicles the simulator
    /// reports. On each 1sec event it asks for every object of those types in range; an object
    /// reported first is added, then updated, and dropped when a complete answer no longer holds
    /// it. The user's aircraft is left out.
    /// </summary>
    public class AICollector
    {
        /// <summary>
        /// The largest radius the simulator serves.
        /// </summary>
        private const uint RangeMeters = 200000;

        private readonly SimConnect_AIG simConnect;

        /// <summary>
        /// Per kind of object (its request id): the objects held, and those reported so far in the
        /// answer now arriving.
        /// </summary>
        private readonly Dictionary<RequestIdentifier, Dictionary<uint, AISimObject>> held = new Dictionary<RequestIdentifier, Dictionary<uint, AISimObject>>();
        /// <summary>
        /// Filled during one answer and cleared at its end, so between answers each set is empty.
        /// </summary>
        private readonly Dictionary<RequestIdentifier, HashSet<uint>> reported = new Dictionary<RequestIdentifier, HashSet<uint>>();

        public ObservableCollection<AISimObject> AIObjects { get; } = new ObservableCollection<AISimObject>();

        public AICollector(SimConnect_AIG simConnect)
        {
            this.simConnect = simConnect;
            foreach (RequestIdentifier kind in new[] { RequestIdentifier.AIRCRAFT, RequestIdentifier.HELICOPTER, RequestIdentifier.GROUND_VEHICLE })
            {
                this.held[kind] = new Dictionary<uint, AISimObject>();
                this.reported[kind] = new HashSet<uint>();
            }
            this.simConnect.RecvEvent += this.SimConnect_RecvEvent;
            this.simConnect.RecvSimobjectDataBytype += this.SimConnect_RecvSimobjectDataBytype;
        }

        private void SimConnect_RecvEvent(object sender, EventArgs e)
        {
            // Other subscribed events, such as 4sec or Frame, pass through without sending a
            // request.
            if ((e as RECV_EVENT).EventID != (uint)EventIdentifier.TrafficController_1sec)
                return;

            // Each kind has its own request id, so the three answers can interleave without mixing
            // their reported sets.
            this.simConnect.RequestDataOnSimObjectType(RequestIdentifier.AIRCRAFT, DataIdentifier.AIOBJECT, RangeMeters, SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
            this.simConnect.RequestDataOnSimObjectType(RequestIdentifier.HELICOPTER, DataIdentifier.AIOBJECT, RangeMeters, SIMCONNECT_SIMOBJECT_TYPE.HELICOPTER);
            this.simConnect.RequestDataOnSimObjectType(RequestIdentifier.GROUND_VEHICLE, DataIdentifier.AIOBJECT, RangeMeters, SIMCONNECT_SIMOBJECT_TYPE.GROUND);
        }

        private void SimConnect_RecvSimobjectDataBytype(object sender, EventArgs e)
        {
            RECV_SIMOBJECT_DATA_BYTYPE message = e as RECV_SIMOBJECT_DATA_BYTYPE;
            RequestIdentifier kind = (RequestIdentifier)message.RequestID;
            // Replies to any other request id are ignored here.
            if (!this.held.ContainsKey(kind))
                return;

            // An OutOf of 0 means no object of this kind is in range; control goes straight to the
            // removal, which then drops every held object of the kind.
            if (message.OutOf > 0)
            {
                DATA_AIOBJECT data = (DATA_AIOBJECT)message.Data;
                // The user's aircraft is neither added nor marked as reported, but its entry still
                // counts toward the end check below.
                if (data.IsUser == 0)
                {
                    AISimObject simObject;
                    if (!this.held[kind].TryGetValue(message.ObjectID, out simObject))
                    {
                        simObject = create(kind, message.ObjectID);
                        // Update runs before the object is added, so AIObjects never shows an
                        // object without data.
                        simObject.Update(data);
                        this.held[kind][message.ObjectID] = simObject;
                        this.AIObjects.Add(simObject);
                    }
                    else
                    {
                        simObject.Update(data);
                    }
                    this.reported[kind].Add(message.ObjectID);
                }
                // Example: with OutOf 3, entries 1 and 2 return here, and entry 3 falls through to
                // the removal.
                if (message.EntryNumber < message.OutOf)
                    return;
            }

            // ToList copies the ids first, because removing from held while enumerating its Keys
            // would throw.
            foreach (uint gone in this.held[kind].Keys.Where(n => !this.reported[kind].Contains(n)).ToList())
            {
                this.AIObjects.Remove(this.held[kind][gone]);
                this.held[kind].Remove(gone);
            }
            // Clearing readies the set for the next answer of this kind.
            this.reported[kind].Clear();
        }

        private static AISimObject create(RequestIdentifier kind, uint objectID)
        {
            // GROUND_VEHICLE, like any other kind, gets the plain AISimObject.
            switch (kind)
            {
                case RequestIdentifier.AIRCRAFT:
                    return new AISimObject_Airplane(objectID);
                case RequestIdentifier.HELICOPTER:
                    return new AISimObject_Helicopter(objectID);
                default:
                    return new AISimObject(objectID);
            }
        }
    }
}
