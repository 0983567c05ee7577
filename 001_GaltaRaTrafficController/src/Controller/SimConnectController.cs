/*
 * Connects the traffic controller's WPF window to a flight simulator through a SimConnect
 * connector, exposes the connection state as bindable properties, and routes simulator messages
 * back into the controller. The constructor picks and connects a P3D or MSFS2020 connector,
 * subscribes to timer, pause and sim events, and then builds the time and user position trackers
 * that share that connector. The simulator posts a custom window message to the window handle. A
 * hook on that handle calls ReceiveMessage, which raises the RecvEvent, RecvException and RecvQuit
 * handlers here. When the first non-zero user position arrives, the controller is told the
 * simulator has loaded, and the position handler then detaches itself.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using GaltaRa.Connector;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.Interface.MSFS;
using GaltaRa.Connector.Interface.P3D;
using GaltaRa.Connector.SimObject;
using GaltaRa.Connector.Time;
using GaltaRa.Connector.View.Observers;
using GaltaRa.Connector.Logger;
using System.Runtime.CompilerServices;
using GaltaRa.TrafficController.Classes.Util;

namespace GaltaRa.TrafficController.Controller
{
    class SimConnectController : INotifyPropertyChanged
    {
        internal TCController TCController;

        //User32
        private IntPtr Handle_TrafficController;
        private HwndSource HandleSource_TrafficController;
        /// <summary>
        /// Custom message id that Connect hands to the connector; the window hook reads only
        /// messages carrying this id, so both uses must match.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 0x4032;
        public SimConnect_AIG SimConnect { get; private set; }
        public SimTime CurrentSimTime { get; private set; }
        internal UserPosition UserPosition { get; private set; }

        /// <summary>
        /// The current connection status with the simulator
        /// </summary>
        public string ConnectionStatus
        {
            get { return connectionStatus; }
            set { connectionStatus = value; this.NotifyPropertyChanged(nameof(ConnectionStatus)); }
        }

        private string connectionStatus = "Unknown";

        /// <summary>
        /// The color of connection status with the simulator
        /// </summary>
        public SolidColorBrush ConnectionStatusColor
        {
            get { return connectionStatusColor; }
            set { connectionStatusColor = value; this.NotifyPropertyChanged(nameof(ConnectionStatusColor)); }
        }
        
        /// <summary>
        /// Starts with the danger brush from application resources. TryFindResource gives null for
        /// a missing key, and the as cast gives null for a resource that is not a SolidColorBrush.
        /// </summary>
        private SolidColorBrush connectionStatusColor = (Application.Current.TryFindResource("colorDanger500") as SolidColorBrush);

        /// <summary>
        /// Is the simulators paused
        /// </summary>
        internal bool SimulationPaused { get; private set; }


        internal Observer SimConnectObserver { get; private set; }

        internal UserControls UserControls { get; }

        /// <summary>
        /// The order matters. Connect must run first, because the subscriptions and the SimTime and
        /// UserPosition constructors all use the SimConnect property it sets. Connect blocks until
        /// the connector reports that it is connected.
        /// </summary>
        internal SimConnectController(TCController tcc, IntPtr handle)
        {
            ConnectorLogger.initialize();
            ConnectionStatus = "Connecting...";

            this.TCController = tcc;
            this.UserControls = new UserControls(tcc);
            this.Connect(handle);
            
            SimConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_1sec, "1sec");
            SimConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_4sec, "4sec");
            SimConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_Frame, "6Hz");

            this.CurrentSimTime = new SimTime(SimConnect);
            this.UserPosition = new UserPosition(SimConnect);
            
            // Object added and removed events are subscribed for every simulator type except
            // MSFS2020.
            if (tcc.FSType != Utilities.FlightSimulator.FSType.MSFS2020)
            {
                SimConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_ObjectRemoved, "ObjectRemoved");
                SimConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_ObjectAdded, "ObjectAdded");
                

            }
            SimConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_Pause, "Pause");
            SimConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_Sim, "Sim");


            // Watches for the first real user position, which signals that the simulator has
            // finished loading.
            this.UserPosition.PropertyChanged += UserPosition_PropertyChanged;
        }

        /// <summary>
        /// Handling the messages received by the user32 windows messaging system
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="message"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="isHandled"></param>
        /// <returns></returns>
        IntPtr HandleSimConnectEvents(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool isHandled)
        {
            // Starts as unhandled, so any other window message, or one that arrives while
            // SimConnect is still null, goes on to the window's normal processing.
            isHandled = false;

            try
            {
                if (message == WM_USER_SIMCONNECT)
                {
                    if (SimConnect != null)
                    {
                        try
                        {
                            // Exceptions from reading a message are logged, and the message still
                            // counts as handled, so one failure does not stop later messages.
                            SimConnect.ReceiveMessage();
                        }
                        catch (Exception e)
                        {
                            TrafficControllerLogger.logStackTrace(e.Message);
                            TrafficControllerLogger.logStackTrace(e.StackTrace);
                        }
                        isHandled = true;
                    }
                }
            }
            catch (Exception e)
            {
                TrafficControllerLogger.log("SimConnect-Handle Exception");
                TrafficControllerLogger.logStackTrace(e.Message);
                TrafficControllerLogger.logStackTrace(e.StackTrace);
            }
            // Zero is returned in every case; only isHandled tells WPF whether the message was
            // consumed.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Connecting with the simulator
        /// </summary>
        internal void Connect(IntPtr handle)
        {
            TrafficControllerLogger.logStackTrace("\tConnect to: " + this.TCController.FSType.ToString());

            try
            {
                this.Handle_TrafficController = handle;
                this.HandleSource_TrafficController = HwndSource.FromHwnd(this.Handle_TrafficController);
                // The hook is installed before the connector exists, so HandleSimConnectEvents
                // checks SimConnect for null to cover that gap.
                this.HandleSource_TrafficController.AddHook(HandleSimConnectEvents);

                this.SimConnect = null;
                // P3DV3 to P3DV6 share one connector, and MSFS2020 has its own.
                switch (TCController.FSType)
                {
                    case Utilities.FlightSimulator.FSType.P3DV6:
                        this.SimConnect = new SimConnect_P3D();
                        break;

                    case Utilities.FlightSimulator.FSType.P3DV5:
                        this.SimConnect = new SimConnect_P3D();
                        break;

                    case Utilities.FlightSimulator.FSType.P3DV4:
                        this.SimConnect = new SimConnect_P3D();
                        break;

                    case Utilities.FlightSimulator.FSType.P3DV3:
                        this.SimConnect = new SimConnect_P3D();
                        break;

                    case Utilities.FlightSimulator.FSType.MSFS2020:
                        this.SimConnect = new SimConnect_MSFS2020();
                        break;
                }
                // Each pass calls Connect, sleeps 50 ms, and pushes an empty Background-priority
                // call through the dispatcher so that queued higher-priority UI work, such as
                // showing the Connecting status, can run. Exceptions from an attempt are swallowed
                // and the loop repeats. The calling thread stays here until the connector reports
                // Connected.
                while (!this.SimConnect.Connected)
                {
                    try
                    {
                        this.SimConnect.Connect(this.Handle_TrafficController, WM_USER_SIMCONNECT);
                        System.Threading.Thread.Sleep(50);
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
                    }
                    catch
                    {
                    }
                }
                TrafficControllerLogger.logStackTrace("\tConnected");
                this.ConnectionStatus = "Connected";
                this.ConnectionStatusColor = (Application.Current.TryFindResource("colorOK500") as SolidColorBrush);

                // The event handlers are attached only after the connection succeeds.
                SimConnect.RecvQuit += this.simconnect_OnRecvQuit;
                SimConnect.RecvException += this.SimConnect_RecvException;
                SimConnect.RecvEvent += this.SimConnect_RecvEvent;

                // Two more empty Background-priority dispatcher calls let the queued Connected
                // status and colour updates be processed before the method returns.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
            }
            catch(Exception e)
            {
                // An exception during hook setup, connector creation or event wiring is logged.
                // The status is then set to an error text with the danger colour.
                TrafficControllerLogger.logStackTrace(e.Message);
                TrafficControllerLogger.logStackTrace(e.StackTrace);
                this.ConnectionStatus = "Unable to connected";
                this.ConnectionStatusColor = (Application.Current.TryFindResource("colorDanger500") as SolidColorBrush);
            }
        }

        /// <summary>
        /// Event to get the current simulator status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimConnect_RecvEvent(object sender, EventArgs e)
        {
            // Only the Pause event is acted on. A Data value of 0 means the simulation has
            // resumed, and any other value means it is paused.
            if((e as RECV_EVENT).EventID == (uint)EventIdentifier.TrafficController_Pause)
            {
                if((e as RECV_EVENT).Data == 0)
                {
                    this.SimulationPaused = false;
                }
                else
                {
                    this.SimulationPaused = true;
                }
            }
        }

        /// <summary>
        /// Event to get the simulator exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimConnect_RecvException(object sender, EventArgs e)
        {
            Console.WriteLine("Throw Exception: "+(e as RECV_EXCEPTION).Code.ToString());

            // A generic ERROR exception that arrives while a facility request is active ends that
            // request. The requested airport is marked as loaded, and the request state is cleared
            // so that another request can start.
            if((e as RECV_EXCEPTION).Code == (uint)SIMCONNECT_EXCEPTION.ERROR)
            {
                if(this.TCController.TrafficManager.AirportManager.FacilityRequestActive)
                {
                    // The airport is flagged before its reference is cleared, because the flag can
                    // only be reached through that reference.
                    this.TCController.TrafficManager.AirportManager.CurrentFacilityRequestAirport.AirportDataLoaded = true;
                    this.TCController.TrafficManager.AirportManager.CurrentFacilityRequestAirport = null;
                    this.TCController.TrafficManager.AirportManager.FacilityRequestActive = false;
                }
            }
        }

        /// <summary>
        /// Simulator was closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void simconnect_OnRecvQuit(object sender, EventArgs data)
        {
            // A quit from the simulator is passed straight to the controller.
            TCController.SimulatorExits();
        }


        /// <summary>
        /// Event to signal that the simulator is loaded once a user position is known
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserPosition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A latitude or longitude of exactly 0 counts as not yet known. For example, a
            // position of 0,0 before the simulator loads fails this check. The TrafficManager null
            // test makes sure SimLoaded runs only before traffic management exists.
            if (UserPosition.CurrentUserPosition.Latitude != 0 && UserPosition.CurrentUserPosition.Longitude != 0 && this.TCController.TrafficManager == null)
            {
                this.TCController.SimLoaded();
                // Detaching the handler makes this a one-time signal, so later position changes no
                // longer reach it.
                this.UserPosition.PropertyChanged -= UserPosition_PropertyChanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method is called by the Set accessor of each property.
        /// The CallerMemberName attribute that is applied to the optional propertyName
        /// parameter causes the property name of the caller to be substituted as an argument.
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // PropertyChanged is null when there are no subscribers, and this check avoids calling
            // a null delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
