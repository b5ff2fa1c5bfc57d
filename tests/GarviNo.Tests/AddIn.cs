using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json.Linq;

namespace GarviNo.Tests
{
    /// <summary>
    /// The add-in as ArcGIS Pro starts it, against the API replacement on a free local port.
    /// </summary>
    internal static class AddIn
    {
        private static readonly int Port = FreePort();
        private static readonly FenviVoApi.FenviVoApi Api = FenviVoApi.FenviVoApi.Start(Port);

        public static string AuthenticationFile => Path.Combine(Module1.AddinAssemblyLocation(), "Python", "Authentication.json");

        /// <summary>
        /// Writes Authentication.json as Settings does and starts the module again, as ArcGIS Pro
        /// does at its next start.
        /// </summary>
        public static void Start(string key)
        {
            File.WriteAllText(AuthenticationFile, new JObject { ["Api_key"] = key, ["App_id"] = key, ["customize_endpoint"] = "http://127.0.0.1:" + Port }.ToString());
            Restart();
        }

        public static void Restart()
        {
            typeof(Module1).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Module1.Current, null);
        }

        /// <summary>The messages the add-in shows while the action runs.</summary>
        public static string Messages(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter messages = new StringWriter();
            Console.SetOut(messages);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return messages.ToString();
        }

        /// <summary>
        /// The layers the action adds to the map. It starts on a new second, as layer names are
        /// made of the time in seconds.
        /// </summary>
        public static List<FeatureLayer> NewLayers(Action action)
        {
            Thread.Sleep(1000 - DateTime.UtcNow.Millisecond);
            int before = MapView.Active.Map.GetLayersAsFlattenedList().Count;
            action();
            return MapView.Active.Map.GetLayersAsFlattenedList().Skip(before).Cast<FeatureLayer>().ToList();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
