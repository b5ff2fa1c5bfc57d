using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using ArcGIS.Desktop.Framework;
using Newtonsoft.Json.Linq;

namespace GarviNo
{
    internal class Module1 : ArcGIS.Desktop.Framework.Contracts.Module
    {
        private static Module1 _this;

        /// <summary>
        /// Retrieve the singleton instance to this module here
        /// </summary>
        public static Module1 Current
        {
            get
            {
                // The id passed to FindModule must match the module id declared in the add-in
                // configuration, or Current stays null.
                return _this ?? (_this = (Module1)FrameworkApplication.FindModule("GarviNo_Module"));
            }
        }

        /// <summary>
        /// CodeBase is a URI, so it is unescaped to turn encoded characters such as %20 back into a
        /// usable folder path.
        /// </summary>
        public static string AddinAssemblyLocation()
        {
            var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.LocalPath));
        }

        #region Overrides
        /// <summary>
        /// Called by Framework when the module is initialized; loads the service credentials
        /// </summary>
        /// <returns>True when initialization succeeded</returns>
        protected override bool Initialize()
        {
            // Find the configuration/connection file
            string setupFile = Path.Combine(AddinAssemblyLocation(), "Python") + "\\Authentication.json";
            // If the file is absent, the keys stay unset and initialization still reports success.
            // If the file exists but lacks either property, ToString on the null token throws.
            if (File.Exists(setupFile))
            {
                JObject jsonObject = JObject.Parse(File.ReadAllText(setupFile));
                Globals.Api_key = jsonObject["Api_key"].ToString();
                Globals.App_id = jsonObject["App_id"].ToString();
                // The endpoint Settings saved, when the file holds one.
                if (jsonObject["customize_endpoint"] != null)
                    Globals.customize_endpoint = jsonObject["customize_endpoint"].ToString();
            }
            return true;
        }
        /// <summary>
        /// Called by Framework when ArcGIS Pro is closing
        /// </summary>
        /// <returns>False to prevent Pro from closing, otherwise True</returns>
        protected override bool CanUnload()
        {
            return true;
        }

        #endregion Overrides

        protected override void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            base.NotifyPropertyChanged(args);
        }
    }
}
