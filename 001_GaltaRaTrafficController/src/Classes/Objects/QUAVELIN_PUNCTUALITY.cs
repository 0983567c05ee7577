/*
 * Whether a flight is on time or delayed.
 */
namespace GaltaRa.TrafficController.Classes.Objects
{
    public enum QUAVELIN_PUNCTUALITY
    {
        ONTIME,
        DELAYED
    }
}
