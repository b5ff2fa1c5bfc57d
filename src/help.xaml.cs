using ArcGIS.Desktop.Framework.Controls;

namespace GarviNo
{
    /// <summary>
    /// Interaction logic for help.xaml: how to use the tools.
    /// </summary>
    public partial class help : ProWindow
    {
        public help()
        {
            InitializeComponent();
        }
    }
}
