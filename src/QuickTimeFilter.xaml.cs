/*
 * A window that shows the time-filter options held in QTFilterGlobals and writes each change back
 * there as it is made. The constructor fills the controls from the stored values, including the
 * last origin typed. LoadXYResults builds a location list with the origin first, under the id
 * "pointObject", followed by one entry per destination line. It passes that list, together with
 * the destination ids, to QTJsonRequest.CreateFilterJsonRequest, asking for the fenvivo and
 * distance properties and a Point result.
 */
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Internal.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarviNo
{
    /// <summary>
    /// Interaction logic for QuickTimeFilter.xaml: the filter options, and a point layer of the
    /// named destinations that can and cannot be reached from the origin.
    /// </summary>
    public partial class QuickTimeFilter : ProWindow
    {
        public QuickTimeFilter()
        {
            InitializeComponent();
            datetimepicker.Value = DateTimeOffset.Parse(QTFilterGlobals.ArrivalTime).DateTime;

            ReadOnlyCollection<TimeZoneInfo> timeZoneCollection = TimeZoneInfo.GetSystemTimeZones();
            DataContext = timeZoneCollection;
            timeZoneCombo.SelectedItem = timeZoneCollection.FirstOrDefault(zone => zone.Id == QTFilterGlobals.Time_zone.Id);
            type.SelectedItem = type.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string)item.Tag == QTFilterGlobals.Transportation_type);
            SearchType.SelectedItem = SearchType.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string)item.Content == QTFilterGlobals.Searches_type);
            // Journey-time items are matched on their displayed text, which is what is stored in
            // QTFilterGlobals.journeyTime; the number in their Tag is read by the handler below.
            journeyTime.SelectedItem = journeyTime.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string)item.Content == QTFilterGlobals.journeyTime);
            lat.Text = QTFilterGlobals.Lat;
            lng.Text = QTFilterGlobals.Lng;
        }

        private void UpDownBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (datetimepicker.Value != null)
            {
                QTFilterGlobals.ArrivalTime = datetimepicker.Value.ToString();
            }
        }

        private void Transpotation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QTFilterGlobals.Transportation_type = (string)((ComboBoxItem)type.SelectedItem).Tag;
        }

        private void SearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QTFilterGlobals.Searches_type = (string)((ComboBoxItem)SearchType.SelectedItem).Content;
        }

        private void TimeZoneCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QTFilterGlobals.Time_zone = (TimeZoneInfo)timeZoneCombo.SelectedValue;
        }

        private void JourneyTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)journeyTime.SelectedItem;
            QTFilterGlobals.journeyTime = (string)item.Content;
            // The item's Tag must hold an integer, or Convert.ToInt32 throws here; Fenvivo and
            // journeyTime always change together, on the same selection.
            QTFilterGlobals.Fenvivo = Convert.ToInt32(item.Tag);
        }

        private void LoadXYResults(object sender, RoutedEventArgs e)
        {
            try
            {
                // The origin is stored before it is parsed, so the same text reappears the next
                // time the window opens, even if parsing fails.
                QTFilterGlobals.Lat = lat.Text;
                QTFilterGlobals.Lng = lng.Text;
                rootclass rootclass = new rootclass();
                rootclass.locations = new List<Locations>();
                rootclass.locations.Add(new Locations() { id = "pointObject", coords = new latLong() { lat = Convert.ToDouble(lat.Text), lng = Convert.ToDouble(lng.Text) } });
                List<string> arrivalLocation = new List<string>();
                // Takes one destination per line; splitting on both '\r' and '\n' and dropping
                // empty entries handles both CRLF line endings and blank lines.
                foreach (string line in destinations.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each line reads "id, lat, lng": for example, "Museum, 51.5194, -0.1270"
                    // gives the id "Museum" at lat 51.5194, lng -0.1270. A line with fewer than
                    // three fields throws, and the error is shown below.
                    string[] destination = line.Split(',');
                    rootclass.locations.Add(new Locations() { id = destination[0].Trim(), coords = new latLong() { lat = Convert.ToDouble(destination[1]), lng = Convert.ToDouble(destination[2]) } });
                    // arrivalLocation holds only the destination ids, without "pointObject", in
                    // the order they were typed.
                    arrivalLocation.Add(destination[0].Trim());
                }
                new QTJsonRequest().CreateFilterJsonRequest(rootclass, arrivalLocation, new string[] { "fenvivo", "distance" }, "Point");
            }
            catch (Exception ex)
            {
                DialogManager.ShowMessageBox("Search Error", ex.Message, MessageBoxButton.OK, MessageBoxImage.Question);
            }
        }
    }
}
