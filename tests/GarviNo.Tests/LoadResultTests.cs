/*
 * Feeds hand-written time-map replies to QTLoadResult.LoadResults and checks the layer it adds.
 * One reply gives one feature whose polygons keep each shape's shell and holes in order, with a
 * red simple fill. A reply without shapes shows a message and adds no layer.
 */
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarviNo.Tests
{
    public class LoadResultTests
    {
        private static string Ring(double lng, double lat, double size)
        {
            // A closed triangle of four points; Ring(0, 0, 1) gives lat/lng (0,0), (1,0), (0,1)
            // and (0,0) again.
            return new JArray(new[] { 0, 1, 2, 0 }.Select(i => new JObject { ["lat"] = lat + (i == 1 ? size : 0), ["lng"] = lng + (i == 2 ? size : 0) })).ToString();
        }

        [Fact]
        public void EachShapeIsAPolygonWithAllItsHolesInRed()
        {
            string reply = "{'results':[{'shapes':[{'shell':" + Ring(0, 0, 1) + ",'holes':[" + Ring(0.1, 0.1, 0.1) + "," + Ring(0.5, 0.5, 0.1) + "]},"
                + "{'shell':" + Ring(5, 5, 1) + ",'holes':[" + Ring(5.1, 5.1, 0.1) + "]}]}]}";
            FeatureLayer layer = AddIn.NewLayers(() => new QTLoadResult().LoadResults(reply, "Leaving_15")).Single();

            JToken polygons = layer.Features.Single()["geometry"]["coordinates"];
            // Rings per shape are the shell plus its holes: 1 + 2, then 1 + 1.
            Assert.Equal(new[] { 3, 2 }, polygons.Select(p => p.Count()));
            // First point of the second shape's shell, then of the first shape's second hole,
            // which shows that holes keep their order.
            Assert.Equal(new[] { 5.0, 5.0 }, polygons[1][0][0].Values<double>());
            Assert.Equal(new[] { 0.5, 0.5 }, polygons[0][2][0].Values<double>());
            CIMRGBColor fill = (CIMRGBColor)((CIMSimpleRenderer)layer.GetRenderer()).Symbol.Symbol.Color;
            Assert.Equal(new[] { 255.0, 0, 0 }, new[] { fill.R, fill.G, fill.B });
        }

        [Fact]
        public void NoShapesShowsNoResultFoundAndAddsNoLayer()
        {
            string messages = null;
            Assert.Empty(AddIn.NewLayers(() => messages = AddIn.Messages(() => new QTLoadResult().LoadResults("{'results':[{'shapes':[]}]}", "Leaving_15"))));
            Assert.Contains("No result found", messages);
        }
    }
}
