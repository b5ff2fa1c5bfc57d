/*
 * Drives GarviNo_QuickTimeMapTool with sketched points and the GarviNo_ShowToolbox button against
 * the API replacement. A click in degrees or in Web Mercator adds one polygon centred on the
 * point. The chosen departure zone and time survive repeated clicks, and an unreadable time still
 * gives an area. A point the service rejects shows its message and adds no layer, and the toolbox
 * is added only when there is an API key.
 */
using System;
using System.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.GeoProcessing;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarviNo.Tests
{
    public class ToolTests
    {
        private static void AssertAreaAround(FeatureLayer layer, double lng, double lat)
        {
            JToken shell = layer.Features.Single()["geometry"]["coordinates"][0];
            // The average of the shell's vertices serves as its centre; precision 2 compares both
            // sides rounded to two decimals.
            Assert.Equal(lng, shell.Average(p => (double)p[0]), 2);
            Assert.Equal(lat, shell.Average(p => (double)p[1]), 2);
        }

        private static void Sketch(double x, double y, int wkid)
        {
            FrameworkApplication.Sketch("GarviNo_QuickTimeMapTool", MapPointBuilder.CreateMapPoint(x, y, SpatialReferenceBuilder.CreateSpatialReference(wkid))).Wait();
        }

        [Fact]
        public void TimeMapClickInDegreesOrWebMercatorGivesAnAreaAroundThePoint()
        {
            AddIn.Start("key");
            FeatureLayer degrees = AddIn.NewLayers(() => Sketch(-0.1281, 51.508, 4326)).Single();
            Assert.Equal("Polygon", (string)degrees.Features[0]["geometry"]["type"]);
            AssertAreaAround(degrees, -0.1281, 51.508);
            // The same point in Web Mercator metres: x = 6378137 × (−0.1281° in radians) ≈
            // −14259.9.
            AssertAreaAround(AddIn.NewLayers(() => Sketch(-14259.9, 6711542.5, 3857)).Single(), -0.1281, 51.508);
        }

        [Fact]
        public void TimeMapClicksKeepTheDepartureTimeInTheChosenZoneOrTakeNow()
        {
            AddIn.Start("key");
            DateTime nine = new DateTime(2026, 12, 14, 9, 0, 0);
            // This offset is never the local one on that day, so a time read in the local zone
            // would not match.
            TimeSpan offset = TimeSpan.FromHours(TimeZoneInfo.Local.GetUtcOffset(nine) == TimeSpan.FromHours(5) ? 2 : 5);
            Globals.depature_time_zone = TimeZoneInfo.CreateCustomTimeZone("GarviNo test", offset, "GarviNo test", "GarviNo test");
            Globals.depature_departure_time = nine.ToString();
            Sketch(-0.1281, 51.508, 4326);
            Sketch(-0.1281, 51.508, 4326);
            // After two clicks the stored time still stands for nine o'clock at the chosen offset.
            Assert.Equal(new DateTimeOffset(nine, offset).ToString("o"), DateTimeOffset.Parse(Globals.depature_departure_time).ToString("o"));

            Globals.depature_departure_time = "0000-00-00";
            AssertAreaAround(AddIn.NewLayers(() => Sketch(-0.1281, 51.508, 4326)).Single(), -0.1281, 51.508);
            Globals.depature_departure_time = DateTime.UtcNow.ToString();
        }

        [Fact]
        public void TimeMapClickTheServiceRejectsShowsItsMessageAndAddsNoLayer()
        {
            AddIn.Start("key");
            string messages = null;
            // x 30,000,000 lies past Web Mercator's 20,037,508 m edge, at about 269° of longitude,
            // which the service rejects.
            Assert.Empty(AddIn.NewLayers(() => messages = AddIn.Messages(() => Sketch(30000000, 0, 3857))));
            Assert.Contains("is not a valid location", messages);
        }

        [Fact]
        public void ToolboxIsAddedAndSelectedWithKeysAndOnlyTheKeyMessageShownWithout()
        {
            AddIn.Start("");
            Assert.Contains("API key", AddIn.Messages(() => FrameworkApplication.Click("GarviNo_ShowToolbox")));
            Assert.Empty(Project.Current.GetItems<GeoprocessingProjectItem>());

            AddIn.Start("key");
            FrameworkApplication.Click("GarviNo_ShowToolbox");
            Assert.Equal("GarviNo.tbx", Project.Current.GetItems<GeoprocessingProjectItem>().Single().Name);
            Assert.Equal("GarviNo.tbx", Project.GetCatalogPane(true).SelectedItem.Name);
            Assert.Equal("GP", Project.GetCatalogPane(true).SelectedContainer.Path);
        }
    }
}
