/*
 * Declares a NavigationData subclass whose constructor loads no data.
 */
namespace GaltaRa.Common.Aviation.Navigation.Dataprovider
{
    public class Prepar3D : NavigationData
    {
        public Prepar3D()
        {

        }
    }
}
