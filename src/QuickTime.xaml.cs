/*
 * A window that shows the time-map options held in Globals and writes each change back there as
 * soon as it is made. The constructor preselects each control from the current Globals values, and
 * the change handlers store the user's new choice. LoadXYResults parses the journey-time list and
 * the typed point, updates the journey times and the time limit in Globals, and hands the point to
 * QTJsonRequest.CreateJsonRequest.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Framework;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarviNo
{
    /// <summary>
    /// Interaction logic for QuickTime.xaml: the time-map options, and one area layer per journey
    /// time around a point typed as latitude and longitude.
    /// </summary>
    public partial class QuickTime : ProWindow
    {
        public QuickTime()
        {
            InitializeComponent();
            // The departure time is kept as a string in Globals, and the handler below writes it
            // back with ToString, so it is parsed again here.
            datetimepicker.Value = DateTimeOffset.Parse(Globals.depature_departure_time).DateTime;

            ReadOnlyCollection<TimeZoneInfo> timeZoneCollection = TimeZoneInfo.GetSystemTimeZones();
            DataContext = timeZoneCollection;
            // Zones are matched by Id against the system list; if no zone matches, nothing is
            // selected.
            timeZoneCombo.SelectedItem = timeZoneCollection.FirstOrDefault(zone => zone.Id == Globals.depature_time_zone.Id);
            // Transport items keep their stored value in Tag, while search-type items are matched
            // on the text they display.
            type.SelectedItem = type.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string)item.Tag == Globals.depature_transportation_type);
            SearchType.SelectedItem = SearchType.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string)item.Content == Globals.searches_type);
            journeyTimes.Text = string.Join(",", Globals.journeyTime);
        }

        private void UpDownBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (datetimepicker.Value != null)
            {
                Globals.depature_departure_time = datetimepicker.Value.ToString();
            }
        }

        private void Transpotation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Globals.depature_transportation_type = (string)((ComboBoxItem)type.SelectedItem).Tag;
        }

        private void SearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Globals.searches_type = (string)((ComboBoxItem)SearchType.SelectedItem).Content;
        }

        private void TimeZoneCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Globals.depature_time_zone = (TimeZoneInfo)timeZoneCombo.SelectedValue;
        }

        private async void LoadXYResults(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first journey time is also the limit the time-map tool sends.
                Globals.journeyTime = journeyTimes.Text.Split(',').Select(minutes => Convert.ToInt32(minutes.Trim())).ToList();
                // For example, "15, 30" gives journeyTime [15, 30] and a limit of 900 seconds; an
                // empty or non-numeric entry throws a FormatException, which is shown by the
                // handler below.
                Globals.depature_fenvivo = Globals.journeyTime[0] * 60;
                double latitude = Convert.ToDouble(lat.Text);
                double longitude = Convert.ToDouble(lng.Text);
                // Longitude goes in as X and latitude as Y, in WGS84.
                MapPoint point = await QueuedTask.Run(() => MapPointBuilder.CreateMapPoint(longitude, latitude, SpatialReferenceBuilder.CreateSpatialReference(4326)));
                new QTJsonRequest().CreateJsonRequest(point);
            }
            catch (Exception ex)
            {
                // Any parse or request error ends in this message box; nothing is rethrown from
                // the async void handler.
                DialogManager.ShowMessageBox("Search Error", ex.Message, MessageBoxButton.OK, MessageBoxImage.Question);
            }
        }
    }
}
