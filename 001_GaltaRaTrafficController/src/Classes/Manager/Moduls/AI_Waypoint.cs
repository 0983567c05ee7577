/*
 * Plain data record for one waypoint, holding an ID, a geographic point, a speed and an on-ground
 * flag.
 */
namespace GaltaRa.TrafficController.Classes.Manager.Moduls
{
    public class AI_Waypoint
    {
        public string ID { get; set; }
        public GaltaRa.Utilities.General.GeoPoint GeoPoint { get; set; }
        public int WP_Speed_KTS { get; set; }
        public bool WP_OnGround { get; set; }
    }
}
