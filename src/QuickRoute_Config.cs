/*
 * Declares an ArcGIS Pro button with an empty constructor and no click handling.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace GarviNo
{
    internal class QuickRoute_Config : Button
    {
        public QuickRoute_Config()
        {
        }
    }
}
