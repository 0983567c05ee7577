/*
 * Shows live simulator traffic on a GMap.NET map page: the user aircraft, managed airports inside
 * the reality bubble, AI aircraft and AI ground vehicles, with optional routes and a sector grid.
 * A one-second timer passes each tick to the UI thread through the Dispatcher, where updateMap
 * clears the map's marker collection and rebuilds it from the TCController's traffic manager and
 * the checkbox settings. AI aircraft and vehicle markers are cached in two lists keyed by their
 * traffic object, so they are created once and re-added each tick. The collection-changed handlers
 * drop a cached marker when its object leaves the traffic manager. Clicking an icon fills a detail
 * panel through DataContext, and the selected aircraft decides which routes updateMap draws.
 */
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Controller;
using GaltaRa.TrafficController.View.Controlls;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace GaltaRa.TrafficController.View.Pages
{
    /// <summary>
    /// Interaktionslogik für MapPage.xaml
    /// </summary>
    public partial class MapPage : Page
    {
        /// <summary>
        /// Re-entrancy guard for updateMap. It is set at the start of a rebuild and cleared at the
        /// end, so a click handler or timer tick that calls updateMap during a rebuild returns at
        /// once instead of clearing the markers halfway through.
        /// </summary>
        private bool mapUpdateInProgress;

        /// <summary>
        /// Interval in milliseconds, so the map is rebuilt about once per second; Elapsed fires on
        /// a thread-pool thread, which is why OnMapUpdateEvent goes through the Dispatcher.
        /// </summary>
        private readonly System.Timers.Timer mapUpdateTimer = new System.Timers.Timer(1000);

        /// <summary>
        /// Cache of ground-vehicle markers, at most one per vehicle object; updateMap looks markers
        /// up here by reference to the vehicle before creating new ones.
        /// </summary>
        private List<CarMarker> vehicleMarkers = new List<CarMarker>();
        /// <summary>
        /// Cache of AI aircraft markers, at most one per aviation object, keeping each marker and
        /// its mouse handlers alive between map rebuilds.
        /// </summary>
        private List<AirplaneMarker> aviationMarkers = new List<AirplaneMarker>();

        /// <summary>
        /// The center page constructor.
        /// </summary>
        /// <param name="tcc">The TCC.</param>
        internal MapPage(TCController tcc)
        {
            // TCC must be assigned before setUpMap runs, because setUpMap binds the UTC time text
            // block to it.
            TCC = tcc;
            InitializeComponent();
            setUpMap();

            // Only removals are handled in these subscriptions; markers for new traffic are
            // created lazily by updateMap on its next tick.
            tcc.TrafficManager.AIAircraft.CollectionChanged += AIAircraft_CollectionChanged;
            tcc.TrafficManager.AIGroundVehicles.CollectionChanged += AIGroundVehicles_CollectionChanged;

            mapUpdateTimer.Elapsed += OnMapUpdateEvent;
            // AutoReset true makes the timer fire repeatedly, and setting Enabled starts it
            // immediately, so the first rebuild comes about one second after construction.
            mapUpdateTimer.AutoReset = true;
            mapUpdateTimer.Enabled = true;
        }

        private void AIGroundVehicles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removed items matter here; adds and other actions carry no OldItems and fall
            // through without changes.
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (QUAVELIN_AIGroundVehicle item in e.OldItems)
                {
                    try
                    {
                        // The marker is removed only when exactly one cached marker refers to this
                        // vehicle; zero matches mean the vehicle never got a marker, and any
                        // exception from the lookup or removal is swallowed so the remaining items
                        // are still processed.
                        if (vehicleMarkers.Where(n => n.Vehicle == item).Count() == 1)
                        {
                            CarMarker marker = vehicleMarkers.Where(n => n.Vehicle == item).Single();
                            // OnMap is cleared before removal so the marker is reported as off the
                            // map, then it leaves both the map and the cache, and a later
                            // updateMap will not re-add it.
                            marker.OnMap = false;
                            gmapLiveTraffic.Markers.Remove(marker);
                            vehicleMarkers.Remove(marker);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the ground-vehicle handler for aircraft: each removed aviation object loses its
        /// cached marker from both the map and the aviationMarkers list.
        /// </summary>
        private void AIAircraft_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (QUAVELIN_AISimObject_Aviation item in e.OldItems)
                {
                    try
                    {
                        // Acts only on a single match; with no cached marker there is nothing to
                        // remove, and failures are swallowed per item.
                        if (aviationMarkers.Where(n => n.AviationObject == item).Count() == 1)
                        {
                            AirplaneMarker marker = aviationMarkers.Where(n => n.AviationObject == item).Single();
                            marker.OnMap = false;
                            gmapLiveTraffic.Markers.Remove(marker);
                            aviationMarkers.Remove(marker);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Sets up map.
        /// </summary>
        private void setUpMap()
        {
            // Tiles come from the Bing provider; ServerAndCache makes GMap.NET fetch from the
            // server and keep tiles in its cache.
            gmapLiveTraffic.MapProvider = GMap.NET.MapProviders.BingMapProvider.Instance;
            GMap.NET.GMaps.Instance.Mode = GMap.NET.AccessMode.ServerAndCache;
            // Starts at latitude 0, longitude 0 at zoom level 10; the view moves to the user only
            // when the centre-on-user box is checked in updateMap.
            gmapLiveTraffic.Position = new GMap.NET.PointLatLng(0, 0);
            gmapLiveTraffic.Zoom = 10;
            gmapLiveTraffic.IgnoreMarkerOnMouseWheel = true;
            // Binds the simulator UTC time display to the controller so it updates through data
            // binding rather than through updateMap.
            textblockSimUTCTime.DataContext = TCC;
        }

        private void OnMapUpdateEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // BeginInvoke queues the rebuild on the UI thread without blocking the timer thread,
            // since the map and its markers belong to the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                updateMap();
            }));
        }

        /// <summary>
        /// Any settings checkbox change triggers an immediate rebuild instead of waiting up to one
        /// second for the next tick.
        /// </summary>
        private void CheckBoxMapSettings_Click(object sender, RoutedEventArgs e)
        {
            updateMap();
        }
        /// <summary>
        /// Toggles the settings panel between Visible and Collapsed; a collapsed panel takes no
        /// layout space.
        /// </summary>
        private void OnMapSettingClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (borderMapSettings.Visibility == Visibility.Visible)
            {
                borderMapSettings.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderMapSettings.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Called when [clicked on the x in the menu].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event arguments.</param>
        private void OnAviationInfoCloseClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Width 0 and zero margin shrink the panel fully; AIIconSelected restores automatic
            // width and a margin of 5 when an aircraft is chosen.
            borderDetailAviationInformation.Visibility = Visibility.Collapsed;
            borderDetailAviationInformation.Width = 0;
            borderDetailAviationInformation.Margin = new Thickness(0);

            // Clearing the selection makes updateMap stop drawing the orange flown route and
            // planned waypoints for that aircraft, and the rebuild shows that at once.
            stackPanelSelectedAIAviationObject.DataContext = null;
            updateMap();
        }

        /// <summary>
        /// Called when [clicked on the x in airport menu].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event arguments.</param>
        private void OnAirportInfoCloseClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            borderDetailAirportInformation.Visibility = Visibility.Collapsed;
            borderDetailAirportInformation.Width = 0;
            borderDetailAirportInformation.Margin = new Thickness(0);

            // Clears the airport details binding; the airport icons themselves are rebuilt every
            // tick regardless.
            stackPanelSelectedAirportObject.DataContext = null;
            updateMap();
        }

        /// <summary>
        /// Updates the map.
        /// </summary>
        private void updateMap()
        {
            // A nested call while a rebuild runs is dropped, not queued; the next timer tick
            // catches up.
            if (mapUpdateInProgress) { return; }
            mapUpdateInProgress = true;

            try
            {
                // Without a connector or traffic manager there is nothing to draw, so marker
                // clearing and all AI work are skipped; the centring and grid steps below still
                // run.
                if (TCC.SimConnectController != null && TCC.TrafficManager != null)
                {
                    // Clears every marker, including cached AI markers and all route and grid
                    // lines. Airports, the user icon, routes and the grid are created again below.
                    // Cached AI markers are only re-added, so their click handlers stay attached;
                    // until then they count as off the map.
                    gmapLiveTraffic.Markers.Clear();
                    foreach (var marker in aviationMarkers)
                    {
                        marker.OnMap = false;
                    }
                    foreach (var marker in vehicleMarkers)
                    {
                        marker.OnMap = false;
                    }

                    if (checkBoxHideUser.IsChecked == false)
                    {
                        // The user icon is a new, uncached marker on each tick, built from the
                        // current user position.
                        insertUserAircraftOnMap(TCC.SimConnectController.UserPosition.CurrentUserPosition);
                    }

                    // Only airports flagged InRealityBubble are considered, and each one gets a
                    // fresh marker with a click handler on every tick.
                    foreach (QUAVELIN_Airport airport in TCC.TrafficManager.AirportManager.ManagedAirports.Where(n => n.InRealityBubble))
                    {
                        if (checkBoxShowAirports.IsChecked == true)
                        {
                            insertAirportOnMap(airport);
                        }
                    }

                    if (checkBoxShowGroundVehicles.IsChecked == true)
                    {
                        // Vehicles whose AISimObject is null are skipped, since the marker
                        // position comes from that object's current location.
                        foreach (QUAVELIN_AIGroundVehicle aivehicle in TCC.TrafficManager.AIGroundVehicles.Where(n => n.AISimObject != null))
                        {
                            // First sighting: create the marker at the vehicle's current latitude
                            // and longitude, cache it and attach the left-click (select) and
                            // right-click (follow) handlers once, so later rebuilds only re-add
                            // it.
                            if (vehicleMarkers.Where(n => n.Vehicle == aivehicle).Count() == 0)
                            {
                                CarMarker marker = new CarMarker(new PointLatLng(aivehicle.AISimObject.CurrentLocation.getLAT(), aivehicle.AISimObject.CurrentLocation.getLON()), aivehicle);
                                vehicleMarkers.Add(marker);
                                gmapLiveTraffic.Markers.Add(marker);
                                marker.Shape.MouseLeftButtonDown += AIIconSelected;
                                marker.Shape.MouseRightButtonDown += FollowAIIcon;
                                marker.OnMap = true;
                            }
                            else
                            {
                                // Known vehicle: the cached marker is re-added if the earlier
                                // Clear removed it, keeping its existing handlers.
                                var obj = vehicleMarkers.Where(n => n.Vehicle == aivehicle).Single();

                                if (!gmapLiveTraffic.Markers.Contains(obj))
                                {
                                    gmapLiveTraffic.Markers.Add(obj);
                                    obj.OnMap = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var vehicleMarker in vehicleMarkers)
                        {
                            if (gmapLiveTraffic.Markers.Contains(vehicleMarker))
                            {
                                gmapLiveTraffic.Markers.Remove(vehicleMarker);
                                vehicleMarker.OnMap = false;
                            }
                        }
                    }

                    // With en-route only checked, only already-cached aircraft markers are
                    // considered: airborne ones are put back on the map and ground ones are
                    // removed. New markers are created only in the other branch.
                    if (checkBoxEnrouteOnly.IsChecked == true)
                    {
                        foreach (var marker in aviationMarkers)
                        {
                            if (marker.AviationObject.AISimObject.IsAirborn)
                            {
                                if (!gmapLiveTraffic.Markers.Contains(marker))
                                {
                                    gmapLiveTraffic.Markers.Add(marker);
                                    marker.OnMap = true;
                                }
                            }
                            else if (gmapLiveTraffic.Markers.Contains(marker))
                            {
                                gmapLiveTraffic.Markers.Remove(marker);
                                marker.OnMap = false;
                            }
                        }
                    }
                    else
                    {
                        // Aircraft with a null AISimObject are skipped; the rest get a marker
                        // created on first sight or their cached marker re-added, as for vehicles.
                        foreach (QUAVELIN_AISimObject_Aviation aiavtion in TCC.TrafficManager.AIAircraft.Where(n => n.AISimObject != null))
                        {
                            if (aviationMarkers.Where(n => n.AviationObject == aiavtion).Count() == 0)
                            {
                                AirplaneMarker marker = new AirplaneMarker(new PointLatLng(aiavtion.AISimObject.CurrentLocation.getLAT(), aiavtion.AISimObject.CurrentLocation.getLON()), aiavtion);
                                aviationMarkers.Add(marker);
                                gmapLiveTraffic.Markers.Add(marker);
                                marker.Shape.MouseLeftButtonDown += AIIconSelected;
                                marker.Shape.MouseRightButtonDown += FollowAIIcon;
                                marker.OnMap = true;
                            }
                            else
                            {
                                var obj = aviationMarkers.Where(n => n.AviationObject == aiavtion).Single();

                                if (!gmapLiveTraffic.Markers.Contains(obj))
                                {
                                    gmapLiveTraffic.Markers.Add(obj);
                                    obj.OnMap = true;
                                }
                            }
                        }
                    }

                    // Runs every tick. When info is hidden, a box not under the mouse is closed and
                    // the hover handlers are first removed and then added, so each icon keeps
                    // exactly one subscription per handler.
                    foreach (AirplaneMarker marker in aviationMarkers.Where(n => n.OnMap == true))
                    {
                        //Show Icon info box
                        if (checkBoxShowInfo.IsChecked == true)
                        {
                            (marker.Shape as AircraftIcon).borderInfo.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // A box that is under the mouse stays open, so hovering an icon during
                            // a rebuild does not make its info box flicker closed.
                            if (!marker.Shape.IsMouseOver)
                            {
                                (marker.Shape as AircraftIcon).borderInfo.Visibility = Visibility.Collapsed;
                            }
                            (marker.Shape as AircraftIcon).MouseEnter -= AircraftIcon_MouseEnter;
                            (marker.Shape as AircraftIcon).MouseEnter += AircraftIcon_MouseEnter;
                            (marker.Shape as AircraftIcon).MouseLeave -= AircraftIcon_MouseLeave;
                            (marker.Shape as AircraftIcon).MouseLeave += AircraftIcon_MouseLeave;
                        }

                        //Check if it needs to show the traces
                        if (stackPanelSelectedAIAviationObject.DataContext != null && (stackPanelSelectedAIAviationObject.DataContext as QUAVELIN_AISimObject_Aviation).AISimObject.ObjectID == marker.AviationObject.AISimObject.ObjectID)
                        {
                            if (!marker.Selected)
                            {
                                marker.Selected = true;
                            }
                            // The selected aircraft gets its flown route in orange plus its
                            // planned waypoints; these are new markers, and the next tick's Clear
                            // removes them.
                            addFlownRoute(marker.AviationObject, true);
                            addPlanedRoute(marker.AviationObject, true);
                        }
                        else if (checkBoxShowAllRoutes.IsChecked == true)
                        {
                            if (marker.Selected)
                            {
                                marker.Selected = false;
                            }
                            // With show-all-routes checked, unselected aircraft get only their
                            // flown route, coloured by state, and no waypoints.
                            addFlownRoute(marker.AviationObject, false);
                        }
                        else
                        {
                            if (marker.Selected)
                            {
                                marker.Selected = false;
                            }
                        }
                    }
                }

                if (checkBoxCenterOnUser.IsChecked == true)
                {
                    // Recentres on the user's current latitude and longitude each tick, so the
                    // view follows the user aircraft while this is checked.
                    gmapLiveTraffic.Position = new PointLatLng(TCC.SimConnectController.UserPosition.CurrentUserPosition.Latitude, TCC.SimConnectController.UserPosition.CurrentUserPosition.Longitude);
                }

                if (checkBoxCenterDrawSectorGrid.IsChecked == true)
                {
                    //https://en.wikipedia.org/wiki/Zone_(aviation)
                    double latdif = 360.0 / 512.0;
                    // Each step is 360/512 = 0.703125 degrees, so starting at -90 and stopping
                    // below 90 draws 180 / 0.703125 = 256 horizontal lines, each from longitude
                    // -180 to 180. The step is exact in binary, so the sum does not drift.
                    for (double y = -90; y < 90; y += latdif)
                    {
                        GMap.NET.WindowsPresentation.GMapRoute gMapRoute = new GMap.NET.WindowsPresentation.GMapRoute(new List<PointLatLng>
                        {
                            new PointLatLng
                            {
                                Lat = y,
                                Lng = -180,
                            },
                            new PointLatLng
                            {
                                Lat = y,
                                Lng = 180,
                            },
                        })
                        {
                            // Each grid line is a GMapRoute with a 2-pixel black Path stroke,
                            // added to the same marker collection, so the next Clear removes it
                            // and it is drawn again while the box stays checked.
                            Shape = new Path
                            {
                                Stroke = new SolidColorBrush(Colors.Black),
                                StrokeThickness = 2,
                            }
                        };

                        gmapLiveTraffic.Markers.Add(gMapRoute);
                    }

                    // Each step is 360/384 = 0.9375 degrees, so x from -180 up to but not
                    // including 180 gives 384 vertical lines, each from latitude -90 to 90.
                    double lngdif = 360.0 / 384.0;
                    for (double x = -180; x < 180; x += lngdif)
                    {
                        GMap.NET.WindowsPresentation.GMapRoute gMapRoute = new GMap.NET.WindowsPresentation.GMapRoute(new List<PointLatLng>
                        {
                            new PointLatLng
                            {
                                Lat = -90,
                                Lng = x,
                            },
                            new PointLatLng
                            {
                                Lat = 90,
                                Lng = x,
                            },
                        })
                        {
                            Shape = new Path
                            {
                                Stroke = new SolidColorBrush(Colors.Black),
                                StrokeThickness = 2,
                            }
                        };

                        gmapLiveTraffic.Markers.Add(gMapRoute);
                    }
                }

                // Forces a layout pass so the markers and routes added in this rebuild are
                // measured and arranged at once.
                gmapLiveTraffic.UpdateLayout();
            }
            catch (Exception e)
            {
                // Any exception ends this rebuild early and is only written to the console;
                // execution then reaches the flag reset, so the next tick can run.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            mapUpdateInProgress = false;
        }

        /// <summary>
        /// Hover handlers used while the info boxes are hidden: entering an aircraft icon shows its
        /// info box, and leaving hides it again.
        /// </summary>
        private void AircraftIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as AircraftIcon).borderInfo.Visibility = Visibility.Visible;
        }

        private void AircraftIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as AircraftIcon).borderInfo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Inserts the user aircraft on map.
        /// </summary>
        /// <param name="location">The location.</param>
        public void insertUserAircraftOnMap(UserPostionInformation location)
        {
            // The marker sits at the user's latitude and longitude, and the UserIcon receives the
            // whole position record.
            GMap.NET.WindowsPresentation.GMapMarker marker = new GMap.NET.WindowsPresentation.GMapMarker(new GMap.NET.PointLatLng(location.Latitude, location.Longitude));
            marker.Shape = new UserIcon(location);
            gmapLiveTraffic.Markers.Add(marker);
        }

        private void insertAirportOnMap(QUAVELIN_Airport airport)
        {
            // Each airport marker is placed at the airport location, and left-clicking its
            // AirportIcon opens the airport details panel.
            GMap.NET.WindowsPresentation.GMapMarker marker = new GMap.NET.WindowsPresentation.GMapMarker(new GMap.NET.PointLatLng(airport.Location.getLAT(), airport.Location.getLON()));
            marker.Shape = new AirportIcon(airport);
            marker.Shape.MouseLeftButtonDown += AirportIconSelected;
            gmapLiveTraffic.Markers.Add(marker);
        }

        /// <summary>
        /// Adds the flown route.
        /// </summary>
        /// <param name="aiaircraft">The aiaircraft.</param>
        /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
        private void addFlownRoute(QUAVELIN_AISimObject_Aviation aiaircraft, bool isSelected)
        {
            // Flown route colours, checked in this order: selected gives orange (235, 125, 17),
            // taxiing or in position and hold gives blue, otherwise on the ground gives dark grey,
            // and yellow in the air.
            var routeBrush = new SolidColorBrush(Colors.Yellow);
            // The route polyline follows the recorded Positions in their stored order, converted
            // to latitude/longitude points.
            List<PointLatLng> points = new List<PointLatLng>();
            foreach (Utilities.General.GeoPoint p in aiaircraft.AISimObject.Positions)
            {
                points.Add(new PointLatLng(p.getLAT(), p.getLON()));
            }

            if (isSelected)
            {
                routeBrush = new SolidColorBrush(Color.FromRgb(235, 125, 17));
            }
            else if (aiaircraft.AISimObject.AI_TRAFFIC_STATE == Connector.AITraffic.AI_TRAFFIC_STATE.ONGOING_TAXI || aiaircraft.AISimObject.AI_TRAFFIC_STATE == Connector.AITraffic.AI_TRAFFIC_STATE.IN_POSITION_AND_HOLD)
            {
                routeBrush = new SolidColorBrush(Colors.Blue);
            }
            else if (!aiaircraft.AISimObject.IsAirborn)
            {
                routeBrush = new SolidColorBrush(Colors.DarkGray);
            }

            // A GMapRoute draws the point list as a 2-pixel path in the chosen colour; like other
            // markers, it lasts only until the next Clear.
            GMap.NET.WindowsPresentation.GMapRoute route = new GMap.NET.WindowsPresentation.GMapRoute(points)
            {
                Shape = new Path
                {
                    Stroke = routeBrush,
                    StrokeThickness = 2,
                }
            };

            gmapLiveTraffic.Markers.Add(route);
        }

        /// <summary>
        /// Adds the planed route.
        /// </summary>
        /// <param name="aiaircraft">The aiaircraft.</param>
        /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
        private void addPlanedRoute(QUAVELIN_AISimObject_Aviation aiaircraft, bool isSelected)
        {
            // Aircraft without a current leg get no waypoint markers; an exception while walking
            // the route is swallowed, and the waypoints already added remain.
            if (aiaircraft.CurrentLeg == null)
            {
                return;
            }

            try
            {
                foreach (Common.Aviation.ATC.ATC_WAYPOINT waypoint in aiaircraft.CurrentLeg.Leg.Route.Waypoints)
                {
                    // Each waypoint becomes a 5 by 5 ellipse with a red outline at the waypoint's
                    // location.
                    gmapLiveTraffic.Markers.Add(new GMap.NET.WindowsPresentation.GMapMarker(new PointLatLng(waypoint.Location.getLAT(), waypoint.Location.getLON()))
                    {
                        Shape = new Ellipse
                        {
                            Stroke = new SolidColorBrush(Colors.Red),
                            Height = 5,
                            Width = 5,
                        }
                    });
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Draws a ground vehicle's recorded positions as a dark grey line of 2-pixel thickness, in
        /// the same way as addFlownRoute.
        /// </summary>
        private void addDrivenRoute(QUAVELIN_AIGroundVehicle aivehicle, bool isSelected)
        {
            var routeBrush = new SolidColorBrush(Colors.Yellow);
            List<PointLatLng> points = new List<PointLatLng>();
            foreach (Utilities.General.GeoPoint p in aivehicle.AISimObject.Positions)
            {
                points.Add(new PointLatLng(p.getLAT(), p.getLON()));
            }


            routeBrush = new SolidColorBrush(Colors.DarkGray);

            GMap.NET.WindowsPresentation.GMapRoute route = new GMap.NET.WindowsPresentation.GMapRoute(points)
            {
                Shape = new Path
                {
                    Stroke = routeBrush,
                    StrokeThickness = 2,
                }
            };

            gmapLiveTraffic.Markers.Add(route);
        }

        /// <summary>
        /// Called when [AI icon right clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event arguments.</param>
        private void FollowAIIcon(object sender, MouseButtonEventArgs e)
        {
            // The sender is the icon shape the handler was attached to in updateMap; aircraft and
            // car icons each pass their simulator object to the controller's ObserveObject, and
            // any other sender is ignored.
            if (sender is AircraftIcon)
            {
                TCC.ObserveObject((sender as AircraftIcon).AIAircraft.AISimObject);
            }
            else if (sender is CarIcon)
            {
                TCC.ObserveObject((sender as CarIcon).AICar.AISimObject);
            }
        }

        /// <summary>
        /// Called when [AI icon was left clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event arguments.</param>
        private void AIIconSelected(object sender, MouseButtonEventArgs e)
        {
            // Setting NaN as the width restores automatic sizing, and a margin of 5 makes the
            // aviation details panel visible again.
            if (sender is AircraftIcon)
            {
                borderDetailAviationInformation.Visibility = Visibility.Visible;
                borderDetailAviationInformation.Width = double.NaN;
                borderDetailAviationInformation.Margin = new Thickness(5);

                // Setting DataContext to null first forces the bindings to refresh even when the
                // same aircraft is clicked again; updateMap then draws the new selection's routes
                // at once.
                stackPanelSelectedAIAviationObject.DataContext = null;
                stackPanelSelectedAIAviationObject.DataContext = (sender as AircraftIcon).AIAircraft;

                updateMap();
            }
            else if (sender is CarIcon)
            {
                // Clicking a vehicle closes the aviation panel and clears the aircraft selection,
                // so the orange route disappears on the next rebuild.
                borderDetailAviationInformation.Visibility = Visibility.Collapsed;
                borderDetailAviationInformation.Width = 0;
                borderDetailAviationInformation.Margin = new Thickness(0);

                stackPanelSelectedAIAviationObject.DataContext = null;
            }
        }

        /// <summary>
        /// Called when [airport icon was left clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event arguments.</param>
        private void AirportIconSelected(object sender, MouseButtonEventArgs e)
        {
            if (sender is AirportIcon)
            {
                // Opens the airport details panel at automatic width with a margin of 5;
                // OnAirportInfoCloseClick collapses it again.
                borderDetailAirportInformation.Visibility = Visibility.Visible;
                borderDetailAirportInformation.Width = double.NaN;
                borderDetailAirportInformation.Margin = new Thickness(5);

                // The DataContext is reset to null before the airport is assigned, so the details
                // refresh even when the same airport is clicked twice.
                stackPanelSelectedAirportObject.DataContext = null;
                stackPanelSelectedAirportObject.DataContext = (sender as AirportIcon).Airport;
            }
        }



        /// <summary>
        /// Updates the icon.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <param name="uri">The URI.</param>
        private static void UpdateIcon(AircraftIcon icon, Uri uri)
        {
            // UriSource has to be set between BeginInit and EndInit for BitmapImage to load from
            // it, and the loaded bitmap then replaces the icon's image source.
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.UriSource = uri;
            bmi.EndInit();

            icon.Image.Source = bmi;
        }

        /// <summary>
        /// The controller supplies the connector, the traffic manager and ObserveObject; every
        /// rebuild and click handler reads it, and the constructor assigns it first.
        /// </summary>
        internal GaltaRa.TrafficController.Controller.TCController TCC { get; set; }
    }
}
