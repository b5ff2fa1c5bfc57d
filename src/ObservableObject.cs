using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace GarviNo
{
    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// It provides support for property change notifications.
    /// This class is abstract.
    /// </summary>
    [Serializable]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="e">The PropertyChangedEventArgs.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the event to a local before the null check keeps a handler removed on
            // another thread from being invoked as null. The field starts with an empty delegate,
            // so the check only matters if every handler is removed including that one.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }
        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName fills propertyName with the calling property's name, so a setter
            // can call RaisePropertyChanged() with no argument. An empty name tells WPF bindings
            // that all properties changed.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Looks up a public property with the specified name
        /// on this object.  This method does not exist in a
        /// Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Look up the property name among the real, public, instance properties on this object.
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }
    }
}
