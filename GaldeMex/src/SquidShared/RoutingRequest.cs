/*
 * Builds an XML routing request from the shared path-editor state in Controller.PathEdit and
 * stores it in the inherited xmlRequest list, paired with the file name result.tgz. The
 * constructor runs Generate, which appends lines to the private request string through AddTag;
 * indent is raised and lowered around each nested element. Generate writes the polar table, then
 * the route, then the routing parameters. Each section reads the path-editor settings directly,
 * and CleanUpPath rewrites the shared path points in place before they are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldeMex;

namespace SquidShared
{
    public class RoutingRequest : Requests
    {
        private string request;
        private int indent;

        /// <summary>
        /// Generate must run before the Add, since request holds the full text only after the
        /// closing tag is appended.
        /// </summary>
        public RoutingRequest()
        {
            xmlRequest = new List<string>();
            fileName = new List<string>();
            request = "";
            Generate();
            xmlRequest.Add(request);
            fileName.Add("result.tgz");
        }

        /// <summary>
        /// Prefixes the tag with indent spaces and, unless withNewLine is false, ends it with a
        /// newline; with indent 4, "&lt;x/&gt;" becomes "    &lt;x/&gt;\n".
        /// </summary>
        private void AddTag(string inTag, bool withNewLine = true)
        {
            for(int i = 0; i < indent; i++)
            {
                request += " ";
            }
            request += inTag;
            if(withNewLine)
            {
                request += "\n";
            }
        }

        private void Generate()
        {
            AddTag("<routing_request>");
            indent += 2;
            AddTag("<version>1.0</version>");
            AddTag("<routing_name>SquidMobile</routing_name>");
            GeneratePolar();
            GenerateRoute();
            GenerateParameters();
            indent -= 2;
            AddTag("</routing_request>");
        }

        /// <summary>
        /// Input rows are split on ';' and cells on ','; the first row is the speed header and the
        /// first cell of each later row is the wind angle. Rows outside minTWA..maxTWA are dropped,
        /// then zero-speed rows are added just outside the range. E.g. minTWA 40, maxTWA 150 keeps
        /// rows 45..150, inserts "39,0,…" after the header and appends "151,0,…".
        /// </summary>
        private string FilterPolar(string inCleanPolar)
        {
            int minTWA = Controller.PathEdit.minTWA;
            int maxTWA = Controller.PathEdit.maxTWA;
            // With the full 0–180 range no row can be removed, so the string is returned as is.
            if (minTWA <= 0 && maxTWA >= 180)
            {
                // We take the whole polar
                return inCleanPolar;
            }
            List<List<string>> inList = inCleanPolar.Split(';').Select(t => t.Split(',').ToList()).ToList();
            // The trailing ';' leaves an empty last entry after Split; removing it keeps
            // double.Parse from meeting an empty cell.
            inList.RemoveAt(inList.Count - 1);
            // The first one is the speed header, keep it
            int index = 1;
            while (index < inList.Count)
            {
                // Parsed with PathEditorController.formatInfo rather than the device culture.
                double TWA = double.Parse(inList[index].First(), PathEditorController.formatInfo);
                if (TWA < minTWA || TWA > maxTWA)
                {
                    // index is not advanced after a removal, because the next row has moved into
                    // this slot.
                    inList.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }

            // Inserted right after the header so angles stay in order; it gets one "0" per speed
            // column in the header.
            if (minTWA > 0)
            {
                // We can't take the whole angle, but just from minTWA - 1
                List<string> list = new List<string>();
                list.Add((minTWA - 1).ToString());
                for (int i = 1; i < inList[0].Count; i++)
                {
                    list.Add("0");
                }
                inList.Insert(1, list);
            }
            if (maxTWA < 180)
            {
                // Same for maxTWA + 1
                List<string> list = new List<string>();
                list.Add((maxTWA + 1).ToString());
                for (int i = 1; i < inList[0].Count; i++)
                {
                    list.Add("0");
                }
                inList.Add(list);
            }
            // Rebuilds the same format, including the trailing ';'.
            return string.Join(";", inList.Select(t => string.Join(",", t))) + ";";
        }

        private void GeneratePolar()
        {
            string[] polar = PathEditorController.ReadPolar(Controller.PathEdit.polarName);
            // factor is percentPolar as a two-decimal fraction, e.g. 95 gives "0.95".
            AddTag("<polar name=\"" + Controller.PathEdit.polarName + "\"" + " factor=\"" +
                 (Controller.PathEdit.percentPolar / 100.0).ToString("0.00", PathEditorController.formatInfo) + "\">");
            // Three passes of collapsing double tabs turn runs of up to 8 tabs into one (8 → 4 → 2
            // → 1); tabs then become commas and rows are joined with ';' plus a trailing ';'.
            string cleanPolar = string.Join(";", polar.Select(t => t.Replace("\t\t", "\t").Replace("\t\t", "\t").Replace("\t\t", "\t").Replace("\t", ","))) + ";";
            // Dropping everything before the first comma replaces the header row's first cell with
            // "-1", e.g. "TWA,6,8;…" becomes "-1,6,8;…".
            cleanPolar = "-1," + string.Join(",", cleanPolar.Split(',').Skip(1));
            cleanPolar = FilterPolar(cleanPolar);
            AddTag(cleanPolar);
            AddTag("</polar>");
        }

        /// <summary>
        /// Subtracts 360 until each longitude is at most 180, e.g. 200 becomes -160 and 550 becomes
        /// -170; values below -180 are left as they are.
        /// </summary>
        private void CleanUpPath()
        {
            for(int i = 0; i < Controller.PathEdit.current.Count; i++)
            {
                while (Controller.PathEdit.current[i].lng > 180)
                {
                    Controller.PathEdit.current[i].lng -= 360;
                }
            }
        }

        /// <summary>
        /// The first point becomes the departure, the last the arrival, and the rest waypoints "WP
        /// 1", "WP 2"… with five-decimal coordinates. With a single point only a departure is
        /// written, and an empty path gives an empty route element. The route name is XML-escaped
        /// and defaults to "Latest Route".
        /// </summary>
        private void GenerateRoute()
        {
            CleanUpPath();
            string routeName = string.IsNullOrEmpty(Controller.PathEdit.routeName) ? "Latest Route" : Controller.PathEdit.routeName;
            AddTag("<route name=\"" + System.Security.SecurityElement.Escape(routeName) + "\">");
            indent += 2;
            for (int i = 0; i < Controller.PathEdit.current.Count; i++)
            {
                if (i == 0)
                {
                    AddTag("<departure>");
                    indent += 2;
                    AddTag("<position latitude=\"" + Controller.PathEdit.current[i].lat.ToString("0.00000", PathEditorController.formatInfo) +
                        "\" longitude=\"" + Controller.PathEdit.current[i].lng.ToString("0.00000", PathEditorController.formatInfo) + "\" />");
                    indent -= 2;
                    AddTag("</departure>");
                }
                else if (i == Controller.PathEdit.current.Count - 1)
                {
                    AddTag("<arrival type=\"point\">");
                    indent += 2;
                    AddTag("<position latitude=\"" + Controller.PathEdit.current[i].lat.ToString("0.00000", PathEditorController.formatInfo) +
                        "\" longitude=\"" + Controller.PathEdit.current[i].lng.ToString("0.00000", PathEditorController.formatInfo) + "\" />");
                    indent -= 2;
                    AddTag("</arrival>");
                }
                else
                {
                    AddTag("<waypoint name=\"WP " + i.ToString() + "\" latitude=\"" + Controller.PathEdit.current[i].lat.ToString("0.00000", PathEditorController.formatInfo) +
                        "\" longitude=\"" + Controller.PathEdit.current[i].lng.ToString("0.00000", PathEditorController.formatInfo) +
                        "\" radius=\"0.0\" />");
                }
            }
            indent -= 2;
            AddTag("</route>");
        }

        private void GenerateParameters()
        {
            AddTag("<routing_parameters name=\"Default\">");
            indent += 2;
            // start must have a value; it is written as a 12-digit yyyyMMddHHmm stamp.
            AddTag("<start>" + Controller.PathEdit.start.Value.Year.ToString("0000") +
                Controller.PathEdit.start.Value.Month.ToString("00") +
                Controller.PathEdit.start.Value.Day.ToString("00") +
                Controller.PathEdit.start.Value.Hour.ToString("00") +
                Controller.PathEdit.start.Value.Minute.ToString("00") +
                "</start>");
            AddTag("<isochrone_dt>" + Controller.PathEdit.timestep + "</isochrone_dt>");
            AddTag("<min_twa>" + Controller.PathEdit.minTWA + "</min_twa>");
            AddTag("<max_twa>" + Controller.PathEdit.maxTWA + "</max_twa>");
            // A positive limit is converted from m/s to knots and rounded to a whole number; zero
            // or less writes 200.
            if (Controller.PathEdit.maxWindSpeed > 0)
            {
                AddTag("<max_wind>" + ConversionUnits.Speed_MPS_to_KTS(Controller.PathEdit.maxWindSpeed).ToString("0", PathEditorController.formatInfo) + "</max_wind>");
            }
            else
            {
                AddTag("<max_wind>200</max_wind>");
            }
            AddTag("<wind_factor>" + (Controller.PathEdit.percentGRIB / 100.0).ToString("0.00", PathEditorController.formatInfo) + "</wind_factor>");
            AddTag("<tack_penalty>" + (Controller.PathEdit.tackJibePenalty * 60).ToString(PathEditorController.formatInfo) + "</tack_penalty>");

            AddTag("<weather_models>");
            indent += 2;
            AddTag("<model>" + GetModelDescriptor(Controller.PathEdit.windModel) + "</model>");
            string waveCombine = "";
            if (Controller.PathEdit.seaModel != null)
            {
                AddTag("<model>" + GetModelDescriptor(Controller.PathEdit.seaModel) + "</model>");
                waveCombine = "ucurr,vcurr";
            }
            indent -= 2;
            AddTag("</weather_models>");
            // With a sea model this reads "10u,10v,ucurr,vcurr"; without one it reads "10u,10v,".
            AddTag("<weather_variables>10u,10v," + waveCombine + "</weather_variables>");

            AddTag("<motor_sailing>");
            indent += 2;
            AddTag("<motor_flag>" + (Controller.PathEdit.motorWhenSlow ? "True" : "False") + "</motor_flag>");
            AddTag("<motor_min_speed>" + ConversionUnits.Speed_MPS_to_KTS(Controller.PathEdit.minSpeed).ToString("0", PathEditorController.formatInfo) + "</motor_min_speed>");
            AddTag("<motor_speed>" + ConversionUnits.Speed_MPS_to_KTS(Controller.PathEdit.motorSpeed).ToString("0", PathEditorController.formatInfo) + "</motor_speed>");
            indent -= 2;
            AddTag("</motor_sailing>");
            indent -= 2;
            AddTag("</routing_parameters>");
        }

        /// <summary>
        /// Picks the first model area containing both the first and last path points, else the
        /// model's first area, else returns an empty string.
        /// </summary>
        private string GetModelDescriptor(Model model)
        {
            Area descriptor = model.ModelAreas.Where(t => t.IsPointInArea(Controller.PathEdit.current.First().lat, Controller.PathEdit.current.First().lng) &&
                              t.IsPointInArea(Controller.PathEdit.current.Last().lat, Controller.PathEdit.current.Last().lng)).FirstOrDefault();
            if (descriptor == null)
            {
                // If there's a model start/end in the same area, use it. If not use the first one.
                descriptor = model.ModelAreas.FirstOrDefault();
            }
            if (descriptor == null)
            {
                return "";
            }
            return descriptor.areaRoutingName;
        }
    }
}
