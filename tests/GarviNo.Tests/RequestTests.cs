/*
 * Sends requests built by Walk through QTParseRequest to the API replacement and loads the replies
 * with QTLoadResult. Every request adds to Globals.NoOfQueries, even one the service rejects. A
 * rejected request returns an empty string and the service's message is shown. A time filter gives
 * one point layer that marks the near place reachable and the far one not, and a route gives one
 * line feature rendered by mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarviNo.Tests
{
    public class RequestTests
    {
        /// <summary>A walk from Trafalgar Square, as the filter and route requests build it.</summary>
        private static rootclass Walk(string from, params string[] to)
        {
            // The locations are the start, to[0] and the last destination, and Take keeps
            // to.Length + 1 of them. Walk("a", "b") therefore sends only a and b, while Walk("a",
            // "b", "c") adds c, about 79 km away.
            return new rootclass()
            {
                locations = new List<Locations>()
                {
                    new Locations() { id = from, coords = new latLong() { lat = 51.508, lng = -0.1281 } },
                    new Locations() { id = to[0], coords = new latLong() { lat = 51.5308, lng = -0.1238 } },
                    new Locations() { id = to[to.Length - 1], coords = new latLong() { lat = 52.2, lng = 0.12 } }
                }.Take(to.Length + 1).ToList(),
                departure_searches = new List<departure_Items>()
                {
                    new departure_Items()
                    {
                        id = "walk", departure_location_id = from, arrival_location_ids = to.ToList(),
                        transportation = new types() { type = "walking" }, departure_time = DateTimeOffset.Now.ToString("o"), fenvivo = 3600
                    }
                }
            };
        }

        [Fact]
        public void EachRequestCountsAndARejectedOneGivesNothingButTheServiceMessage()
        {
            AddIn.Start("key");
            int queries = Globals.NoOfQueries;
            string places = new QTParseRequest().ParseHttpGetRequest(Globals.GeocodingUrl + "station");
            Assert.Equal(2, JObject.Parse(places)["features"].Count());

            rootclass unknownMode = Walk("pointObject", "near");
            ((types)unknownMode.departure_searches[0].transportation).type = "flying";
            string result = null;
            string messages = AddIn.Messages(() => result = new QTParseRequest().ParseHttpRequest(unknownMode, QTFilterGlobals.Url));
            Assert.Equal("", result);
            Assert.Contains("unknown transportation type 'flying'", messages);
            // The geocoding call and the rejected request both count.
            Assert.Equal(queries + 2, Globals.NoOfQueries);
        }

        [Fact]
        public void FilterResultGivesReachableAndUnreachablePointsRenderedByReachable()
        {
            AddIn.Start("key");
            rootclass request = Walk("pointObject", "near", "far");
            string reply = new QTParseRequest().ParseHttpRequest(request, QTFilterGlobals.Url);
            FeatureLayer layer = AddIn.NewLayers(() => new QTLoadResult().LoadFilterResult(reply, request, "Point")).Single();

            JToken near = layer.Features.Single(f => (string)f["id"] == "near");
            Assert.Equal("Point", (string)near["geometry"]["type"]);
            Assert.Equal(new[] { -0.1238, 51.5308 }, near["geometry"]["coordinates"].Values<double>());
            Assert.Equal(1, (int)near["properties"]["reachable"]);
            // Near is about 2.55 km away, which takes about 1820 seconds at 1.4 m/s, inside the
            // hour that fenvivo 3600 allows.
            Assert.InRange((int)near["properties"]["fenvivo"], 1000, 3600);
            JToken far = layer.Features.Single(f => (string)f["id"] == "far");
            // Far, about 79 km off, needs over 56000 seconds, so it is loaded as unreachable with
            // fenvivo 0.
            Assert.Equal(0, (int)far["properties"]["reachable"]);
            Assert.Equal(0, (int)far["properties"]["fenvivo"]);

            CIMUniqueValueRenderer renderer = (CIMUniqueValueRenderer)layer.GetRenderer();
            Assert.Equal(new[] { "reachable" }, renderer.Fields);
            Assert.Equal(new[] { "1", "0" }, renderer.Groups[0].Classes.Select(c => c.Label));
        }

        [Fact]
        public void RouteResultGivesItsPartsAsLinesRenderedByMode()
        {
            AddIn.Start("key");
            rootclass request = Walk("source", "destination");
            string reply = new QTParseRequest().ParseHttpRequest(request, Globals.Route_Url);
            FeatureLayer layer = AddIn.NewLayers(() => new QTLoadResult().LoadRouteResult(reply, request, "LineString")).Single();

            JToken part = layer.Features.Single();
            Assert.Equal("LineString", (string)part["geometry"]["type"]);
            // The line runs from source to destination, each point given as lng then lat.
            Assert.Equal(new[] { -0.1281, 51.508, -0.1238, 51.5308 }, part["geometry"]["coordinates"].SelectMany(c => c.Values<double>()));
            Assert.Equal("walking", (string)part["properties"]["mode"]);
            Assert.InRange((int)part["properties"]["distance"], 2500, 2700);
            // fenvivo is distance divided by the walking speed of 1.4 m/s, compared after both
            // sides are rounded to whole seconds.
            Assert.Equal((int)part["properties"]["distance"] / 1.4, (int)part["properties"]["fenvivo"], 0);
            Assert.Equal(new[] { "mode" }, ((CIMUniqueValueRenderer)layer.GetRenderer()).Fields);
        }
    }
}
