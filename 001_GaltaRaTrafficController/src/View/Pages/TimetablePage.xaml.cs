using System.Windows.Controls;

namespace GaltaRa.TrafficController.View.Pages
{
    /// <summary>
    /// Interaction logic for TimetablePage.xaml
    /// </summary>
    public partial class TimeTablePage : Page
    {
        /// <summary>
        /// Takes no controller. The page's content is the LiveTimetable declared in the XAML.
        /// </summary>
        public TimeTablePage()
        {
            this.InitializeComponent();
        }
    }
}
