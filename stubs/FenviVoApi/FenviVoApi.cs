// Stand-in of the FenviVo platform API: a small replacement on 127.0.0.1 that computes its
// answers from each request. Reachable areas are circles and routes straight lines, at a fixed
// speed for each transport type; places come from gazetteer.csv beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FenviVoApi
{
    public class FenviVoApi
    {
        private const double EarthRadius = 6371000;

        /// <summary>Metres per second.</summary>
        private static readonly Dictionary<string, double> Speeds = new Dictionary<string, double>
        {
            { "walking", 1.4 }, { "cycling", 4.2 }, { "driving", 13.9 }, { "public_transport", 8.3 }
        };

        private readonly HttpListener listener = new HttpListener();

        private class BadSearch : Exception
        {
            public BadSearch(string message) : base(message)
            {
            }
        }

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("FenviVo API replacement on http://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static FenviVoApi Start(int port)
        {
            FenviVoApi api = new FenviVoApi();
            api.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            api.listener.Start();
            new Thread(api.Serve) { IsBackground = true }.Start();
            return api;
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            JToken reply = null;
            int status = 200;
            try
            {
                if (context.Request.HttpMethod == "GET" && path == "/v4/geocoding/search")
                    reply = Geocode(context.Request.QueryString["query"]);
                else if (context.Request.HttpMethod == "POST")
                {
                    JObject body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    if (path == "/v4/time-map")
                        reply = TimeMap(body);
                    else if (path == "/v4/time-filter")
                        reply = Journeys(body, false);
                    else if (path == "/v4/routes")
                        reply = Journeys(body, true);
                }
                if (reply == null)
                {
                    status = 404;
                    reply = new JObject { ["http_status"] = 404, ["description"] = "No such path: " + path };
                }
            }
            // A search the service cannot answer, or a body it cannot read.
            catch (Exception e)
            {
                status = 422;
                reply = new JObject { ["http_status"] = 422, ["description"] = e.Message };
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                writer.Write(reply.ToString());
        }

        /// <summary>Departure searches first, then arrival searches.</summary>
        private static IEnumerable<JObject> Searches(JObject body)
        {
            return new[] { "departure_searches", "arrival_searches" }
                .SelectMany(kind => (body[kind] as JArray)?.Cast<JObject>() ?? Enumerable.Empty<JObject>());
        }

        private static double[] Point(JToken coords, string name)
        {
            if (!(coords is JObject) || coords["lat"] == null || coords["lng"] == null)
                throw new BadSearch(name + " has no coords.");
            double lat = (double)coords["lat"], lng = (double)coords["lng"];
            if (lat < -90 || lat > 90 || lng < -180 || lng > 180)
                throw new BadSearch(name + ": lat " + lat + ", lng " + lng + " is not a valid location.");
            return new[] { lat, lng };
        }

        private static double Speed(JObject search)
        {
            string type = (string)(search["transportation"] as JObject)?["type"];
            if (type == null || !Speeds.ContainsKey(type))
                throw new BadSearch(search["id"] + ": unknown transportation type '" + type + "'.");
            int limit = (int?)search["fenvivo"] ?? 0;
            if (limit < 1 || limit > 14400)
                throw new BadSearch(search["id"] + ": fenvivo must be between 1 and 14400 seconds.");
            return Speeds[type];
        }

        private static JObject LatLng(double lat, double lng)
        {
            return new JObject { ["lat"] = lat, ["lng"] = lng };
        }

        /// <summary>A circle of radius speed × fenvivo around each search's coords.</summary>
        private static JObject TimeMap(JObject body)
        {
            JArray results = new JArray();
            foreach (JObject search in Searches(body))
            {
                double radius = Speed(search) * (int)search["fenvivo"] / EarthRadius * 180 / Math.PI;
                double[] centre = Point(search["coords"], (string)search["id"]);
                JArray shell = new JArray();
                for (int i = 0; i <= 36; i++)
                {
                    double angle = i * Math.PI / 18;
                    shell.Add(LatLng(centre[0] + radius * Math.Cos(angle), centre[1] + radius * Math.Sin(angle) / Math.Cos(centre[0] * Math.PI / 180)));
                }
                results.Add(new JObject
                {
                    ["search_id"] = search["id"],
                    ["shapes"] = new JArray { new JObject { ["shell"] = shell, ["holes"] = new JArray() } },
                    ["properties"] = new JObject()
                });
            }
            return new JObject { ["results"] = results };
        }

        /// <summary>
        /// Each search's own location against the ids it names, by great-circle distance. A time
        /// filter splits them into reached within fenvivo and unreachable; routes go to each.
        /// </summary>
        private static JObject Journeys(JObject body, bool routes)
        {
            Dictionary<string, JToken> locations = ((body["locations"] as JArray) ?? new JArray()).ToDictionary(l => (string)l["id"], l => l["coords"]);
            JArray results = new JArray();
            foreach (JObject search in Searches(body))
            {
                bool departure = search["departure_location_id"] != null && search["departure_location_id"].Type != JTokenType.Null;
                string own = (string)search[departure ? "departure_location_id" : "arrival_location_id"];
                JToken others = search[departure ? "arrival_location_ids" : "departure_location_ids"];
                double speed = Speed(search);
                double[] from = Point(locations.ContainsKey(own ?? "") ? locations[own] : null, "Location " + own);
                JArray reached = new JArray(), unreachable = new JArray();
                foreach (string id in others?.Values<string>() ?? Enumerable.Empty<string>())
                {
                    double[] to = Point(locations.ContainsKey(id) ? locations[id] : null, "Location " + id);
                    int distance = (int)Math.Round(Distance(from, to));
                    int seconds = (int)Math.Round(distance / speed);
                    JObject property = new JObject { ["fenvivo"] = seconds, ["distance"] = distance };
                    if (routes)
                        property["route"] = Route(search, departure, departure ? from : to, departure ? to : from, seconds, distance);
                    if (routes || seconds <= (int)search["fenvivo"])
                        reached.Add(new JObject { ["id"] = id, ["properties"] = new JArray { property } });
                    else
                        unreachable.Add(id);
                }
                results.Add(new JObject { ["search_id"] = search["id"], ["locations"] = reached, ["unreachable"] = unreachable });
            }
            return new JObject { ["results"] = results };
        }

        private static JObject Route(JObject search, bool departure, double[] start, double[] end, int seconds, int distance)
        {
            DateTimeOffset time = DateTimeOffset.Parse((string)search[departure ? "departure_time" : "arrival_time"]);
            DateTimeOffset leave = departure ? time : time.AddSeconds(-seconds);
            string mode = (string)search["transportation"]["type"];
            return new JObject
            {
                ["departure_time"] = leave.ToString("o"),
                ["arrival_time"] = leave.AddSeconds(seconds).ToString("o"),
                ["parts"] = new JArray
                {
                    new JObject
                    {
                        ["id"] = 0, ["type"] = "basic", ["mode"] = mode,
                        ["directions"] = "Travel " + distance + " metres by " + mode.Replace("_", " "),
                        ["distance"] = distance, ["fenvivo"] = seconds,
                        ["coords"] = new JArray { LatLng(start[0], start[1]), LatLng(end[0], end[1]) }
                    }
                }
            };
        }

        private static double Distance(double[] from, double[] to)
        {
            double lat1 = from[0] * Math.PI / 180, lat2 = to[0] * Math.PI / 180;
            double dLat = lat2 - lat1, dLng = (to[1] - from[1]) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>The gazetteer's places whose name holds the query, as GeoJSON points.</summary>
        private static JObject Geocode(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                throw new BadSearch("The query is empty.");
            string gazetteer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gazetteer.csv");
            JArray features = new JArray();
            foreach (string[] place in File.ReadAllLines(gazetteer).Select(line => line.Split(',')))
            {
                if (place[0].IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                features.Add(new JObject
                {
                    ["type"] = "Feature",
                    ["geometry"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(double.Parse(place[2], CultureInfo.InvariantCulture), double.Parse(place[1], CultureInfo.InvariantCulture)) },
                    ["properties"] = new JObject { ["name"] = place[0] }
                });
            }
            return new JObject { ["type"] = "FeatureCollection", ["features"] = features };
        }
    }
}
