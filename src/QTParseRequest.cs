/*
 * Sends JSON requests to the configured web service and returns the raw response text.
 * ParseHttpRequest serializes a rootclass with Json.NET and POSTs it, and ParseHttpGetRequest
 * issues a GET. Both count the call in Globals.NoOfQueries and build the URL from
 * Globals.customize_endpoint plus the given path. Both turn a response whose http_status is "422"
 * into a message box and an empty string. The private senders attach the application id and key
 * loaded by Module1.Initialize as request headers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;

namespace GarviNo
{
    class QTParseRequest
    {
        public string ParseHttpRequest(rootclass rootclass, string Url)
        {
            // The counter goes up before sending, so calls that fail are counted too.
            Globals.NoOfQueries++;
            // The endpoint and path together form a format string, so any {0} or {1} in them is
            // replaced by the two arguments; text without placeholders passes through unchanged.
            string parseResultJson = PostRequest(String.Format( Globals.customize_endpoint + Url, 3345,"1V34858493"),
                JsonConvert.SerializeObject(rootclass));
            dynamic parseResponse = JObject.Parse(parseResultJson);
            // Callers treat the empty string as no result; any other response, including error
            // bodies with other statuses, is returned unchanged.
            if (parseResponse["http_status"] == "422")
            {
                MessageBox.Show(((JValue)parseResponse["description"]).Value.ToString() + " Unable to load result Please try again.. ");
                return "";
            }
            else
            {
                return parseResultJson;
            }
        }
        private static string PostRequest(string url, string json)
        {
            string result = null;
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.ContentType = "application/json; charset=utf-8";
            webRequest.Method = "POST";
            webRequest.Accept = "application/json";
            webRequest.Headers.Add("X-Application-Id", Globals.App_id);
            webRequest.Headers.Add("X-Api-Key", Globals.Api_key);
            webRequest.UserAgent = "ArcGIS Pro v1.0";
            // The body must be fully written and the stream closed before GetResponse, which is
            // what completes the request.
            using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
            {
                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }          

            try
            { 
                using (var response = webRequest.GetResponse() as HttpWebResponse)
                {
                    if (webRequest.HaveResponse && response != null)
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {                            
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException we)
            {
                if (we.Response != null)
                {
                    using (var response = (HttpWebResponse)we.Response)
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }          
            return result;

        }

        public string ParseHttpGetRequest(string Url)
        {
            Globals.NoOfQueries++;
            // Builds the URL the same way as the POST path, with the same format arguments.
            string parseResultJson = GetRequest(String.Format(Globals.customize_endpoint + Url, 3345, "1V34858493"));

            dynamic parseResponse = JObject.Parse(parseResultJson);
            // Same 422 handling as ParseHttpRequest, but the message shows only the service's
            // description.
            if (parseResponse["http_status"] == "422")
            {
                MessageBox.Show(((JValue)parseResponse["description"]).Value.ToString());
                return "";
            }
            else
            {
                return parseResultJson;
            }
        }
        private static string GetRequest(string url)
        {
            string result = null;
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.ContentType = "application/json; charset=utf-8";
            webRequest.Method = "GET";
            webRequest.Accept = "application/json";
            webRequest.Headers.Add("X-Application-Id", Globals.App_id);
            webRequest.Headers.Add("X-Api-Key", Globals.Api_key);
            webRequest.UserAgent = "ArcGIS Pro v1.0";
            try
            {

                using (var response = webRequest.GetResponse() as HttpWebResponse)
                {
                    if (webRequest.HaveResponse && response != null)
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException we)
            {
                if (we.Response != null)
                {
                    using (var response = (HttpWebResponse)we.Response)
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            return result;

        }

    }
}
