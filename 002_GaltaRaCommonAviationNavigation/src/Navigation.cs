/*
 * These classes hold airway data. An airway owns an ordered list of segments. Each segment names
 * its endpoints, direction and altitude band, and can link to a region described by a polygon of
 * points. All setters are internal, so only this assembly fills in the values.
 */
using System.Collections.Generic;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.Aviation.Navigation
{
    [System.Serializable]
    public class NAV_AIRWAY
    {
        public string ID { get; internal set; }
        internal List<NAV_AIRWAY_SEGMENT> segments = new List<NAV_AIRWAY_SEGMENT>();
        /// <summary>
        /// Wraps the internal list in a read-only view, so callers see segments added later but
        /// cannot add or remove any themselves.
        /// </summary>
        public IReadOnlyList<NAV_AIRWAY_SEGMENT> Segments => segments.AsReadOnly();
    }

    [System.Serializable]
    public class NAV_AIRWAY_SEGMENT
    {
        public string Airway { get; internal set; }
        public string Start { get; internal set; }
        public string End { get; internal set; }
        public int Direction { get; internal set; }
        public int Type { get; internal set; } = 7;
        public int MinAlt { get; internal set; }
        /// <summary>
        /// MinAlt defaults to 0, so a segment whose altitudes are never set spans 0 to 99999.
        /// </summary>
        public int MaxAlt { get; internal set; } = 99999;
        public NAV_FIR FIR { get; internal set; }
        public override string ToString()
        {
            return Start + " - " + End + " (" + Airway + " )";
        }
    }

    [System.Serializable]
    public class NAV_FIR
    {
        public string Region { get; internal set; }
        public string Code { get; internal set; }
        public string Name { get; internal set; }
        /// <summary>
        /// There is no setter, but the list itself is mutable, so points are added to it in place.
        /// </summary>
        public List<GeoPoint> Polygon { get; } = new List<GeoPoint> { };
    }
}
