/*
 * Explicit, consecutive request identifiers for adding ground vehicles and requesting their
 * service data.
 */
namespace GaltaRa.TrafficController.Controller
{
    enum REQUEST_IDENTIFIER_QUAVELIN
    {
        REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE = 11272192,
        REQUEST_DATA_SERVICE_GROUNDVEHICLE = 11272193
    }
}
