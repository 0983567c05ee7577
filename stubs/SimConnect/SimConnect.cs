// Stand-in for the simulator's SimConnect client library (Microsoft.FlightSimulator.SimConnect),
// which ships only with the simulator's SDK. It holds no world simulation: it records what the
// program sends and raises the replies the connector waits for.
namespace Microsoft.FlightSimulator.SimConnect
{
    public class SimConnect
    {
    }
}
