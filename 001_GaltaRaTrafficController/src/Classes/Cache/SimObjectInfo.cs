using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GaltaRa.TrafficController.Classes.Cache
{
    /// <summary>
    /// Contact (ground) point of a sim object.
    /// </summary>
    [DataContract]
    public class ContactPointInfo
    {
        /// <summary>
        /// Gets or sets ground point longitudinal position from the center of the object.
        /// </summary>
        [DataMember]
        public float OffsetX { get; set; }

        /// <summary>
        /// Gets or sets ground point lateral position from the center of the object.
        /// </summary>
        [DataMember]
        public float OffsetY { get; set; }

        /// <summary>
        /// Gets or sets ground point vertical position from the center of the object.
        /// </summary>
        [DataMember]
        public float OffsetZ { get; set; }

        /// <summary>
        /// Gets or sets ground point type.
        /// </summary>
        [DataMember]
        public byte Type { get; set; }
    }

    /// <summary>
    /// Namespace "" serialises the list without a contract namespace. Renaming this class or its
    /// element type changes the serialised names.
    /// </summary>
    [CollectionDataContract(Namespace = "")]
    public class ContactPointInfoList : List<ContactPointInfo>
    {
        public ContactPointInfoList() : base() { }

        public ContactPointInfoList(IEnumerable<ContactPointInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// DataMember names are the property names. Renaming a property means values already in the
    /// cache are read back as defaults.
    /// </summary>
    [DataContract]
    public class InteractionPointInfo
    {
        [DataMember]
        public byte ID { get; set; }
        [DataMember]
        public byte Type { get; set; }
        /// <summary>
        /// DataContractSerializer runs no initialisers, so a Designator missing from cached data
        /// comes back null, not "".
        /// </summary>
        [DataMember]
        public string Designator { get; set; } = "";
        [DataMember]
        public float OffsetX { get; set; }
        [DataMember]
        public float OffsetY { get; set; }
        [DataMember]
        public float OffsetZ { get; set; }
        [DataMember]
        public float Orientation { get; set; }
    }

    [CollectionDataContract(Namespace = "")]
    public class InteractionPointInfoList : List<InteractionPointInfo>
    {
        public InteractionPointInfoList() : base() { }

        public InteractionPointInfoList(IEnumerable<InteractionPointInfo> items) : base(items)
        {
        }
    }

    [DataContract]
    public class FltsimInfo
    {
        [DataMember]
        public string Title { get; set; } = "";
        /// <summary>
        /// No default is given, so this can be null, both when new and after deserialisation.
        /// </summary>
        [DataMember]
        public string[] ParkingTypes { get; set; }
    }

    [CollectionDataContract(Namespace = "")]
    public class FltsimInfoList : List<FltsimInfo>
    {
        public FltsimInfoList() : base() { }

        public FltsimInfoList(IEnumerable<FltsimInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Serialised cache record for one sim object: contact points, interaction points and its
    /// fltsim titles.
    /// </summary>
    [DataContract]
    public class SimObjectInfo
    {

        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public DateTime LastChanged { get; set; }
        [DataMember]
        public short CRZSpeedKTS { get; set; }
        /// <summary>
        /// The spelling is also the serialised member name; correcting it breaks reading existing
        /// caches.
        /// </summary>
        [DataMember]
        public float StaticCGHeigt { get; set; }
        [DataMember]
        public ContactPointInfo NoseWheelContactPoint { get; set; }
        [DataMember]
        public ContactPointInfoList ContactPoints { get; set; }
        [DataMember]
        public InteractionPointInfoList InteractionPoints { get; set; }
        [DataMember]
        public FltsimInfoList Fltsims { get; set; }

        /// <summary>
        /// True when any fltsim has exactly this title. Fltsims must not be null, or ToList throws.
        /// The loop walks a copy, so changing Fltsims meanwhile does not break it.
        /// </summary>
        public bool Contains(string title)
        {
            foreach (FltsimInfo fltsim in Fltsims.ToList<FltsimInfo>())
            {
                // String == is ordinal and case-sensitive, and a null title matches only a null
                // Title.
                if (title == fltsim.Title)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
