using GaltaRa.Connector.SimObject;
using System.Windows.Controls;

namespace GaltaRa.TrafficController.View.Controlls
{
    /// <summary>
    /// The user's aircraft on the map.
    /// </summary>
    public partial class UserIcon : UserControl
    {
        public UserIcon(UserPostionInformation position)
        {
            this.InitializeComponent();
            this.DataContext = position;
        }
    }
}
