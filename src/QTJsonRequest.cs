/*
 * Builds search requests for a web service from the add-in's global settings, sends them through
 * QTParseRequest, and hands each non-empty response to QTLoadResult. CreateJsonRequest turns a map
 * point into one departure or arrival search and repeats it for every configured journey time.
 * CreateFilterJsonRequest and CreateRouteJsonRequest fill a caller-supplied rootclass with
 * location ids instead of coordinates. Each of the three first pins a stored wall-clock time to
 * its time zone's offset and writes the result back into the global it came from. Exceptions
 * raised while building or sending are caught and shown in a message box.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GarviNo
{
    class QTJsonRequest
    {
        /// <summary>
        /// Request root that CreateJsonRequest reuses across its journey-time loop; the filter and
        /// route builders take a rootclass parameter of the same name and fill that one instead.
        /// </summary>
        rootclass rootclass;
        /// <summary>
        /// Geographic coordinates of the point, written inside the QueuedTask and read after the
        /// await when the search objects are built.
        /// </summary>
        private double ptlat;
        private double ptlng;

        /// <summary>
        /// Declared async void, so control returns to the caller at the await and callers cannot
        /// wait for it to finish; the request building after the await runs once the projection is
        /// done.
        /// </summary>
        public async void CreateJsonRequest(MapPoint point)
        {
            rootclass = new rootclass();
            string ptlngval = point.X.ToString();
            string ptlatval = point.Y.ToString();
            await QueuedTask.Run(() =>
            {
                // Coordinates outside degree ranges are taken to be Web Mercator metres (WKID
                // 3857) and projected. For example X = -14200, Y = 6711500 fails the check and is
                // projected, while X = -0.13, Y = 51.5 is used as it is.
                if (!(ValidateLatLng(ptlngval, ptlatval)))
                {
                    SpatialReference inProj = SpatialReferenceBuilder.CreateSpatialReference(3857);
                    // GcsWkid is the geographic coordinate system underlying the point's spatial
                    // reference, so the projected X and Y come out as longitude and latitude in
                    // degrees.
                    SpatialReference outProj = SpatialReferenceBuilder.CreateSpatialReference(point.SpatialReference.GcsWkid);
                    ProjectionTransformation transformation = ProjectionTransformation.Create(inProj, outProj);
                    Geometry projectedinputpoint = GeometryEngine.Instance.ProjectEx(point, transformation);
                    ptlng = ((MapPoint)projectedinputpoint).X;
                    ptlat = ((MapPoint)projectedinputpoint).Y;
                }
                else
                {
                    ptlng = point.X;
                    ptlat = point.Y;
                }
                return true;
            });

            try
            {            
                // The configured time is taken as wall-clock time in the chosen zone, and that
                // zone's offset at that moment is attached. For example, 09:00 in a zone at +01:00
                // becomes 09:00 +01:00. The global is overwritten with this offset string, so a
                // later call parses the stored string again and keeps its 09:00. The "now"
                // sentinel is left as it is.
                if (Globals.depature_departure_time != "0000-00-00")
                {
                    DateTime depDateTime = DateTime.SpecifyKind(DateTimeOffset.Parse(Globals.depature_departure_time).DateTime, DateTimeKind.Unspecified);
                    var depDateTimeOffset = new DateTimeOffset(depDateTime, Globals.depature_time_zone.GetUtcOffset(depDateTime));
                    Globals.depature_departure_time = depDateTimeOffset.ToString();
                }

                // Leaving builds a departure search; any other value builds an arrival search,
                // which also carries an enabled range of width 3600.
                if (Globals.searches_type == "Leaving")
                {
                    // The "0000-00-00" sentinel means now; otherwise the offset string stored just
                    // above is parsed back. ToString("o") then sends it in ISO 8601 round-trip
                    // form, keeping its offset, for example a time ending in +01:00.
                    DateTimeOffset dtoffset = (Globals.depature_departure_time == "0000-00-00") ? DateTimeOffset.Now :
                    DateTimeOffset.Parse(Globals.depature_departure_time);
                    rootclass.departure_searches = new List<departure_Items>()
                {
                    new departure_Items
                    {
                        id = Globals.depature_id,
                        coords = new latLong(){lat = ptlat, lng = ptlng },
                        transportation = new types(){ type = Globals.depature_transportation_type.Replace(" ", "_").ToLower() },
                        departure_time = dtoffset.ToString("o"),
                        fenvivo = Globals.depature_fenvivo
                    }
                };
                }
                else
                {
                    DateTimeOffset dtoffset = (Globals.depature_departure_time == "0000-00-00") ? DateTimeOffset.Now :
                    DateTimeOffset.Parse(Globals.depature_departure_time);
                    rootclass.arrival_searches = new List<arrival_item>()
                {
                    new arrival_item
                    {
                        // This fixed id is replaced in the loop below before any request is sent.
                        id = "public transport to Trafalgar Square",
                        coords = new latLong() { lat = ptlat, lng = ptlng },
                        transportation = new types() { type = Globals.depature_transportation_type.Replace(" ", "_").ToLower() },
                        arrival_time = dtoffset.ToString("o"),
                        fenvivo = Globals.depature_fenvivo,
                        range = new ranges() { enabled = true, width = 3600 }
                    }
                };
                }

                // Journey times are in minutes, and one search object is reused for all of them.
                // The id and fenvivo are overwritten on each pass, with fenvivo in seconds, so
                // 30 becomes 1800.
                foreach (int x in Globals.journeyTime)
                {
                    if (Globals.searches_type == "Leaving")
                    {
                        rootclass.departure_searches[0].id = "public transport from " + x.ToString() + " Trafalgar Square";
                        rootclass.departure_searches[0].fenvivo = x * 60;
                    }
                    else
                    {
                        rootclass.arrival_searches[0].id = "public transport to " + x.ToString() + " Trafalgar Square";
                        rootclass.arrival_searches[0].fenvivo = x * 60;
                    }

                    // A journey time of 0 still rewrites the search fields but sends no request.
                    if (x != 0)
                    {
                        QTParseRequest qtParseRequest = new QTParseRequest();
                        string Results = qtParseRequest.ParseHttpRequest(rootclass, Globals.Url);
                        // An empty result means the service answered with status 422, which
                        // QTParseRequest has already shown, so the remaining journey times are not
                        // requested.
                        if (Results == "")
                        {
                            break;
                        }
                        QTLoadResult qtLoadResult = new QTLoadResult();
                        // Each journey time is loaded under its own name built from the search
                        // type and the minutes, for example Leaving_30.
                        qtLoadResult.LoadResults(Results, Globals.searches_type + "_" + x.ToString());
                    }
                }
            }
            catch (Exception)
            {
                // One handler covers time parsing, request sending and result loading, all
                // reported with the same message.
                ArcGIS.Desktop.Internal.Framework.DialogManager.ShowMessageBox("offset not set", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Question);
            }
        }

        public bool ValidateLatLng(string lngval, string latval)
        {
            double lng = Convert.ToDouble(lngval);
            double lat = Convert.ToDouble(latval);

            if ((lng >= -180 && lng <= 180) && (lat >= -90 && lat <= 90))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one search from QTFilterGlobals that links the location id pointObject with the
        /// given ids. pointObject is the departure location for Leaving and the arrival location
        /// otherwise. Results are loaded with the caller's rootclass and geometry type.
        /// </summary>
        public void CreateFilterJsonRequest(rootclass rootclass, List<string> arrivalLocation, string[] SearchProperties, string geometryType)
        {
            try
            {
                // Pins the wall-clock time to the zone offset the same way CreateJsonRequest does,
                // writing back into QTFilterGlobals.ArrivalTime, which also serves as the
                // departure time for Leaving searches.
                if (QTFilterGlobals.ArrivalTime != "0000-00-00")
                {
                    DateTime depDateTime = DateTime.SpecifyKind(DateTimeOffset.Parse(QTFilterGlobals.ArrivalTime).DateTime, DateTimeKind.Unspecified);
                    var depDateTimeOffset = new DateTimeOffset(depDateTime, QTFilterGlobals.Time_zone.GetUtcOffset(depDateTime));
                    QTFilterGlobals.ArrivalTime = depDateTimeOffset.ToString();
                }
                if (QTFilterGlobals.Searches_type == "Leaving")
                {
                    DateTimeOffset dtoffset = (QTFilterGlobals.ArrivalTime == "0000-00-00") ? DateTimeOffset.Now : DateTimeOffset.Parse(QTFilterGlobals.ArrivalTime);
                    rootclass.departure_searches = new List<departure_Items>()
                    {
                        new departure_Items
                        {
                            id = QTFilterGlobals.Id,
                            departure_location_id = "pointObject",
                            arrival_location_ids = arrivalLocation,
                            transportation = new types() { type = QTFilterGlobals.Transportation_type.Replace(" ", "_").ToLower() },
                            departure_time = dtoffset.ToString("o"),
                            fenvivo = QTFilterGlobals.Fenvivo,
                            range = new ranges() { enabled = true, max_results = QTFilterGlobals.max_results, width = 3600 },
                            properties = SearchProperties.ToList()
                        }
                    };
                }
                else
                {
                    DateTimeOffset dtoffset = (QTFilterGlobals.ArrivalTime == "0000-00-00") ? DateTimeOffset.Now : DateTimeOffset.Parse(QTFilterGlobals.ArrivalTime);
                    rootclass.arrival_searches = new List<arrival_item>()
                    {
                        new arrival_item
                        {
                             id = "public transport to Trafalgar Square",
                             departure_location_ids = arrivalLocation,
                             arrival_location_id = "pointObject",
                             transportation = new types() { type = QTFilterGlobals.Transportation_type.Replace(" ", "_").ToLower() },
                             arrival_time = dtoffset.ToString("o"),
                             fenvivo = QTFilterGlobals.Fenvivo,
                             range = new ranges() { enabled = true, max_results = QTFilterGlobals.max_results, width = 3600 },
                             properties = SearchProperties.ToList()
                        }
                    };
                }
                // Unlike CreateJsonRequest, a single request is sent, and an empty result only
                // skips loading.
                QTParseRequest qtParseRequest = new QTParseRequest();
                string Results = qtParseRequest.ParseHttpRequest(rootclass, QTFilterGlobals.Url);
                if (Results != "")
                {
                    QTLoadResult qtLoadResult = new QTLoadResult();
                    qtLoadResult.LoadFilterResult(Results, rootclass, geometryType);
                }
            }
            catch (Exception)
            {
                ArcGIS.Desktop.Internal.Framework.DialogManager.ShowMessageBox("offset not set", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Question);
            }
        }

        /// <summary>
        /// Route counterpart of the filter builder. It takes its settings from the Route_ globals,
        /// uses the ids source and destination for the departure and arrival sides, and sets
        /// Globals.arrival_id as the id of an arrival search.
        /// </summary>
        public void CreateRouteJsonRequest(rootclass rootclass, List<string> arrivalLocation, string[] SearchProperties, string geometryType)
        {
            try
            {
                if (Globals.Route_depature_departure_time != "0000-00-00")
                {
                    DateTime depDateTime = DateTime.SpecifyKind(DateTimeOffset.Parse(Globals.Route_depature_departure_time).DateTime, DateTimeKind.Unspecified);
                    var depDateTimeOffset = new DateTimeOffset(depDateTime, Globals.Route_depature_time_zone.GetUtcOffset(depDateTime));
                    Globals.Route_depature_departure_time = depDateTimeOffset.ToString();
                }

                // The time is resolved once, before the branch, and is shared by both kinds of
                // search.
                DateTimeOffset dtoffset = (Globals.Route_depature_departure_time == "0000-00-00") ? DateTimeOffset.Now : DateTimeOffset.Parse(Globals.Route_depature_departure_time);
                if (Globals.Route_searches_type == "Leaving")
                {

                    rootclass.departure_searches = new List<departure_Items>()
                    {
                        new departure_Items
                        {
                            id = Globals.Route_Id,
                            departure_location_id = "source",
                            arrival_location_ids = arrivalLocation,
                            transportation = new types() { type = Globals.Route_depature_transportation_type },
                            departure_time = dtoffset.ToString("o"),
                            fenvivo = Globals.Route_depature_fenvivo,
                            range = new ranges() { enabled = true, max_results = Globals.max_results, width = 3600 },
                            properties = SearchProperties.ToList() 
                        }
                    };
                }
                else
                {
                    rootclass.arrival_searches = new List<arrival_item>()
                    {
                        new arrival_item
                        {
                             id = Globals.arrival_id,
                             departure_location_ids = arrivalLocation,
                             arrival_location_id = "destination",
                             transportation = new types() { type = Globals.Route_depature_transportation_type },
                             arrival_time = dtoffset.ToString("o"),
                             fenvivo = Globals.Route_depature_fenvivo,
                             range = new ranges() { enabled = true, max_results = Globals.max_results, width = 3600 },
                             properties = SearchProperties.ToList() 
                        }
                    };
                }
                // This inner handler reports failures of sending and loading as no route found,
                // apart from the time-handling failures that the outer block catches.
                try
                {
                    QTParseRequest qtParseRequest = new QTParseRequest();
                    string Results = qtParseRequest.ParseHttpRequest(rootclass, Globals.Route_Url);
                    if (Results != "")
                    {
                        QTLoadResult qtLoadResult = new QTLoadResult();
                        qtLoadResult.LoadRouteResult(Results, rootclass, geometryType);
                    }
                }
                catch (Exception)
                {
                    ArcGIS.Desktop.Internal.Framework.DialogManager.ShowMessageBox("No route found.", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Question);
                }
            }
            catch (Exception)
            {
                ArcGIS.Desktop.Internal.Framework.DialogManager.ShowMessageBox("offset not set", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Question);
            }
        }
    }           

}
