/*
 * A traffic pack that only records its directory in the inherited Directory property.
 */
namespace GaltaRa.TrafficController.Classes.TrafficFiles
{
    class BGLPack : TrafficPack
    {
        internal BGLPack(string directory)
        {
            Directory = directory;
        }
    }
}
