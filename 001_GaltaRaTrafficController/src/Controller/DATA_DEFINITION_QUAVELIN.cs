/*
 * Explicit, consecutive identifiers for the catering, stairs and baggage service init-value data
 * definitions.
 */
namespace GaltaRa.TrafficController.Controller
{
    enum DATA_DEFINITION_QUAVELIN
    {
        SERVICE_CATERING_INIT_VALUES = 11276288,
        SERVICE_STAIRS_INIT_VALUES = 11276289,
        SERVICE_BAGGAGE_INIT_VALUES = 11276290
    }
}
