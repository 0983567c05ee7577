/*
 * Keeps each managed airport's METAR current by asking for one stale airport's weather on each
 * simulator-time change. Prepar3D answers over SimConnect through the RecvWeatherObservation
 * event, and MSFS 2020 is served by a background HTTP request to the aviationweather.gov METAR
 * service. WeatherRequestPending, WeatherRequestPendingFor and requestSent are shared by the
 * request and answer paths: requests set them and answers clear them. The constructor subscribes
 * both events, so the controller's SimConnect wrapper and sim-time object must exist by then.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using GaltaRa.Common.Aviation.Weather;
using GaltaRa.Common.FlightSimulator.Weather;
using GaltaRa.Connector;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Controller;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.Utilities.FlightSimulator;

namespace GaltaRa.TrafficController.Classes.Manager
{
    class WeatherManager
    {

        private TCController tcc;
        /// <summary>
        /// When false, the sim-time handler returns before choosing any airport, so no new request
        /// starts.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public bool WeatherRequestPending;
        /// <summary>
        /// The airport whose answer is awaited; the SimConnect answer handler writes its METAR into
        /// this airport and ignores answers while it is null.
        /// </summary>
        public QUAVELIN_Airport WeatherRequestPendingFor;
        /// <summary>
        /// Sim time of the last request, compared with the current sim time to tell when a pending
        /// request has waited a minute.
        /// </summary>
        private DateTime requestSent;
        public WeatherManager(TCController controller)
        {
            tcc = controller;
            tcc.SimConnectController.SimConnect.RecvWeatherObservation += new EventHandler<EventArgs>(SimConnect_RecvWeatherObservation);
            tcc.SimConnectController.CurrentSimTime.PropertyChanged += CurrentSimTime_PropertyChanged;
        }

        /// <summary>
        /// Each simulator second, while enabled, asks for the weather of one managed airport whose
        /// weather is an hour of simulator time old. A request unanswered for a minute is given up.
        /// MSFS 2020 reports no weather observations, so its METARs come from the Internet.
        /// </summary>
        private void CurrentSimTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DateTime now = tcc.SimConnectController.CurrentSimTime.CurrentSimTime;
            // Duration() makes the difference absolute, so time set backwards counts as elapsed
            // too. With a request sent at 12:00:00, a tick at 12:00:40 gives 0.67 min and returns,
            // while a tick at 12:01:05 goes on.
            if (!IsEnabled || tcc.TrafficManager == null || (WeatherRequestPending && (now - requestSent).Duration().TotalMinutes < 1))
                return;
            QUAVELIN_Airport airport = tcc.TrafficManager.AirportManager.ManagedAirports.FirstOrDefault(n => (now - n.lastWeatherUpdate).Duration().TotalMinutes > 60);
            if (airport == null)
                return;
            requestSent = now;
            // Stamped before any answer arrives, so the next tick moves on to another stale
            // airport, and this one is not picked again for an hour whatever the answer.
            airport.lastWeatherUpdate = now;
            if (tcc.FSType == FSType.MSFS2020)
                RequestWeather_Internet(airport);
            else
                RequestWeather_SimConnect(airport);
        }

        internal void RequestWeather_SimConnect(QUAVELIN_Airport airport)
        {
            WeatherRequestPendingFor = airport;
            WeatherRequestPending = true;
            // The airport's ID is passed as the weather station identifier.
            tcc.SimConnectController.SimConnect.WeatherRequestObservationAtStation(RequestIdentifier.REQUEST_WEATHERUPDATE, airport.ID);
        }

        private void SimConnect_RecvWeatherObservation(object sender, EventArgs e)
        {
            // The event carries plain EventArgs, and only a RECV_WEATHER_OBSERVATION holds the
            // report. A report no request of this manager waits for is left alone.
            if (e is RECV_WEATHER_OBSERVATION && WeatherRequestPendingFor != null)
            {
                METAR_Simulator metar = new METAR_Simulator((e as RECV_WEATHER_OBSERVATION).Data);
                // Overwrites the request-time stamp with the sim time and time of day at which the
                // answer arrived.
                WeatherRequestPendingFor.lastWeatherUpdate = this.tcc.SimConnectController.CurrentSimTime.CurrentSimTime;
                WeatherRequestPendingFor.lastWeatherUpdate_timeofday = this.tcc.SimConnectController.CurrentSimTime.CurrentTimeOfDay;
                WeatherRequestPendingFor.METAR = metar;
                WeatherRequestPendingFor = null;
                WeatherRequestPending = false;
            }

        }

        internal void RequestWeather_Internet(QUAVELIN_Airport airport)
        {
           WeatherRequestPendingFor = airport;
            WeatherRequestPending = true;
            requestWeatherNOAA();
        }

        private void requestWeatherNOAA()
        {
            // The worker keeps the airport of this request, whatever a later request sets.
            QUAVELIN_Airport airport = WeatherRequestPendingFor;
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs args) =>
            {
                // The airport ID is appended unencoded to the query string.
                string URL = "https://aviationweather.gov/cgi-bin/data/metar.php?ids=" + airport.ID + "&format=raw&taf=false";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                string responseString = "";

                using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    responseString += sr.ReadToEnd();
                }

                // Newlines are removed so the response reaches METAR_NOAA as a single line.
                responseString = responseString.Replace("\n", "");
                METAR_NOAA metar_noaa = new METAR_NOAA(responseString);
                // The METAR is set on the worker thread, before the completion handler runs.
                airport.METAR = metar_noaa;
            });

            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs args) =>
            {
                // Any exception in this block is swallowed, and the pending flag below is reset
                // either way. A failed request is logged and stamps nothing.
                try
                {
                    if (args.Error != null)
                    {
                        TrafficControllerLogger.logStackTrace("NOAA request failed: " + args.Error.Message);
                    }
                    else
                    {
                        // Reads the METAR set in DoWork, then stamps the arrival time as the
                        // SimConnect path does.
                        TrafficControllerLogger.logStackTrace("Returned NOAA: " + airport.METAR.Report);
                        airport.lastWeatherUpdate = this.tcc.SimConnectController.CurrentSimTime.CurrentSimTime;
                        airport.lastWeatherUpdate_timeofday = this.tcc.SimConnectController.CurrentSimTime.CurrentTimeOfDay;
                        // WeatherRequestPendingFor is cleared only here, so after a failed request
                        // it still names this airport.
                        WeatherRequestPendingFor = null;
                    }
                }
                catch { }
                WeatherRequestPending = false;
            });

            backgroundWorker.RunWorkerAsync();
        }
    }
}
