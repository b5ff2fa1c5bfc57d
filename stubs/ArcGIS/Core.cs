// Stand-in of ArcGIS.Desktop.Core and Geoprocessing: the open project with its folders,
// items and Catalog pane, and the one geoprocessing tool GarviNo runs, JSON To Features.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.GeoProcessing;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json.Linq;

namespace ArcGIS.Desktop.Core
{
    public interface IProjectItem
    {
    }

    public class Item
    {
        internal Item(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
        }

        public string Name { get; }
        public string Path { get; }
    }

    public class ItemFactory
    {
        public enum ItemType { PathItem }

        public static ItemFactory Instance { get; } = new ItemFactory();

        public Item Create(string path, ItemType type)
        {
            return path.EndsWith(".tbx", StringComparison.OrdinalIgnoreCase) ? new GeoprocessingProjectItem(path) : new Item(path);
        }
    }

    public class ProjectItemContainer
    {
        internal ProjectItemContainer(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class CatalogPane
    {
        public Item SelectedItem { get; private set; }
        public ProjectItemContainer SelectedContainer { get; private set; }

        public Task SelectItemAsync(Item item, bool select, bool scrollIntoView, ProjectItemContainer container)
        {
            SelectedItem = item;
            SelectedContainer = container;
            return Task.FromResult(true);
        }
    }

    public class Project
    {
        private static readonly CatalogPane catalogPane = new CatalogPane();
        private readonly List<Item> items = new List<Item>();

        private Project()
        {
            HomeFolderPath = Path.Combine(Path.GetTempPath(), "GarviNoProject");
            DefaultGeodatabasePath = Path.Combine(HomeFolderPath, "GarviNoProject.gdb");
            Directory.CreateDirectory(DefaultGeodatabasePath);
        }

        public static Project Current { get; } = new Project();

        public string HomeFolderPath { get; }
        public string DefaultGeodatabasePath { get; }

        /// <summary>Toolboxes are kept under "GP".</summary>
        public IEnumerable<ProjectItemContainer> ProjectItemContainers { get; } = new[] { new ProjectItemContainer("GP") };

        public IEnumerable<T> GetItems<T>()
        {
            return items.OfType<T>();
        }

        /// <summary>Adds an item whose file exists; false otherwise.</summary>
        public bool AddItem(IProjectItem item)
        {
            Item added = item as Item;
            if (added == null || !File.Exists(added.Path))
                return false;
            items.Add(added);
            return true;
        }

        public static CatalogPane GetCatalogPane(bool createIfNecessary)
        {
            return catalogPane;
        }
    }
}

namespace ArcGIS.Desktop.GeoProcessing
{
    public class GeoprocessingProjectItem : ArcGIS.Desktop.Core.Item, ArcGIS.Desktop.Core.IProjectItem
    {
        internal GeoprocessingProjectItem(string path) : base(path)
        {
        }
    }
}

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    [Flags]
    public enum GPExecuteToolFlags
    {
        AddOutputsToMap = 1,
        AddToHistory = 2,
        Default = AddOutputsToMap | AddToHistory
    }

    public interface IGPResult
    {
        bool IsFailed { get; }
    }

    public static class Geoprocessing
    {
        private class GPResult : IGPResult
        {
            public bool IsFailed { get; set; }
        }

        /// <summary>The feature classes written so far, by name.</summary>
        private static readonly Dictionary<string, List<JObject>> featureClasses = new Dictionary<string, List<JObject>>();

        public static IReadOnlyList<string> MakeValueArray(params object[] arguments)
        {
            return arguments.Select(a => Convert.ToString(a)).ToList();
        }

        /// <summary>
        /// Runs JSON To Features (input GeoJSON file, output feature class) before it returns; any
        /// other tool fails.
        /// </summary>
        public static Task<IGPResult> ExecuteToolAsync(string toolPath, IReadOnlyList<string> values, IEnumerable<KeyValuePair<string, string>> environments, object progressor, object callback, GPExecuteToolFlags flags)
        {
            // Only JSON To Features runs here, by reading the GeoJSON input file into memory; any
            // other tool gives a failed result, whereas ArcGIS Pro runs whichever tool is named.
            if (toolPath != "JSONToFeatures_conversion")
                return Task.FromResult<IGPResult>(new GPResult { IsFailed = true });
            string name = values[1].Split('\\', '/').Last();
            featureClasses[name] = JObject.Parse(File.ReadAllText(values[0]))["features"].Cast<JObject>().ToList();
            // The output layer goes straight onto the active map, while the environments,
            // progressor and callback arguments are ignored.
            if (flags.HasFlag(GPExecuteToolFlags.AddOutputsToMap))
                MapView.Active.Map.AddLayer(new FeatureLayer(name, featureClasses[name]));
            return Task.FromResult<IGPResult>(new GPResult());
        }
    }
}
