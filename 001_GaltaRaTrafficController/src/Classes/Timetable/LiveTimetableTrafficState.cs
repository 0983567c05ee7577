/*
 * Live timetable display states for a flight, plus whether a timetable entry is a departure or an
 * arrival.
 */
namespace GaltaRa.TrafficController.Classes.Timetable
{
    internal enum LiveTimetableTrafficState
    {
        ONTIME,
        DELAYED,
        LANDING,
        LANDED,
        BOARDING,
        GATECLOSED,
        TAXIING,
        TAKEOFF,
        DEPARTED,
        UNKNOWN,
        EXPECTED,
        NONE
    }

    internal enum TimetableEntryType
    {
        DEPARTING,
        ARRIVING
    }
}
