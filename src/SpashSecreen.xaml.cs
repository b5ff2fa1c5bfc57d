using ArcGIS.Desktop.Framework.Controls;

namespace GarviNo
{
    /// <summary>
    /// Interaction logic for SpashSecreen.xaml: the add-in's name.
    /// </summary>
    public partial class SpashSecreen : ProWindow
    {
        public SpashSecreen()
        {
            InitializeComponent();
        }
    }
}
