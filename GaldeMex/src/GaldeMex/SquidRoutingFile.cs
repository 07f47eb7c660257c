/*
 * Loads a routing result from a KML file in one streaming pass, then derives per-waypoint data.
 * While reading, the open element names form a path whose joined text decides what each text node
 * means: coordinates, time stamps and weather variables fill the current Placemark, while extended
 * data set the polar, wind factor and model list. A Folder start moves the placemarks read so far
 * into originalPath and restarts marks, so marks ends with the placemarks after the last Folder
 * start. Afterwards marks get names, bearings, geodesic distances and time deltas, originalPath
 * gets names and cumulative distance, and files without any gc extension data are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SquidShared;
using System.Xml;
using NGraphics;

namespace GaldeMex
{

    public class SquidRoutingFile
    {
        public string Name { get; set; }
        public string ExtendedName { get; set; }
        public string Models { get; set; }
        public bool IsInputRouteVisible { get; private set; }
        public string filePath;

        /// <summary>
        /// Stays true until the first Folder closes, so only the first folder's name sets Name.
        /// </summary>
        private bool isInputRoute = true;


        public List<Placemark> marks;
        public List<Placemark> originalPath;
        public Placemark latestMark;
        public Placemark start;
        public Color? routeColor;
        public DateTime effectiveDate = DateTime.MinValue;

        public string Polar { get; set; }
        public double PolarFactor { get; set; }

        public double WindFactor { get; set; } 

        public SquidRoutingFile(string inFilePath)
        {
            filePath = inFilePath;
            marks = new List<Placemark>();


            // Name attribute of the latest gc:WeatherVariable element, used as the key for the
            // text value that follows it.
            var currentValue = "";
            // Set when any gc extension element or value is read; without one the constructor
            // throws.
            bool hasDorroZaValue = false;
            using XmlTextReader reader = new XmlTextReader(filePath);
            // With no resolver, external resources named in the document are not loaded.
            reader.XmlResolver = null;
            var path = new List<string>();
            var myModels = new List<string>();
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element: // The node is an element.
                        path.Add(reader.Name);
                        if (reader.Name == "Placemark")
                        {
                            latestMark = new Placemark();

                        }
                        // E.g. placemarks A and B before the folder and C and D inside it give
                        // originalPath [A, B] and marks [C, D].
                        if (reader.Name == "Folder")
                        {
                            originalPath = marks.ToList();
                            marks.Clear();
                            latestMark = null;

                        }
                        if (reader.Name == "gc:WeatherVariable")
                        {
                            currentValue = reader.GetAttribute("name");
                            hasDorroZaValue = true;
                        }
                        // A missing or malformed factor attribute makes double.Parse, and so the
                        // constructor, throw.
                        if (reader.Name == "gc:polar")
                        {
                            PolarFactor = double.Parse(reader.GetAttribute("factor"), PathEditorController.formatInfo);
                            hasDorroZaValue = true;
                        }

                        break;
                    case XmlNodeType.Text:
                        // Matching uses Contains on the joined path, so a rule fires at any
                        // nesting depth, e.g. "kml:Document:Folder:Placemark:Point:coordinates".
                        var pathName = string.Join(":", path);
                        if (pathName.Contains("Placemark:Point:coordinates"))
                        {
                            // KML lists longitude first: "2.5,41.3,0" gives lng 2.5 and lat 41.3,
                            // and any third value is ignored.
                            var nums = reader.Value.Split(',').Select(t => t.Trim()).Select(t => double.Parse(t, PathEditorController.formatInfo)).ToList();
                            latestMark.lat = nums[1];
                            latestMark.lng = nums[0];

                            // start is the first point in the file, whichever list it ends up in.
                            if (start == null)
                            {
                                start = latestMark;
                            }


                        }
                        if (pathName.Contains("Placemark:ExtendedData:gc:WeatherVariable"))
                        {
                            latestMark.Vars.Add(currentValue, double.Parse(reader.Value, PathEditorController.formatInfo));
                            hasDorroZaValue = true;
                        }
                        if (pathName.Contains("Placemark:TimeStamp:when"))
                        {
                            latestMark.SetTime(reader.Value);

                        }
                        // A blank folder name falls back to the translated default route name.
                        if (pathName.Contains("Folder:name") && isInputRoute)
                        {
                            if (!string.IsNullOrWhiteSpace(reader.Value))
                            {
                                Name = reader.Value;
                            }
                            else
                            {
                                Name = Translate.LatestRoute;
                            }
                        }
                        if (pathName.Contains("ExtendedData:gc:models:gc:model"))
                        {
                            myModels.Add(reader.Value);
                            hasDorroZaValue = true;
                        }
                        if (pathName.Contains("ExtendedData:gc:polar"))
                        {
                            Polar = reader.Value;
                            hasDorroZaValue = true;
                        }
                        if (pathName.Contains("ExtendedData:gc:WindFactor"))
                        {
                            WindFactor = double.Parse(reader.Value, PathEditorController.formatInfo);
                            hasDorroZaValue = true;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        path.RemoveAt(path.Count - 1);
                        // The Placemark is appended only when it closes, after all its child
                        // values have filled it.
                        if (reader.Name == "Placemark")
                        {
                            marks.Add(latestMark);
                        }
                        if (reader.Name == "Folder")
                        {
                            isInputRoute = false;
                        }
                        break;
                }
            }


            if (!hasDorroZaValue)
            {
                throw new Exception("This KML is not from DorroZa");
            }

            // Runs after parsing so GetModelName sees the WindFactor read from the file.
            Models = String.Join("\n", myModels.Select(t => GetModelName(t)));
            // set naming conventions
            double totalDistance = 0;
            double flyingDistance = 0;
            marks[0].name = "WP 1";
            for (int i = 1; i < marks.Count; i++)
            {
                // Actual route
                var currentDelta = Math.Abs(marks[i].lat - marks[i - 1].lat) + Math.Abs(marks[i].lng - marks[i - 1].lng);
                totalDistance += currentDelta;

                // Geodesic
                var currentGeoDelta = EditablePathOverlay.Distance(marks[i].lat, marks[i].lng, marks[i - 1].lat, marks[i - 1].lng);
                // Bearing from the previous waypoint to this one; the first mark keeps its
                // default.
                marks[i].cog = EditablePathOverlay.DegreeBearing(marks[i - 1].lat, marks[i - 1].lng, marks[i].lat, marks[i].lng);
                flyingDistance += currentGeoDelta;
                // Cumulative geodesic distance, e.g. legs of 3 and 4 give totals of 3 and then 7.
                marks[i].totalDist = flyingDistance;
                marks[i].deltaTotalDist = currentGeoDelta;

                marks[i].name = "WP " + (i + 1).ToString();

                // Seconds since the previous waypoint, from their time stamps.
                marks[i].deltaTime = (marks[i].date - marks[i - 1].date).TotalSeconds;
            }
            flyingDistance = 0;
            // Distance restarts for the input path, and its first point keeps a flyingDist of 0.
            for (int i = 0; i < originalPath.Count; i++)
            {
                var current = originalPath[i];
                if (i > 0)
                {
                    // Geodesic
                    var currentGeoDelta = EditablePathOverlay.Distance(originalPath[i].lat, originalPath[i].lng, originalPath[i - 1].lat, originalPath[i - 1].lng);

                    flyingDistance += currentGeoDelta;
                    current.deltaFlyingDist = currentGeoDelta;
                }

                current.flyingDist = flyingDistance;
                // With four points the names are Departure, WP 1, WP 2, Arrival; a single point is
                // named Departure.
                if (i == 0)
                {
                    current.name = Translate.Departure;
                }
                else if (i == originalPath.Count - 1)
                {
                    current.name = Translate.Arrival;
                }
                else
                {
                    current.name = "WP " + (i).ToString();
                }
            }

            // Uses the first mark's time stamp as the departure date.
            ExtendedName = string.Format(Translate.DepartingOn, Name, marks.First().date.ToString());


        }

        /// <summary>
        /// Maps a routing model name to the first known model with an area of that name; unknown
        /// names come back unchanged. With wind barbs and a WindFactor of 0.8, the polar-limited
        /// text gets "80".
        /// </summary>
        string GetModelName(string model)
        {
            var gribs = SquidShared.Model.All.Where(t => t.ModelAreas.Where(u => u.areaRoutingName == model).FirstOrDefault() != null).FirstOrDefault();
            if (gribs == null)
            {
                return model;
            }

            var hasWind = (gribs.Variables.Where(t => t.Representations.Contains(VariableRepresentation.Barb)).FirstOrDefault() != null);
            if (hasWind && WindFactor > 0)
            {
                return gribs.CleanName + " " + string.Format(Translate.PolarLimited, (WindFactor * 100).ToString("0"));
            }
            return gribs.CleanName;
        }


        /// <summary>
        /// Records the flag, then raises DorroZaGribManager's display-changed event.
        /// </summary>
        public void ShowInputPath(bool shouldShow)
        {
            IsInputRouteVisible = shouldShow;
            SquidShared.DorroZaGribManager.RaiseDisplayChangedEvent();
        }


    }
}
