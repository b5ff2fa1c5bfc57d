// Stand-in of the ArcGIS Pro framework (ArcGIS.Desktop.Framework): the add-in's module, buttons,
// tools, dialogs and queued tasks, plus the host's part that loads them from Config.daml.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;

namespace ArcGIS.Desktop.Framework
{
    public static class FrameworkApplication
    {
        private static readonly Dictionary<string, object> plugIns = new Dictionary<string, object>();

        /// <summary>The module of the given id, created from Config.daml and initialized once.</summary>
        public static Module FindModule(string id)
        {
            if (!plugIns.ContainsKey(id))
            {
                Module module = (Module)Create(id);
                module.Initialize();
            }
            return (Module)plugIns[id];
        }

        /// <summary>The host clicks the button of the given Config.daml id.</summary>
        public static void Click(string id)
        {
            ((Button)GetPlugIn(id)).OnClick();
        }

        /// <summary>The host completes a sketch with the tool of the given id, if it sketches.</summary>
        public static Task<bool> Sketch(string id, Geometry geometry)
        {
            MapTool tool = (MapTool)GetPlugIn(id);
            return tool.IsSketchTool ? tool.OnSketchCompleteAsync(geometry) : Task.FromResult(false);
        }

        private static object GetPlugIn(string id)
        {
            return plugIns.ContainsKey(id) ? plugIns[id] : Create(id);
        }

        // The add-in folder is the host's own: the build puts GarviNo.dll and Config.daml there.
        private static object Create(string id)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XElement root = XElement.Load(Path.Combine(folder, "Config.daml"));
            XElement entry = root.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id);
            if (entry == null)
                throw new ArgumentException("Config.daml declares no " + id);
            System.Reflection.Assembly addIn = System.Reflection.Assembly.LoadFrom(Path.Combine(folder, (string)root.Attribute("defaultAssembly")));
            Type type = addIn.GetType((string)root.Attribute("defaultNamespace") + "." + (string)entry.Attribute("className"), true);
            object plugIn = Activator.CreateInstance(type, true);
            plugIns[id] = plugIn;
            return plugIn;
        }
    }
}

namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class Module : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected internal virtual bool Initialize()
        {
            return true;
        }

        protected virtual bool CanUnload()
        {
            return true;
        }

        protected virtual void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    public abstract class Button
    {
        protected internal virtual void OnClick()
        {
        }
    }
}

namespace ArcGIS.Desktop.Framework.Dialogs
{
    public static class MessageBox
    {
        /// <summary>
        /// Writes the text to the console, whereas ArcGIS Pro shows a modal dialog.
        /// </summary>
        public static void Show(string messageText)
        {
            Console.WriteLine(messageText);
        }
    }
}

namespace ArcGIS.Desktop.Internal.Framework
{
    public static class DialogManager
    {
        public static void ShowMessageBox(string messageText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon)
        {
            Console.WriteLine(caption == "" ? messageText : caption + ": " + messageText);
        }
    }
}

namespace ArcGIS.Desktop.Framework.Controls
{
    public class ProWindow : System.Windows.Window
    {
    }
}

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
    public class Progressor
    {
    }

    public class ProgressorSource
    {
        /// <summary>
        /// The message and delayedShow are ignored and no progress dialog is ever shown, unlike in
        /// ArcGIS Pro.
        /// </summary>
        public ProgressorSource(string message, bool delayedShow)
        {
            Progressor = new Progressor();
        }

        public Progressor Progressor { get; }
    }

    /// <summary>Runs the work at once, on the caller's thread, and hands back its finished task.</summary>
    public static class QueuedTask
    {
        public static Task<T> Run<T>(Func<T> function, Progressor progressor = null)
        {
            // Unlike ArcGIS Pro, which queues the work on its main CIM thread and may return
            // before it finishes, the task returned here is already complete, and any exception is
            // stored in that task rather than thrown.
            try
            {
                return Task.FromResult(function());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        public static Task Run(Action action, Progressor progressor = null)
        {
            return Run(() => { action(); return true; }, progressor);
        }

        public static Task Run(Func<Task> function, Progressor progressor = null)
        {
            return function();
        }
    }
}
