// Plays ArcGIS Pro's part: loads the GarviNo add-in from Config.daml beside it, then clicks
// buttons and sketches points with tools as the command line says, and prints the map's layers.
// Steps: click:ID  or  sketch:ID:X,Y[:WKID]  (WKID 4326 by default, 3857 for Web Mercator).
using System;
using System.Globalization;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json.Linq;

namespace GarviNo.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Loads and initializes the module declared in Config.daml before any step runs; every
            // later click or sketch step then finds its plug-in by an id declared in that same
            // file.
            FrameworkApplication.FindModule("GarviNo_Module");
            foreach (string step in args)
            {
                Console.WriteLine("> " + step);
                // For example, "sketch:ID:-0.1276,51.5074:3857" splits into part[1] = "ID",
                // part[2] = "-0.1276,51.5074" and part[3] = "3857"; a click step uses only
                // part[1].
                string[] part = step.Split(':');
                try
                {
                    if (part[0] == "click")
                        FrameworkApplication.Click(part[1]);
                    else if (part[0] == "sketch")
                    {
                        // The invariant culture makes "." the decimal separator whatever the
                        // machine's locale is; X comes first, so for 4326 the longitude is written
                        // before the latitude.
                        double[] xy = part[2].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                        // With no fourth part the point is taken as WGS84 (4326).
                        SpatialReference reference = SpatialReferenceBuilder.CreateSpatialReference(part.Length > 3 ? int.Parse(part[3]) : 4326);
                        // Wait blocks until the tool's sketch handler has finished, so the next
                        // step sees its layers; a fault inside it arrives wrapped in an
                        // AggregateException.
                        FrameworkApplication.Sketch(part[1], MapPointBuilder.CreateMapPoint(xy[0], xy[1], reference)).Wait();
                    }
                    else
                        throw new ArgumentException("a step is click:ID or sketch:ID:X,Y[:WKID]");
                }
                catch (Exception e)
                {
                    // GetBaseException unwraps the AggregateException from Wait to show the
                    // innermost message; a failed step is reported and the remaining steps still
                    // run.
                    Console.WriteLine("The step failed: " + e.GetBaseException().Message);
                }
            }
            foreach (FeatureLayer layer in MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>())
            {
                string geometry = string.Join("/", layer.Features.Select(f => (string)f["geometry"]["type"]).Distinct());
                // Keeps every JArray under "coordinates" whose first element is not itself an
                // array; for a Point that is the coordinates array itself, and for a LineString it
                // is each [lng, lat] pair.
                var points = layer.Features.SelectMany(f => ((JContainer)f["geometry"]["coordinates"]).DescendantsAndSelf().OfType<JArray>().Where(a => a.First.Type != JTokenType.Array)).ToList();
                // Element 0 of each pair is the longitude and element 1 the latitude, printed with
                // at most four decimals.
                string extent = string.Format(CultureInfo.InvariantCulture, "lng {0:0.####}..{1:0.####}, lat {2:0.####}..{3:0.####}",
                    points.Min(p => (double)p[0]), points.Max(p => (double)p[0]), points.Min(p => (double)p[1]), points.Max(p => (double)p[1]));
                Console.WriteLine("Layer " + layer.Name + ": " + geometry + ", " + layer.Features.Count + " features within " + extent + ", " + Describe(layer.GetRenderer()));
            }
            // Prints the Catalog pane's selection only when a step has selected an item in it.
            CatalogPane catalog = Project.GetCatalogPane(true);
            if (catalog.SelectedItem != null)
                Console.WriteLine("Catalog pane: " + catalog.SelectedItem.Name + " selected in " + catalog.SelectedContainer.Path);
            return 0;
        }

        /// <summary>
        /// Lists a unique value renderer's fields and the class labels of its first group; for a
        /// simple renderer, gives the colour only when its symbol has an RGB colour.
        /// </summary>
        private static string Describe(CIMRenderer renderer)
        {
            CIMUniqueValueRenderer unique = renderer as CIMUniqueValueRenderer;
            if (unique != null)
                return "unique values of " + string.Join(",", unique.Fields) + ": " + string.Join(" ", unique.Groups[0].Classes.Select(c => c.Label));
            // If the renderer is not simple or has no symbol reference, the ?. operators give
            // null, and the result is plain "simple renderer".
            CIMRGBColor color = ((renderer as CIMSimpleRenderer)?.Symbol?.Symbol.Color) as CIMRGBColor;
            return color == null ? "simple renderer" : "simple renderer, colour " + color.R + "," + color.G + "," + color.B + " alpha " + color.Alpha;
        }
    }
}
