// Stand-in of ArcGIS.Desktop.Mapping and ArcGIS.Core.CIM: the active map view, its feature layers
// and their renderers, symbols, and the map tool base class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using Newtonsoft.Json.Linq;

namespace ArcGIS.Desktop.Mapping
{
    public enum SketchGeometryType { Point }

    public enum SketchOutputMode { Map }

    public class MapViewMouseButtonEventArgs
    {
    }

    public abstract class MapTool
    {
        protected internal bool IsSketchTool { get; set; }
        protected SketchGeometryType SketchType { get; set; }
        protected SketchOutputMode SketchOutputMode { get; set; }

        protected virtual Task OnToolActivateAsync(bool hasMapViewChanged)
        {
            return Task.FromResult(true);
        }

        protected virtual void OnToolMouseDown(MapViewMouseButtonEventArgs e)
        {
        }

        protected internal virtual Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            return Task.FromResult(false);
        }
    }

    public class MapView
    {
        public static MapView Active { get; } = new MapView();

        public Map Map { get; } = new Map();

        /// <summary>The graphics drawn over the map, in the order they were added.</summary>
        public List<Geometry> Overlays { get; } = new List<Geometry>();

        public void AddOverlay(Geometry geometry, CIMSymbolReference symbol)
        {
            // Only the geometry is recorded: the symbol is dropped and nothing is returned to
            // remove the overlay later, whereas ArcGIS Pro draws the graphic and returns an
            // IDisposable.
            Overlays.Add(geometry);
        }

        /// <summary>Nothing is drawn here, so there is no view to move.</summary>
        public bool ZoomTo(Geometry extent, TimeSpan? duration, bool keepViewpoint)
        {
            return true;
        }
    }

    public class Map
    {
        private readonly List<Layer> layers = new List<Layer>();

        public IReadOnlyList<Layer> GetLayersAsFlattenedList()
        {
            return layers.ToList();
        }

        internal void AddLayer(Layer layer)
        {
            layers.Add(layer);
        }
    }

    public abstract class Layer
    {
        public string Name { get; internal set; }
    }

    public class FeatureLayer : Layer
    {
        /// <summary>
        /// A new layer starts with a simple renderer that has no symbol, so code reading its colour
        /// gets null.
        /// </summary>
        private CIMRenderer renderer = new CIMSimpleRenderer();

        internal FeatureLayer(string name, IEnumerable<JObject> features)
        {
            Name = name;
            Features = features.ToList();
        }

        /// <summary>The GeoJSON features of the layer's feature class.</summary>
        public IReadOnlyList<JObject> Features { get; }

        public CIMRenderer GetRenderer()
        {
            return renderer;
        }

        public void SetRenderer(CIMRenderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>One class for each value of the fields found in the features.</summary>
        public CIMRenderer CreateRenderer(UniqueValueRendererDefinition definition)
        {
            // Field values are read from each feature's GeoJSON properties as strings and grouped
            // on their comma-joined text, so every distinct combination becomes exactly one class.
            var values = Features.Select(f => definition.ValueFields.Select(field => (string)f["properties"][field]).ToArray())
                .GroupBy(v => string.Join(",", v)).Select(g => g.First());
            var classes = values.Select(v => new CIMUniqueValueClass
            {
                Label = string.Join(",", v),
                Values = new[] { new CIMUniqueValue { FieldValues = v } },
                Symbol = definition.SymbolTemplate
            });
            return new CIMUniqueValueRenderer
            {
                Fields = definition.ValueFields.ToArray(),
                Groups = new[] { new CIMUniqueValueGroup { Classes = classes.ToArray() } }
            };
        }
    }

    public class UniqueValueRendererDefinition
    {
        public List<string> ValueFields { get; set; }
        public CIMSymbolReference SymbolTemplate { get; set; }
    }

    public class ColorFactory
    {
        public static ColorFactory Instance { get; } = new ColorFactory();

        public CIMColor CreateRGBColor(double red, double green, double blue, double alpha)
        {
            return new CIMRGBColor { R = red, G = green, B = blue, Alpha = alpha };
        }
    }

    public class SymbolFactory
    {
        public static SymbolFactory Instance { get; } = new SymbolFactory();

        public CIMStroke ConstructStroke(CIMColor color, double width, SimpleLineStyle lineStyle)
        {
            // The line style is ignored here, and so are the fill style and marker style in the
            // two methods below, whereas ArcGIS Pro builds the symbol with the requested style.
            return new CIMStroke { Color = color, Width = width };
        }

        public CIMPolygonSymbol ConstructPolygonSymbol(CIMColor fillColor, SimpleFillStyle fillStyle, CIMStroke outline)
        {
            return new CIMPolygonSymbol { Color = fillColor, Outline = outline };
        }

        public CIMPointSymbol ConstructPointSymbol(CIMColor color, double size, SimpleMarkerStyle markerStyle)
        {
            return new CIMPointSymbol { Color = color, Size = size };
        }

        public CIMLineSymbol ConstructLineSymbol(CIMColor color, double width, SimpleLineStyle lineStyle)
        {
            return new CIMLineSymbol { Color = color, Width = width };
        }
    }
}

namespace ArcGIS.Core.CIM
{
    public enum SimpleLineStyle { Solid }

    public enum SimpleFillStyle { Solid }

    public enum SimpleMarkerStyle { Circle }

    public abstract class CIMColor
    {
    }

    public class CIMRGBColor : CIMColor
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
        public double Alpha { get; set; }
    }

    public class CIMStroke
    {
        public CIMColor Color { get; set; }
        public double Width { get; set; }
    }

    public abstract class CIMSymbol
    {
        public CIMColor Color { get; set; }

        public CIMSymbolReference MakeSymbolReference()
        {
            return new CIMSymbolReference { Symbol = this };
        }
    }

    public class CIMPolygonSymbol : CIMSymbol
    {
        public CIMStroke Outline { get; set; }
    }

    public class CIMPointSymbol : CIMSymbol
    {
        public double Size { get; set; }
    }

    public class CIMLineSymbol : CIMSymbol
    {
        public double Width { get; set; }
    }

    public class CIMSymbolReference
    {
        public CIMSymbol Symbol { get; set; }
    }

    public abstract class CIMRenderer
    {
    }

    public class CIMSimpleRenderer : CIMRenderer
    {
        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMUniqueValueRenderer : CIMRenderer
    {
        public string[] Fields { get; set; }
        public CIMUniqueValueGroup[] Groups { get; set; }
    }

    public class CIMUniqueValueGroup
    {
        public CIMUniqueValueClass[] Classes { get; set; }
    }

    public class CIMUniqueValueClass
    {
        public string Label { get; set; }
        public CIMUniqueValue[] Values { get; set; }
        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMUniqueValue
    {
        public string[] FieldValues { get; set; }
    }
}
