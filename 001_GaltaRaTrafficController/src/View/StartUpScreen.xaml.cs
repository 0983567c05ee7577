/*
 * Startup window with no logic of its own beyond loading its XAML-defined content.
 */
using GaltaRa.TrafficController.Controller;
using System.Windows;

namespace GaltaRa.TrafficController.View
{
    /// <summary>
    /// Interaction logic for StartUpScreen.xaml
    /// </summary>
    public partial class StartUpScreen : Window
    {
        public StartUpScreen()
        {
            InitializeComponent();
        }
    }
}
