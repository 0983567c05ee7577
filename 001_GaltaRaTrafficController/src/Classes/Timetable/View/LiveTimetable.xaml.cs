using System.Windows.Controls;

namespace GaltaRa.TrafficController.Classes.Timetable.View
{
    /// <summary>
    /// The board of one airport: its DataContext is the model Classes.Timetable.LiveTimetable, whose
    /// Airport the combo box chooses and whose departures and arrivals the two grids list.
    /// </summary>
    public partial class LiveTimetable : UserControl
    {
        public LiveTimetable()
        {
            this.InitializeComponent();
        }
    }
}
