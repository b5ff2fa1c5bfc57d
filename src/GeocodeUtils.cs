using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;

namespace GarviNo
{
    internal class GeocodeUtils
    {
        /// <summary>
        /// Marks the point on the map view with a red circle overlay. Must be called on the MCT.
        /// </summary>
        public static void UpdateMapOverlay(MapPoint point, MapView mapView)
        {
            var symbol = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 10, SimpleMarkerStyle.Circle);
            mapView.AddOverlay(point, symbol.MakeSymbolReference());
        }
    }
}
