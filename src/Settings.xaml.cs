/*
 * Backs the add-in's settings window and the ribbon buttons that open its other windows. Settings
 * loads the API key, app id, endpoint, HTTPS flag and query count from Globals into its controls.
 * Both when it opens and when changes are applied, it writes the key, id and endpoint to
 * Authentication.json in the Python folder beside the add-in assembly. Each Show* button keeps a
 * reference to the window it opened, so repeated clicks do nothing until that window's Closed
 * event clears the field. The route, time, filter and toolbox buttons first require an app id and
 * API key that both differ from the empty string, and show an error message otherwise.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.GeoProcessing;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ArcGIS.Desktop.Framework.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace GarviNo
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : ProWindow
    {
        /// <summary>
        /// Filled only by ApplyChanges from the controls and then copied to Globals; this class
        /// reads the three fields nowhere else.
        /// </summary>
        string Api_key;
        string App_id;
        string customize_endpoint;
        /// <summary>
        /// Resolves the folder holding the executing assembly. CodeBase is a file URI, LocalPath
        /// turns it into a path, UnescapeDataString restores escaped characters such as %20 to
        /// spaces, and GetDirectoryName drops the assembly's file name.
        /// </summary>
        public static string AddinAssemblyLocation()
        {
          return  Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath));
        }
        public Settings()
        {
            // Must run before the named controls below are touched, since InitializeComponent
            // creates them from the XAML.
            InitializeComponent();
            
            ApiKey.Password= Globals.Api_key;
            AppId.Text = Globals.App_id;
            customizeEndpoint.Text = Globals.customize_endpoint;
            disableHttps.IsChecked = Globals.Disable_https;

            // Shows the shared request counter, which Reset_Click sets back to zero.
            Queries.Text = Globals.NoOfQueries.ToString();
            string path = Path.Combine(AddinAssemblyLocation(), "Python");
            // The text uses single quotes, which JObject.Parse accepts. SerializeObject then
            // writes the same three properties as standard double-quoted JSON, so a key abc ends
            // up as "Api_key":"abc".
            string json = "{ 'Api_key':'"+Globals.Api_key+"','App_id':'"+Globals.App_id+"','customize_endpoint':'"+ Globals.customize_endpoint + "'}";

            // Runs every time the window opens, so the file is rewritten from the current Globals
            // values even if the user then cancels; an existing file is overwritten.
            File.WriteAllText(path + @"\" + "Authentication.json", JsonConvert.SerializeObject(JObject.Parse(json)));

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Passes the help page address to the shell, which opens it in the default browser.
            Process.Start("http://docs.garvino.com/overview/getting-keys/");

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void cancel_settings(object sender, RoutedEventArgs e)
        {
            // Closes without copying the key or app id to Globals. Endpoint changes made through
            // the HTTPS checkbox or the reset button were already stored.
            this.Close();
        }

        /// <summary>
        /// Runs on both checking and unchecking. It rewrites only the scheme of the endpoint text
        /// and updates Globals at once, rather than waiting for ApplyChanges.
        /// </summary>
        private void DisableHttps(object sender, RoutedEventArgs e)
        {
            // Only the endpoint's scheme changes; the request paths stay relative to it.
            if (disableHttps.IsChecked== true)
            {
                customizeEndpoint.Text = customizeEndpoint.Text.Replace("https://", "http://");

                Globals.Disable_https = true;
            }
            else
            {
                customizeEndpoint.Text = customizeEndpoint.Text.Replace("http://", "https://");

                Globals.Disable_https = false;
            }
            Globals.customize_endpoint = customizeEndpoint.Text;
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

       

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Copies the controls into the fields and into Globals, then writes the same JSON file the
        /// constructor writes, and only after that closes the window.
        /// </summary>
        private void ApplyChanges(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(AddinAssemblyLocation(), "Python");
            Api_key = ApiKey.Password;
            App_id = AppId.Text;
            customize_endpoint = customizeEndpoint.Text;
            Globals.Api_key = Api_key;
            Globals.App_id = App_id;
            Globals.customize_endpoint = customize_endpoint;
            string json = "{ 'Api_key':'" + Api_key + "','App_id':'" + App_id + "','customize_endpoint':'" + customize_endpoint + "'}";

            File.WriteAllText(path + @"\" + "Authentication.json", JsonConvert.SerializeObject(JObject.Parse(json)));
            this.Close();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared counter and refreshes the box that shows it, so the display
            // matches without reopening the window.
            Globals.NoOfQueries = 0;
            Queries.Text = Globals.NoOfQueries.ToString();
        }

        private void reset_endpoint_Click(object sender, RoutedEventArgs e)
        {
            // Restores the default endpoint with HTTPS even if the HTTPS-off checkbox stays
            // ticked, and stores it in Globals immediately.
            customizeEndpoint.Text= "https://api.fenvivoapp.com";
            Globals.customize_endpoint = customizeEndpoint.Text;
        }
    }

    /// <summary>
    /// Opens the help window as an owned, modeless child of the application's main window, one
    /// instance at a time. The Closed handler nulls the field, so a later click opens a fresh
    /// window.
    /// </summary>
    internal class Showhelp : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private help _help = null;
        /// <summary>
        /// Called when the button is clicked.
        /// </summary>
        protected override void OnClick()
        {
            ///
            /// Only allow a single instance to be created.
            ///
            if (_help != null)
                return;

            _help = new help();
            _help.Owner = Application.Current.MainWindow;

            _help.Closed += (o, e) => { _help = null; };
            _help.Show();
        }

    }

    /// <summary>
    /// Opens the route window only when the app id and API key both differ from the empty string,
    /// with the same one-instance rule as the help button.
    /// </summary>
    internal class ShowQuickRoute : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private QuickRoute _quickroute = null;
        /// <summary>
        /// Called when the button is clicked.
        /// </summary>
        protected override void OnClick()
        {
            // Checked on every click before the instance test, so clearing the key in settings
            // blocks new windows while an already open one stays.
            if (Globals.App_id != "" && Globals.Api_key != "")
            {
                ///
                /// Only allow a single instance to be created.
                ///
                if (_quickroute != null)
                    return;

                _quickroute = new QuickRoute();
                _quickroute.Owner = Application.Current.MainWindow;

                _quickroute.Closed += (o, e) => { _quickroute = null; };
                _quickroute.Show();
            }
            else
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: You need a FenviVo platform API key to make requests. Please head to http://docs.garvino.com/overview/getting-keys/ to obtain one, and enter it in the plugin's setting dialog.");
            }
        }
    }

    /// <summary>
    /// Same key gate and single-instance pattern as the route button, applied to the time window.
    /// </summary>
    internal class ShowQuickTime : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private QuickTime _quicktime = null;
        /// <summary>
        /// Called when the button is clicked.
        /// </summary>
        protected override void OnClick()
        {
            if (Globals.App_id != "" && Globals.Api_key != "")
            {
                ///
                /// Only allow a single instance to be created.
                ///
                if (_quicktime != null)
                    return;

                _quicktime = new QuickTime();
                _quicktime.Owner = Application.Current.MainWindow;

                _quicktime.Closed += (o, e) => { _quicktime = null; };
                _quicktime.Show();

            }
            else
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: You need a FenviVo platform API key to make requests. Please head to http://docs.garvino.com/overview/getting-keys/ to obtain one, and enter it in the plugin's setting dialog.");
            }
        }

    }

    /// <summary>
    /// Same key gate and single-instance pattern as the route button, applied to the time filter
    /// window.
    /// </summary>
    internal class ShowQuickTimeFilter : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private QuickTimeFilter _quicktimefilter = null;
        /// <summary>
        /// Called when the button is clicked.
        /// </summary>
        protected override void OnClick()
        {
            if (Globals.App_id != "" && Globals.Api_key != "")
            {
                ///
                /// Only allow a single instance to be created.
                ///
                if (_quicktimefilter != null)
                    return;

                _quicktimefilter = new QuickTimeFilter();
                _quicktimefilter.Owner = Application.Current.MainWindow;

                _quicktimefilter.Closed += (o, e) => { _quicktimefilter = null; };
                _quicktimefilter.Show();
            }
            else
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: You need a FenviVo platform API key to make requests. Please head to http://docs.garvino.com/overview/getting-keys/ to obtain one, and enter it in the plugin's setting dialog.");
            }
        }
    }

    /// <summary>
    /// Opens the settings window with the single-instance pattern but without the key check, so a
    /// key can be entered even when none is set.
    /// </summary>
    internal class ShowSettings : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private Settings _settings = null;

        /// <summary>
        /// Called when the button is clicked.
        /// </summary>
        protected override void OnClick()
        {
            ///
            /// Only allow a single instance to be created.
            ///
            if (_settings != null)
                return;

            _settings = new Settings();
            _settings.Owner = Application.Current.MainWindow;

            _settings.Closed += (o, e) => { _settings = null; };
            _settings.Show();

        }
    }

    /// <summary>
    /// Opens a SpashSecreen window with the single-instance pattern and no key check.
    /// </summary>
    internal class ShowSpashSecreen : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private SpashSecreen _spashsecreen = null;
        protected override void OnClick()
        {
            ///
            /// Only allow a single instance to be created.
            ///
            if (_spashsecreen != null)
                return;

            _spashsecreen = new SpashSecreen();
            _spashsecreen.Owner = Application.Current.MainWindow;

            _spashsecreen.Closed += (o, e) => { _spashsecreen = null; };
            _spashsecreen.Show();
        }

    }

    /// <summary>
    /// Adds the toolbox file from the add-in's Python folder to the current project and selects it
    /// in the Catalog pane, after the same key check as the window buttons.
    /// </summary>
    internal class ShowToolbox : ArcGIS.Desktop.Framework.Contracts.Button
    {


        protected override async void OnClick()
        {

            if (Globals.App_id != "" && Globals.Api_key != "")
            {

                string path = Path.Combine(AddinAssemblyLocation(), "Python", "GarviNo.tbx");
                // Only creates an item object for the toolbox path; nothing is added to the
                // project at this point.
                var folderToAdd = ArcGIS.Desktop.Core.ItemFactory.Instance.Create(path, ItemFactory.ItemType.PathItem);

                // AddItem has to run on the main CIM thread, so it is queued through
                // QueuedTask.Run and awaited before the lookup below.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => Project.Current.AddItem(folderToAdd as IProjectItem));
                // Looks up the toolbox by its file name among the geoprocessing items;
                // FirstOrDefault yields null if no item matches.
                var copiedItem = Project.Current.GetItems<GeoprocessingProjectItem>().FirstOrDefault(item => item.Name.Equals("GarviNo.tbx"));
                // First throws InvalidOperationException when no container has the path GP.
                var containerToSelect = Project.Current.ProjectItemContainers.First(c => c.Path == ("GP"));
                
               // GetCatalogPane(true) creates a Catalog pane if none is open, and the toolbox is
               // then selected inside the GP container.
               await ArcGIS.Desktop.Core.Project.GetCatalogPane(true).SelectItemAsync(copiedItem, true, true, containerToSelect);
            }
            else
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: You need a FenviVo platform API key to make requests. Please head to http://docs.garvino.com/overview/getting-keys/ to obtain one, and enter it in the plugin's setting dialog.");
            }

        }

        /// <summary>
        /// Duplicates Settings.AddinAssemblyLocation; OnClick above calls this copy to build the
        /// toolbox path.
        /// </summary>
        public static string AddinAssemblyLocation()
        {
            return Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath));
        }
    }
}
