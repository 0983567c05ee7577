using GaltaRa.TrafficController.View;
using System.Windows;

namespace GaltaRa.TrafficController
{
    public partial class App : Application
    {
        /// <summary>
        /// The main window gets the command line as one string; it looks for the simulator flags in it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow(string.Join(" ", e.Args)).Show();
        }
    }
}
