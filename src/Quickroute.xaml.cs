/*
 * Runs the route settings window and its two ways of producing route endpoints. On opening, stored
 * values in Globals are copied into the controls, and each change handler writes its new selection
 * back to Globals, where QuickRoute_Enable reads Route_searches_type. Endpoints come either from
 * two address texts, each geocoded through an HTTP GET whose JSON answer supplies the first
 * feature's coordinates, or from four typed coordinates. Both paths build WGS84 points in
 * origin-then-destination order, draw them on the map overlay and pass the list to a new
 * QuickRoute_Enable's LoadResults.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GarviNo
{
    /// <summary>
    /// Interaction logic for Quickroute.xaml
    /// </summary>
    public partial class QuickRoute : ProWindow
    {

        /// <summary>
        /// Captured once when the window is created; overlays and zoom go to this view even if
        /// another map view becomes active later.
        /// </summary>
        private MapView mapView = MapView.Active;
        private rootclass rootclass;
        /// <summary>
        /// Last pair built by GetPointFromXYAsync; each call replaces it with a new list.
        /// </summary>
        private List<MapPoint> routePoint;
        public QuickRoute()
        {
            InitializeComponent();
            routePoint = new List<MapPoint>();

            // DateTimeOffset.Parse throws if the stored departure time is not parseable in the
            // current culture. A stored offset is kept as wall-clock time, not moved to local time.
            datetimepicker.Value = DateTimeOffset.Parse(Globals.Route_depature_departure_time).DateTime;
            this.rootclass = new rootclass();

            // The system time zones become the window's DataContext. Index 45 is only a starting
            // selection; the loop further down replaces it when the stored zone's DisplayName is
            // found.
            ReadOnlyCollection<TimeZoneInfo> timeZoneCollection = TimeZoneInfo.GetSystemTimeZones();
            DataContext = timeZoneCollection;
            timeZoneCombo.SelectedIndex = 45;
            
            // Item text is normalized the same way the change handler stores it, so "Public
            // Transport" becomes "public_transport" and matches a stored "public_transport".
            foreach (System.Windows.Controls.ComboBoxItem comboBoxItem in type.Items)
            {
                string transportation_type = comboBoxItem.Content.ToString();
                if (transportation_type.Replace(" ", "_").ToLower() == Globals.Route_depature_transportation_type)
                {
                    type.SelectedValue = comboBoxItem;
                    break;
                }
            }

            // Compared verbatim, because SearchType_SelectionChanged stores the item text
            // unchanged.
            foreach (System.Windows.Controls.ComboBoxItem comboBoxItem in SearchType.Items)
            {
                string SearchLocationType = comboBoxItem.Content.ToString();
                if (SearchLocationType == Globals.Route_searches_type)
                {
                    SearchType.SelectedValue = comboBoxItem;
                    break;
                }
            }

            for (int i = 0; i < timeZoneCollection.Count; i++)
            {
                // A null stored zone keeps the starting index; otherwise the first DisplayName
                // match is selected.
                if(Globals.Route_depature_time_zone != null && timeZoneCollection[i].DisplayName == Globals.Route_depature_time_zone.DisplayName)
                {
                    timeZoneCombo.SelectedIndex = i;
                    break;
                }
                
            }
            // Only the origin coordinates and the destination address are restored here; slat,
            // slng and Searches are not filled.
            lat.Text = Globals.Route_lat;
            lng.Text = Globals.Route_lng;
            SearchText.Text = Globals.Route_address;
        }

        private void UpDownBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DateTime timeValue = datetimepicker.Value.GetValueOrDefault();
            // A year of 1 means the picker holds DateTime.MinValue or was cleared. In that case
            // the stored departure time is restored instead of saved.
            if (timeValue.Year.ToString() == "1")
            {
                datetimepicker.Value = DateTimeOffset.Parse(Globals.Route_depature_departure_time).DateTime;
            }
            // Saved as text in the current culture, the form that the constructor and the branch
            // above read back with DateTimeOffset.Parse.
            Globals.Route_depature_departure_time = datetimepicker.Value.ToString();
        }

        private void Transpotation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Content that is not a string yields null and falls back to the stored type. The
            // result is lowercased, so "Public Transport" is saved as "public_transport".
            string transportation_type = (e.AddedItems[0] as System.Windows.Controls.ComboBoxItem).Content as string;
            if(transportation_type == null)
            {
                transportation_type = Globals.Route_depature_transportation_type;
            }
            
            if(transportation_type == "Public Transport")
            {
                transportation_type = "public_transport";
            }
            Globals.Route_depature_transportation_type = transportation_type.ToLower();
        }

        private void SearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same fallback as the transport handler, but the text is stored as is, since
            // QuickRoute_Enable compares it against "Leaving" exactly.
            string searchType = (e.AddedItems[0] as System.Windows.Controls.ComboBoxItem).Content as string;
            if (searchType == null)
            {
                searchType = Globals.Route_searches_type;
            }
            Globals.Route_searches_type = searchType;
        }

        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void TimeZoneCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string drx = ((TimeZoneInfo)timeZoneCombo.SelectedValue).DisplayName;
            // Stores the TimeZoneInfo object itself; the constructor later finds it again by
            // DisplayName.
            Globals.Route_depature_time_zone = (TimeZoneInfo)timeZoneCombo.SelectedValue;
        }

        private async void QuickGeocoding(object sender, RoutedEventArgs e)
        {
            string location = SearchText.Text;
            string searches = Searches.Text;
            // Both addresses must be non-empty and different. The returned list is not used, so
            // the visible result is the two overlay points that GetRoutePoint draws.
            if (searches != location && searches != null && location != null && searches != "" && location != "")
            {
                try
                {
                    await GetPointFromAddress(searches, location);
                }
                catch (Exception ex)
                {
                    string error_title = @"Search Error";
                    Trace.WriteLine(String.Format(@"{0}: {1}", error_title, ex.ToString()));
                    DialogManager.ShowMessageBox(error_title, ex.ToString(), MessageBoxButton.OK, MessageBoxImage.Question);
                }
            }
            else
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Please enter a valid address");
            }
        }

        /// <summary>
        /// The origin text is geocoded first and the destination second, which gives the order
        /// LoadResults depends on. A failure in either lookup shows a dialog whose body is the
        /// destination text, then null is returned instead of an exception.
        /// </summary>
        private async Task<List<MapPoint>> GetPointFromAddress(string searches, string location)
        {
            List<MapPoint> mapPointList = new List<MapPoint>();
            
            try
            {
               
                MapPoint SearchPoint = await GetRoutePoint(searches);
                
                MapPoint LocationPoint = await GetRoutePoint(location);
                
                mapPointList = new List<MapPoint>() { SearchPoint, LocationPoint };
                return mapPointList;
            }
            catch (Exception ex1)
            {
                string error_title = @"Search Error";
                Trace.WriteLine(String.Format(@"{0}: {1}", error_title, ex1.ToString()));
                DialogManager.ShowMessageBox(error_title, location, MessageBoxButton.OK, MessageBoxImage.Question);
            }
            return null;
        }

        private async Task<MapPoint> GetRoutePoint(string Location)
        {
            MapPoint mp = null;
            // Runs on QueuedTask, where ArcGIS Pro performs geometry and overlay calls. The text
            // is URL-encoded before it is appended, so "Main St 5" becomes "Main+St+5". Only the
            // first feature is read, with coordinate 0 as longitude and 1 as latitude; an answer
            // with no features throws, and the caller catches it.
            await QueuedTask.Run(() =>
            {
                SpatialReference spatialReference = SpatialReferenceBuilder.CreateSpatialReference(4326);
                string api = Globals.GeocodingUrl + HttpUtility.UrlEncode(Location);
                QTParseRequest qtParseRequest = new QTParseRequest();
                GGeocodingFeatureClass gGeocodingFeatureClass = JsonConvert.DeserializeObject<GGeocodingFeatureClass>(qtParseRequest.ParseHttpGetRequest(api));

                var lng = gGeocodingFeatureClass.features[0].geometry.coordinates[0];
                var lat = gGeocodingFeatureClass.features[0].geometry.coordinates[1];
                mp = MapPointBuilder.CreateMapPoint(lng, lat, spatialReference);
                GeocodeUtils.UpdateMapOverlay(mp, mapView);
            });
            return mp;
        }
        private async void gotoPoint(object sender, RoutedEventArgs e)
        {
            await GetPointFromXYAsync();
        }

        public async Task<List<MapPoint>> GetPointFromXYAsync()
        {
            double fromLongitude;
            double fromLatitude;
            double toLongitude;
            double toLatitude;
            routePoint = new List<MapPoint>();

            try
            {
                fromLatitude = Convert.ToDouble(lat.Text);
                fromLongitude = Convert.ToDouble(lng.Text);
                toLatitude = Convert.ToDouble(slat.Text);
                toLongitude = Convert.ToDouble(slng.Text);

                return await QueuedTask.Run(() =>
                {
                    SpatialReference spatialReference = SpatialReferenceBuilder.CreateSpatialReference(4326);
                    // CreateMapPoint takes X then Y, so longitude is passed before latitude.
                    MapPoint mp = MapPointBuilder.CreateMapPoint(fromLongitude, fromLatitude, spatialReference); // source Location
                    MapPoint smp = MapPointBuilder.CreateMapPoint(toLongitude, toLatitude, spatialReference); //destination location

                    GeocodeUtils.UpdateMapOverlay(smp, mapView);
                    GeocodeUtils.UpdateMapOverlay(mp, mapView);
                    // The origin is placed first: LoadResults labels index 0 as "source".
                    routePoint = new List<MapPoint>() { mp, smp };
                    // Zooms to the origin's extent, which for a single point is just that
                    // location.
                    Envelope envelope = mp.Extent;
                    mapView.ZoomTo(envelope, null, false);
                    return routePoint;

                });
            }
            catch (Exception ex)
            {
                string error_title = @"Search Error";
                Trace.WriteLine(String.Format(@"{0}: {1}", error_title, ex.ToString()));
                DialogManager.ShowMessageBox(error_title, ex.ToString(), MessageBoxButton.OK, MessageBoxImage.Question);
                return null;
            }
        }
        private void Slat_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Slng_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Searches_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private async void LoadGeocodingResults(object sender, RoutedEventArgs e)
        {
            string location = SearchText.Text;
            string searches = Searches.Text;
            
            // The placeholder texts "Where from?" and "Where to?" count as empty input; unlike
            // QuickGeocoding, identical origin and destination texts are allowed.
            if (searches != "" && location != "" && searches != "Where from?" && location != "Where to?")
            {
                try
                {
                    // A null point list from a failed geocode is passed on to LoadResults, which
                    // throws, and this catch shows the error.
                    await QueuedTask.Run(async () =>
                    {
                        // A new tool instance for each request means no clicked points carry over;
                        // its constructor still shows the key message when credentials are
                        // missing.
                        QuickRoute_Enable _quickRouteEnable = new QuickRoute_Enable();
                        var routePoint = await this.GetPointFromAddress(searches, location);
                        _quickRouteEnable.LoadResults(routePoint);

                    });
                }
                catch (Exception ex)
                {
                    string error_title = @"Search Error";
                    Trace.WriteLine(String.Format(@"{0}: {1}", error_title, ex.ToString()));
                    DialogManager.ShowMessageBox(error_title, ex.ToString(), MessageBoxButton.OK, MessageBoxImage.Question);
                }
            }
            else
            {
                // Shown with an empty body when either field is empty or still holds its
                // placeholder.
                DialogManager.ShowMessageBox("Search Error", "", MessageBoxButton.OK, MessageBoxImage.Question);
            }
        }
        private async void LoadXYResults(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the coordinates cannot be parsed, GetPointFromXYAsync shows its own dialog
                // and returns null. LoadResults then throws on the null list, so this catch shows
                // a second dialog.
                QuickRoute_Enable _quickRouteEnable = new QuickRoute_Enable();
                List<MapPoint> mapPointList = await this.GetPointFromXYAsync();

                _quickRouteEnable.LoadResults(mapPointList);
            }
            catch (Exception ex)
            {
                string error_title = @"Search Error";
                Trace.WriteLine(String.Format(@"{0}: {1}", error_title, ex.ToString()));
                DialogManager.ShowMessageBox(error_title, ex.ToString(), MessageBoxButton.OK, MessageBoxImage.Question);
            }
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
