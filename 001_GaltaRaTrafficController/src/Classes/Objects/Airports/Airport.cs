/*
 * Models an airport for AI traffic. Flight and taxi instructions are waypoint lists, runways hold
 * approach and departure instructions, helicopter pads are grouped into areas, and SID, STAR and
 * transition procedures are built from legs. The QUAVELIN taxi classes turn scenery taxi points
 * and paths into a graph: each point keeps the taxiways that touch it, and each taxiway keeps its
 * two end points as object references. Points and taxiways must be linked both ways before
 * GetTaxiway or ConnectedTaxiwaypoints is called, because both methods read only those references.
 */
using GaltaRa.Common;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Common.FlightSimulator.Airports;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.Utilities.General;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaRa.TrafficController.Classes.Objects.Airports
{
    public class Airport_TaxiInstruction : Airport_FlightInstruction
    {
        public Airport_TaxiInstruction() : base()
        {
            // This runs after the base constructor, so every taxi instruction carries the Taxi
            // type without callers having to set it.
            FlightInstructionType = FlightInstructionType.Taxi;
        }
    }
    public class Airport_Runway
    {
        /// <summary>
        /// Both lists start empty and have no setter, so callers fill them by adding instructions
        /// rather than replacing the list.
        /// </summary>
        public List<Airport_FlightInstruction> Approaches { get; } = new List<Airport_FlightInstruction>();
        public List<Airport_FlightInstruction> Departures { get; } = new List<Airport_FlightInstruction>();
        public RunwayType RunwayType { get; }
        public bool IsParking { get; }
        public Airport_Runway()
        {
        }
    }
    /// <summary>
    /// A group of helicopter pads with the taxi routes to and from them.
    /// </summary>
    public class Airport_Helicopter_ParkingArea
    {
        public List<Airport_Helicopter_Parking> Pads { get; } = new List<Airport_Helicopter_Parking>();
        public List<Airport_TaxiInstruction> Taxi_Instruction { get; } = new List<Airport_TaxiInstruction>();
    }
    /// <summary>
    /// A helicopter pad, reserved for the callsigns listed ("" for any helicopter).
    /// </summary>
    public class Airport_Helicopter_Parking
    {
        public List<string> Callsigns { get; } = new List<string>();
        public bool InUse { get; set; }
        /// <summary>
        /// This points back to the area whose Pads list holds this pad, and nothing here keeps the
        /// two in step.
        /// </summary>
        public Airport_Helicopter_ParkingArea ParkingArea { get; set; }
        public List<AI_Waypoint> Waypoints_TaxiIn { get; } = new List<AI_Waypoint>();
        public GeoPoint Location { get; set; }
        public double Heading { get; set; }
    }
    public class Airport_FlightInstruction
    {
        public List<AI_Waypoint> Waypoints { get; } = new List<AI_Waypoint>();
        public string ID { get; set; }
        public FlightInstructionType FlightInstructionType { get; set; }
        public Airport_FlightInstruction()
        {
        }
    }

    public class QUAVELIN_TaxiwayPoint : TaxiwayPoint
    {
        /// <summary>
        /// GetTaxiway and ConnectedTaxiwaypoints read only this list, so a taxiway missing from it
        /// is invisible from this point even if its Start or End refers here.
        /// </summary>
        internal List<QUAVELIN_Taxiway> ConnectedTaxiways = new List<QUAVELIN_Taxiway>();
        /// <summary>
        /// These four fields live on the shared point object and nothing here resets them, so their
        /// values carry over between any uses of the same graph.
        /// </summary>
        internal double distanceToEnd;
        internal bool visited;

        internal QUAVELIN_TaxiwayPoint usedInPath;
        internal double currentDistance;
        public QUAVELIN_TaxiwayPoint(TaxiPointBGLEntry bgl) : base(bgl)
        {
        }

        /// <summary>
        /// Only Index, Type and Location are copied, and ConnectedTaxiways starts empty, so the
        /// links must be added afterward.
        /// </summary>
        public QUAVELIN_TaxiwayPoint(TaxiwayPoint inter)
        {
            Index = inter.Index;
            Type = inter.Type;
            Location = inter.Location;
        }

        public QUAVELIN_TaxiwayPoint()
        {
        }

        /// <summary>
        /// Finds the taxiway between this point and point in either direction, trying this-to-point
        /// first. Each direction needs exactly one match, so a direction with two taxiways sharing
        /// the same Start and End is passed over, and null comes back when neither direction has
        /// exactly one. Example: a taxiway stored with Start=B and End=A fails the first test on
        /// A.GetTaxiway(B) and is returned by the second.
        /// </summary>
        internal QUAVELIN_Taxiway GetTaxiway(QUAVELIN_TaxiwayPoint point)
        {
            if (ConnectedTaxiways.Where(n => n.Start == this && n.End == point).Count() == 1)
            {
                return ConnectedTaxiways.Where(n => n.Start == this && n.End == point).Single();
            }
            else if (ConnectedTaxiways.Where(n => n.Start == point && n.End == this).Count() == 1)
            {
                return ConnectedTaxiways.Where(n => n.Start == point && n.End == this).Single();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the far end of each connected taxiway, so the list can hold the same neighbour
        /// twice when two taxiways join the same pair. A taxiway whose Start and End are both this
        /// point adds nothing. Example: with A-B of type 0 and A-C of type 2,
        /// A.ConnectedTaxiwaypoints(false) gives [B], and passing true gives [B, C].
        /// </summary>
        internal List<QUAVELIN_TaxiwayPoint> ConnectedTaxiwaypoints(bool allowRunway)
        {
            List<QUAVELIN_TaxiwayPoint> result = new List<QUAVELIN_TaxiwayPoint>();
            foreach (QUAVELIN_Taxiway taxiway in ConnectedTaxiways)
            {
                // Path type 2 is a runway.
                if (allowRunway || taxiway.Type != 2)
                {
                    // A taxiway whose Start or End is still null passes these tests and adds null
                    // to the result.
                    if (taxiway.Start != this)
                    {
                        result.Add(taxiway.Start);
                    }

                    if (taxiway.End != this)
                    {
                        result.Add(taxiway.End);
                    }
                }
            }
            return result;
        }
    }

    public class QUAVELIN_TaxiwayPoint_Parking : QUAVELIN_TaxiwayPoint
    {
        /// <summary>
        /// This stays null unless the point was built from a parking spot, because the BGL and
        /// TaxiwayPoint constructors leave it unset.
        /// </summary>
        internal QUAVELIN_ParkingSpot AssignedParkingSpot { get; set; } = null;

        public QUAVELIN_TaxiwayPoint_Parking(TaxiPointBGLEntry bgl) : base(bgl)
        {
        }

        public QUAVELIN_TaxiwayPoint_Parking(TaxiwayPoint inter) : base(inter)
        {
        }

        /// <summary>
        /// Links point and spot both ways, so the spot's TaxiwayPoint refers back to this node.
        /// Type is always ParkingHotStart here, the node type that parking paths end at.
        /// </summary>
        internal QUAVELIN_TaxiwayPoint_Parking(QUAVELIN_ParkingSpot spot)
        {
            Location = spot.Location;
            Index = spot.Index;
            Type = TaxiwayPointType.ParkingHotStart;

            AssignedParkingSpot = spot;
            spot.TaxiwayPoint = this;
        }

    }

    class QUAVELIN_Taxiway : Taxiway
    {
        internal QUAVELIN_TaxiwayPoint Start { get; set; }
        internal QUAVELIN_TaxiwayPoint End { get; set; }
        public QUAVELIN_Taxiway(TaxiPathBGLEntry bgl) : base(bgl)
        {
        }

        public QUAVELIN_Taxiway()
        {
        }

        /// <summary>
        /// StartIndex, EndIndex, Type and Width are copied, but Start and End stay null until they
        /// are resolved to point objects. The point methods can only use the taxiway after that.
        /// </summary>
        public QUAVELIN_Taxiway(Taxiway taxiway)
        {
            StartIndex = taxiway.StartIndex;
            EndIndex = taxiway.EndIndex;
            Type = taxiway.Type;
            Width = taxiway.Width;
        }
    }

    class QUAVELIN_STAR
    {
        internal uint SimConnect_UniqueRequestID;
        public string Name { get; internal set; }
        /// <summary>
        /// The procedure prints as its Name, or as null if Name was never set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        public List<QUAVELIN_Transition> EnrouteTransitions { get; } = new List<QUAVELIN_Transition>();
        public List<QUAVELIN_ApproachLeg> Legs { get; } = new List<QUAVELIN_ApproachLeg>();
        public List<QUAVELIN_Transition> RunwayTransition { get; } = new List<QUAVELIN_Transition>();
    }
    class QUAVELIN_SID
    {
        internal uint SimConnect_UniqueRequestID;
        public string Name { get; internal set; }
        public override string ToString()
        {
            return Name;
        }
        public List<QUAVELIN_Transition> EnrouteTransitions { get; } = new List<QUAVELIN_Transition>();
        public List<QUAVELIN_ApproachLeg> Legs { get; } = new List<QUAVELIN_ApproachLeg>();
        public List<QUAVELIN_Transition> RunwayTransition { get; } = new List<QUAVELIN_Transition>();
    }
    class QUAVELIN_Transition
    {
        internal uint SimConnect_UniqueRequestID;
        public string Name { get; internal set; }
        public string Runway { get; internal set; }
        public List<QUAVELIN_ApproachLeg> Legs { get; } = new List<QUAVELIN_ApproachLeg>();
    }
    class QUAVELIN_ApproachLeg
    {
        public GeoPoint Origin { get; internal set; }
        public string OriginICAO { get; internal set; }
        public string OriginRegion { get; internal set; }
        public GeoPoint Fix { get; internal set; }
        public string FixICAO { get; internal set; }
        public string FixRegion { get; internal set; }
        public int ApproachAltDesc { get; internal set; }
        public double Altitude1 { get; internal set; }
        public double Altitude2 { get; internal set; }
    }
}
