/*
 * Turns JSON search responses into feature classes in the project's default geodatabase and styles
 * the resulting map layers. Each public method reads a response, builds GeoJSON-style text (one
 * MultiPolygon for shapes, points for filter results, line strings for route parts) and writes it
 * to output.json in the project home folder. It then runs the JSON To Features tool into a feature
 * class named with a prefix plus a Unix-seconds suffix, looks up the active map's layer of that
 * name, sets its renderer and deletes the temporary file. The map and geodatabase work runs inside
 * QueuedTask.Run under the shared progressor. All three methods use the same output.json path, and
 * LoadFilterResult and LoadRouteResult both rebuild the featureObjectClass field.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;

using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;

namespace GarviNo
{
    class QTLoadResult
    {
        /// <summary>
        /// Collection built by LoadFilterResult and LoadRouteResult; each call replaces it with a
        /// new instance before filling it, so it only holds the most recent call's features.
        /// </summary>
        private FeatureObjectClass featureObjectClass;
        /// <summary>
        /// Progressor shown while each method's queued work runs; every method passes this one
        /// instance.
        /// </summary>
        ProgressorSource ps = new ProgressorSource("Please Wait...", false);
        /// <summary>
        /// Reads results[0].shapes, where each shape has a shell ring and a holes list of rings,
        /// each made of points with lat and lng. For example, one shape with a 4-point shell and
        /// one 3-point hole gives coords = [[[4 pairs],[3 pairs]]]: one polygon whose first ring is
        /// the shell and whose second ring is the hole.
        /// </summary>
        public async void LoadResults(string jsonResult, string fname)
        {
            try
            {
                dynamic deserealizedResult = JObject.Parse(jsonResult);
                dynamic features = new ExpandoObject();
                var json_Geom = deserealizedResult["results"][0]["shapes"];
                // An empty shapes array stops here with a message, before any file or
                // geoprocessing work is done.
                if (json_Geom.Count == 0)
                {
                    MessageBox.Show("No result found");
                    return;
                }

                List<List<List<double[]>>> coords = new List<List<List<double[]>>>();
                // Map, layer and geoprocessing calls below run on the queued worker thread;
                // awaiting it lets exceptions from inside reach the catch below.
                await QueuedTask.Run(async () =>
                {
                    for (var i = 0; i < json_Geom.Count; i++)
                    {
                        List<List<double[]>> geomlatlng = new List<List<double[]>>();
                        List<double[]> shell = new List<double[]>();
                        var g = json_Geom[i]["shell"];
                        for (var j = 0; j < g.Count; j++)
                        {
                            // Pairs are stored as [lng, lat] because GeoJSON coordinates are x
                            // then y.
                            double[] array = new double[2];
                            array[0] = Convert.ToDouble(g[j]["lng"]);
                            array[1] = Convert.ToDouble(g[j]["lat"]);
                            shell.Add(array);
                        }
                        geomlatlng.Add(shell);
                        // Each hole of the shape follows its shell as an interior ring.
                        for (var m = 0; m < json_Geom[i]["holes"].Count; m++)
                        {
                            var h = json_Geom[i]["holes"][m];
                            List<double[]> holesCoords = new List<double[]>();
                            for (var k = 0; k < h.Count; k++)
                            {
                                double[] holes_array = new double[2];
                                
                                holes_array[0] = Convert.ToDouble(h[k]["lng"]);
                                holes_array[1] = Convert.ToDouble(h[k]["lat"]);
                                holesCoords.Add(holes_array);
                            }
                            geomlatlng.Add(holesCoords);
                        }
                        // Each shape is its own polygon of the MultiPolygon.
                        coords.Add(geomlatlng);
                    }
                    // The text declares EPSG 4326 and wraps all shapes in a single Feature whose
                    // geometry is a MultiPolygon. JsonConvert serializes coords as nested arrays
                    // of polygons, rings and [lng, lat] pairs. The stroke and fill values are
                    // plain feature properties; the layer's look is set by the renderer further
                    // down.
                    features = "{\r\n                               'type': 'FeatureCollection',\r\n                                'crs': {\r\n\t\t\t\t\t\t\t\t  'type': 'EPSG',\r\n\t\t\t\t\t\t\t\t  'properties': { \r\n\t\t\t\t\t\t\t\t\t 'code': 4326,\r\n\t\t\t\t\t\t\t\t\t 'coordinate_order': [0, 1]\r\n\t\t\t\t\t\t\t\t  }\r\n\t\t\t\t\t\t\t\t},\t\r\n                               'features': [{\r\n                                   'type': 'Feature',\r\n                                   'geometry': {\r\n                                        'type': 'MultiPolygon',\r\n                                       'coordinates': " + JsonConvert.SerializeObject(coords) + "                                 \r\n                                   },\r\n                                   'properties':{\r\n                                         'stroke': '#555555',\r\n                                        'stroke-width': 2,\r\n                                        'stroke-opacity': 1,\r\n                                        'fill': '#555555',\r\n                                        'fill-opacity': 0\r\n                                    }\r\n                               }]\r\n                            }";
                    // Whole seconds since 1970-01-01 UTC, so the name suffix changes once per
                    // second; for example, fname "area" gives names like "area_1700000000".
                    var unixTime = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    var fileName = fname + "_" + unixTime.ToString();
                    // Define the path to the JSON file in the project home folder
                    string jsonFilePath = Project.Current.HomeFolderPath + @"\output.json";
                    // WriteAllText replaces any earlier output.json, so only one result file
                    // exists at a time.
                    System.IO.File.WriteAllText(jsonFilePath, features);

                    // The new feature class is named fileName inside the project's default
                    // geodatabase.
                    string featureClassPath = Project.Current.DefaultGeodatabasePath + @"\" + fileName;
                    var parameters = Geoprocessing.MakeValueArray(jsonFilePath, featureClassPath);
                    // Awaited so the feature class and its layer exist before the lookup and the
                    // file deletion that follow.
                    await Geoprocessing.ExecuteToolAsync("JSONToFeatures_conversion", parameters, null, null, null, GPExecuteToolFlags.Default);
                    var activeMap = MapView.Active.Map;
                    // Relies on the map containing a layer with exactly the generated name;
                    // FirstOrDefault gives null otherwise.
                    FeatureLayer featureLayer = activeMap.GetLayersAsFlattenedList().OfType<FeatureLayer>().FirstOrDefault(l => l.Name == fileName);
                    // The fourth argument of CreateRGBColor is transparency on a 0 to 100 scale.
                    // Here it gives an opaque red outline one point wide.
                    var outlineSymbol = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 1.0, SimpleLineStyle.Solid);
                    // The red fill uses alpha 15, so shapes stay mostly see-through over the
                    // basemap.
                    var polygonSymbol = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 15), SimpleFillStyle.Solid, outlineSymbol);
                    // The layer's current simple renderer is reused and only its symbol is
                    // swapped, so its other settings are kept.
                    var symbolrenderer = featureLayer.GetRenderer() as CIMSimpleRenderer;
                    symbolrenderer.Symbol = polygonSymbol.MakeSymbolReference();
                    featureLayer.SetRenderer(symbolrenderer);
                    // The temporary JSON is removed only after the tool has finished reading it.
                    if (File.Exists(jsonFilePath))
                    {
                        File.Delete(jsonFilePath);
                    }
                }, ps.Progressor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds point features from rootclass.locations in two passes: reachable matches first,
        /// then locations listed as unreachable. FID numbering continues across both passes. With
        /// three locations, the first pass assigns FIDs 0 to 2 by position, and the second pass
        /// assigns 3 to 5.
        /// </summary>
        public void LoadFilterResult(string JsonResult, rootclass rootclass, string geometryType)
        {
            // The response is expected to hold results[0] with a locations list and an unreachable
            // list of ids.
            RootObject result = JsonConvert.DeserializeObject<RootObject>(JsonResult);
            List<dLocation> responseLocation = result.results[0].locations;
            List<string> unreachable = result.results[0].unreachable;
            try
            {
                QueuedTask.Run(async () =>
                {
                    featureObjectClass = new FeatureObjectClass();
                    featureObjectClass.type = "FeatureCollection";
                    featureObjectClass.features = new List<features>();
                    List<Locations> locations = rootclass.locations;
                    int fid = 0;
                    foreach (Locations location in locations)
                    {
                        // Locations with id "pointObject" are left out of the reachable pass but
                        // still count toward fid. The unreachable pass does not exclude them.
                        if (location.id != "pointObject")
                        {
                            double[] array = new double[2];
                            array[0] = location.coords.lng;

                            array[1] = location.coords.lat;
                            // One feature is added per response entry with the same id. A location
                            // listed twice in the response therefore yields two features.
                            foreach (var responseLoc in responseLocation)
                            {
                                if (responseLoc.id == location.id)
                                {
                                    IDictionary<string, object> properties = new ExpandoObject();
                                    properties.Add("FID", fid);
                                    // In the reachable pass id repeats FID; unreachable features
                                    // get no id property.
                                    properties.Add("id", fid);
                                    properties.Add("name", location.id);
                                    properties.Add("reachable", 1);
                                    // fenvivo comes from the first properties entry of the
                                    // matched location. properties must not be empty.
                                    properties.Add("fenvivo", responseLoc.properties[0].fenvivo);
                                    geometry point = new geometry()
                                    {
                                        type = "Point",
                                        coordinates = array
                                    };

                                    features features = new features();
                                    features.type = "Feature";
                                    features.id = location.id;
                                    features.geometry = point;
                                    features.properties = properties;
                                    featureObjectClass.features.Add(features);
                                }
                            }
                        }
                        // Incremented for every location, matched or not, so a reachable feature's
                        // FID equals its location's index in the list.
                        fid++;
                    }
                    // Second pass over the same list; fid starts at the location count, so
                    // unreachable FIDs never collide with first-pass FIDs.
                    foreach (Locations location in locations)
                    {
                        double[] array = new double[2];
                        array[0] = location.coords.lng;

                        array[1] = location.coords.lat;
                        // A location is emitted once per matching entry in unreachable.
                        foreach (var unreach in unreachable)
                        {
                            if (unreach == location.id)
                            {
                                IDictionary<string, object> properties = new ExpandoObject();
                                properties.Add("FID", fid);
                                properties.Add("name", location.id);
                                properties.Add("reachable", 0);
                                // Unreachable points get fenvivo 0 and reachable 0, and these are
                                // the values the filter renderer can separate on.
                                properties.Add("fenvivo", 0);
                                geometry point = new geometry()
                                {
                                    type = "Point",
                                    coordinates = array
                                };

                                features features = new features();
                                features.type = "Feature";
                                features.id = location.id;
                                features.geometry = point;
                                features.properties = properties;
                                featureObjectClass.features.Add(features);
                            }
                        }
                        fid++;
                    }
                    var unixTime = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    // The name prefix comes from QTFilterGlobals.Searches_type, followed by the
                    // same Unix-seconds suffix as in LoadResults.
                    var fileName = QTFilterGlobals.Searches_type + "_" + unixTime.ToString();
                    // Define the path to the JSON file in the project home folder
                    string jsonFilePath = Project.Current.HomeFolderPath + @"\output.json";
                    // The whole FeatureObjectClass, with its FeatureCollection type and features
                    // list, becomes the file content.
                    var json = JsonConvert.SerializeObject(featureObjectClass);
                    System.IO.File.WriteAllText(jsonFilePath, json);

                    string featureClassPath = Project.Current.DefaultGeodatabasePath + @"\" + fileName;
                    var parameters = Geoprocessing.MakeValueArray(jsonFilePath, featureClassPath);
                    // Awaited inside the queued task so the layer lookup and renderer step see the
                    // finished output.
                    await Geoprocessing.ExecuteToolAsync("JSONToFeatures_conversion", parameters, null, null, null, GPExecuteToolFlags.Default);
                    FeatureLayer featureLayer = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>().FirstOrDefault(l => l.Name == fileName);

                    //Calculate the render
                    UniqueValueRenderers.FilterUniqueValueRenderer(featureLayer);

                    // The temporary JSON is deleted once the feature class exists.
                    if (File.Exists(jsonFilePath))
                    {
                        File.Delete(jsonFilePath);
                    }
                }, ps.Progressor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Takes the route parts from the first property of the first location in results[0] and
        /// emits one LineString feature per part for every location whose id is not "source". With
        /// locations [source, dest] and 3 parts this gives 3 features. Two non-source locations
        /// would give 6, each part repeated with a different feature id.
        /// </summary>
        public void LoadRouteResult(string JsonResult, rootclass rootclass, string geometryType)
        {
            RootObjects result = JsonConvert.DeserializeObject<RootObjects>(JsonResult);
            List<Part> routeParts = result.results[0].locations[0].properties[0].route.parts;
            List<object> unreachable = result.results[0].unreachable;
            try
            {
                QueuedTask.Run(async () =>
                {
                    featureObjectClass = new FeatureObjectClass();
                    featureObjectClass.type = "FeatureCollection";
                    featureObjectClass.features = new List<features>();
                    List<Locations> locations = rootclass.locations;
                    int fid = 0;
                    foreach (Locations location in locations)
                    {
                        // The "source" location contributes no features but still advances fid.
                        if (location.id != "source")
                        {
                            double[] array = new double[2];
                            array[0] = location.coords.lng;

                            array[1] = location.coords.lat;
                            // Each part's own fields become the feature properties, so every copy
                            // of a part carries identical attributes.
                            foreach (var part in routeParts)
                            {
                                IDictionary<string, object> properties = new ExpandoObject();
                                // FID and id both come from part.id, not from the loop counter.
                                properties.Add("FID", part.id);
                                properties.Add("id", part.id);
                                properties.Add("type", part.type);
                                properties.Add("mode", part.mode);
                                properties.Add("directions", part.directions);
                                properties.Add("direction", part.direction);
                                properties.Add("road", part.road);
                                properties.Add("fenvivo", part.fenvivo);
                                properties.Add("turn", part.turn);
                                properties.Add("distance", part.distance);
                                List<double[]> coordinates = new List<double[]>();
                                // Each route coordinate becomes an [lng, lat] pair, in x-then-y
                                // order for GeoJSON.
                                foreach (var coord in part.coords)
                                {
                                    double[] array2 = new double[2];
                                    array2[0] = coord.lng;

                                    array2[1] = coord.lat;
                                    coordinates.Add(array2);
                                }
                                // QRgeometry holds a list of pairs, which fits a LineString,
                                // unlike the single pair used for points.
                                QRgeometry line = new QRgeometry()
                                {
                                    type = "LineString",
                                    coordinates = coordinates
                                };

                                features features = new features();
                                features.type = "Feature";
                                // The feature id is the location id, which is what tells the
                                // repeated copies of a part apart.
                                features.id = location.id;
                                features.geometry = line;
                                features.properties = properties;
                                featureObjectClass.features.Add(features);
                            }
                        }
                        fid++;
                    }
                    var unixTime = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    // The layer name prefix comes from Globals.Route_searches_type.
                    var fileName = Globals.Route_searches_type + "_" + unixTime.ToString();
                    // Define the path to the JSON file in the project home folder
                    string jsonFilePath = Project.Current.HomeFolderPath + @"\output.json";
                    var json = JsonConvert.SerializeObject(featureObjectClass);
                    System.IO.File.WriteAllText(jsonFilePath, json);

                    string featureClassPath = Project.Current.DefaultGeodatabasePath + @"\" + fileName;
                    var parameters = Geoprocessing.MakeValueArray(jsonFilePath, featureClassPath);
                    await Geoprocessing.ExecuteToolAsync("JSONToFeatures_conversion", parameters, null, null, null, GPExecuteToolFlags.Default);
                    // UniqueValueRenderers.UniqueValueRenderer styles the layer found here by the
                    // generated name.
                    FeatureLayer featureLayer = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>().FirstOrDefault(l => l.Name == fileName);

                    //Calculate the render
                    UniqueValueRenderers.UniqueValueRenderer(featureLayer);

                    // The temporary JSON is removed after the tool run and styling.
                    if (File.Exists(jsonFilePath))
                    {
                        File.Delete(jsonFilePath);
                        // Only the local parameter is reassigned; the caller's rootclass object is
                        // unchanged.
                        rootclass = new rootclass();
                    }
                }, ps.Progressor);
            }
            catch (Exception ex)
            {
                // Shows the exception text to the user in a message box.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
