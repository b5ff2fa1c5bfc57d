using System.Collections.Generic;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;

namespace GarviNo
{
    /// <summary>
    /// Unique value renderers for the result layers. Must be called on the MCT.
    /// </summary>
    internal class UniqueValueRenderers
    {
        /// <summary>
        /// Time filter points: one class for reachable (1) and one for unreachable (0).
        /// </summary>
        public static void FilterUniqueValueRenderer(FeatureLayer featureLayer)
        {
            var symbol = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(0, 112, 255, 100), 8, SimpleMarkerStyle.Circle);
            SetRenderer(featureLayer, "reachable", symbol);
        }

        /// <summary>
        /// Route parts: one class for each transport mode.
        /// </summary>
        public static void UniqueValueRenderer(FeatureLayer featureLayer)
        {
            var symbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 112, 255, 100), 3, SimpleLineStyle.Solid);
            SetRenderer(featureLayer, "mode", symbol);
        }

        private static void SetRenderer(FeatureLayer featureLayer, string field, CIMSymbol symbol)
        {
            UniqueValueRendererDefinition definition = new UniqueValueRendererDefinition()
            {
                ValueFields = new List<string>() { field },
                SymbolTemplate = symbol.MakeSymbolReference()
            };
            featureLayer.SetRenderer(featureLayer.CreateRenderer(definition));
        }
    }
}
