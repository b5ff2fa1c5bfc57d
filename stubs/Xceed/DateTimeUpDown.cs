// Stand-in of Xceed's DateTimeUpDown (Xceed.Wpf.Toolkit); only what GarviNo's windows use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimeUpDown : Control
    {
        private DateTime? _value;

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        public DateTime? Value
        {
            get { return _value; }
            set
            {
                DateTime? old = _value;
                _value = value;
                // This stub raises ValueChanged on every set, even when the value is unchanged,
                // unlike Xceed, whose dependency property raises it only when the value changes.
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(old, value));
            }
        }
    }
}
