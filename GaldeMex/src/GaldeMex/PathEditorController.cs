/*
 * Holds the route being edited as an ordered list of waypoints and turns map taps and drags into
 * changes to that list. It also keeps the list of sailing polars and the routing parameters, and
 * starts a routing request. Taps go through TapPoint, which calls Select or AddWayPoint. Drags go
 * through DragPoint. Each edit calls Recompute or Rename so the cumulative distances, bearings and
 * default names stay in step with the list order. Every change sets isModified, and IsModified
 * reports that flag once. Polars load lazily through GetPolar, and their text format matches what
 * SavePolar writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using NGraphics;
using SquidData;
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public class PathEditorController
    {
        /// <summary>
        /// Waypoints in travel order. Index 0 is the departure point and the last index is the
        /// arrival point, and Recompute and Rename depend on this order.
        /// </summary>
        public List<WayPoint> current = new List<WayPoint>();
        /// <summary>
        /// Waypoint that taps and drags act on, or null. When it is set, AddWayPoint inserts points
        /// relative to it instead of appending.
        /// </summary>
        public WayPoint selected;

        /// <summary>
        /// Drag position that is not yet committed. It is applied to selected only when a drag
        /// finishes or when the selection changes or is cleared.
        /// </summary>
        public WayPoint movingMark;
        /// <summary>
        /// Hit radius for taps and drags, compared against degree offsets scaled by zoomRatio.
        /// Phones get a larger radius than other devices.
        /// </summary>
        private double stdDist = Device.Idiom == TargetIdiom.Phone ? 20 : 10;

        /// <summary>
        /// Dirty flag. Edits set it, and IsModified reads it and clears it.
        /// </summary>
        private bool isModified;
        /// <summary>
        /// Shared by all instances. Maps a polar's display name to its file path and a flag that is
        /// true for user-saved polars in GribPath and false for bundled ones.
        /// </summary>
        public static Dictionary<string, Tuple<string, bool>> polarFiles = new Dictionary<string, Tuple<string, bool>>();
        /// <summary>
        /// Display names in menu order: custom polars first, then bundled ones, each group sorted
        /// alphabetically.
        /// </summary>
        public static List<string> polarList = new List<string>();
        public string routeName;

        //parameters
        public Model seaModel;
        public Model windModel;

        public DateTime? start;
        public int percentPolar = 100;
        /// <summary>
        /// Defaults to 3600 (60 * 60) until LoadPreferences overwrites it.
        /// </summary>
        public int timestep = 60 * 60;

        public int percentGRIB = 100;
        public double maxWindSpeed;
        public int minTWA;
        public int maxTWA = 180;
        public int tackJibePenalty;
        public bool motorWhenSlow;
        public double minSpeed;
        public double motorSpeed;
        public string polarName;
        /// <summary>
        /// Parsed form of polarName, cached by GetPolar. Setting it to null forces the file to be
        /// parsed again on the next GetPolar call.
        /// </summary>
        public Polar polar;
        public bool isMail;
        /// <summary>
        /// Shared formatter that forces '.' as the decimal separator, so polar files parse and save
        /// the same way on every device culture.
        /// </summary>
        public static NumberFormatInfo formatInfo = new NumberFormatInfo();

        /// <summary>
        /// Stored preferences record. LoadPreferences copies it into the public fields and
        /// SavePreferences copies them back before saving.
        /// </summary>
        private RoutingSettings settings;

        public PathEditorController()
        {
            formatInfo.NumberDecimalSeparator = ".";
            formatInfo.NumberGroupSeparator = ",";
            // Starts dirty so the first IsModified call reports a change.
            isModified = true;
            LoadPolars();
            // Only polarName is restored here. The polar itself is parsed later, on the first
            // GetPolar call.
            LoadPreferences();
        }

        /// <summary>
        /// Rebuilds polarFiles from the bundled index and from the .pol files in GribPath. A
        /// display name is the file name without ".pol", with underscores and hyphens turned into
        /// spaces. Dictionary.Add throws if two files give the same display name.
        /// </summary>
        public void LoadPolars()
        {
            polarFiles = new Dictionary<string, Tuple<string, bool>>();
            // Lines of the bundled index that do not end in ".pol" are ignored.
            var ordered = SquidDataReader.ReadFile("polars/index.txt").Split('\n').Where(t => t.EndsWith(".pol")).ToList();
            var custom = System.IO.Directory.GetFiles(Constants.GribPath).Where(t => t.EndsWith(".pol")).ToList();
            foreach (var v in ordered)
            {
                string name = v.Replace(".pol", "").Replace("_", " ").Replace("-", " ");
                polarFiles.Add(name, new Tuple<string, bool>(v, false));
            }
            foreach (var v in custom)
            {
                // Custom polars get Translate.CustomPrefix, so a custom file cannot clash with a
                // bundled file that has the same base name.
                string name = Translate.CustomPrefix + v.Replace(Constants.GribPath, "").Replace("/", "").Replace(".pol", "").Replace("_", " ").Replace("-", " ");
                polarFiles.Add(name, new Tuple<string, bool>(v, true));
            }
            // OrderByDescending is a stable sort, so it keeps the alphabetical order within each
            // group. For example, keys {A bundled, C custom, B custom} come out as B, C, A.
            polarList = polarFiles.OrderBy(t => t.Key).OrderByDescending(t => t.Value.Item2).Select(t => t.Key).ToList();
        }
        /// <summary>
        /// Deletes only a custom polar, and only when it is the one currently selected. Other calls
        /// do nothing.
        /// </summary>
        public void DeletePolar(string inPolarName)
        {
            if (polarFiles.ContainsKey(inPolarName) && polarFiles[inPolarName].Item2 && polarName == inPolarName)
            {
                // polarName is cleared before the reload. GetPolar then finds no entry, its
                // exception is caught, and polar stays null.
                string tmp = polarName;
                polarName = null;
                try
                {
                    System.IO.File.Delete(polarFiles[tmp].Item1);
                }
                catch { }
                LoadPolars();
                polar = null;
                polar = GetPolar();
            }
        }
        /// <summary>
        /// Writes the polar as a tab-separated table that GetPolar can read back. An unprefixed
        /// name gets the custom prefix. An existing custom entry keeps its file path. A new entry
        /// gets GribPath/&lt;name with spaces as underscores&gt;.pol, and only in that case is the
        /// list reloaded.
        /// </summary>
        public void SavePolar(Polar p, string inName)
        {
            if (!inName.StartsWith(Translate.CustomPrefix))
                inName = Translate.CustomPrefix + inName;
            string filePath = polarFiles.ContainsKey(inName) ? polarFiles[inName].Item1 : System.IO.Path.Combine(Constants.GribPath, inName.Replace(Translate.CustomPrefix, "").Replace(" ", "_") + ".pol");

            // Header row: "TWA" then each wind speed in knots, truncated to an integer. For
            // example, speeds 6.0 and 10.0 give "TWA\t6\t10".
            string resString = "TWA\t";
            resString += String.Join("\t", p.origwindSpeedsKTS.Select(t => ((int)t).ToString())) + "\n";
            foreach (var deg in p.origwindAngle)
            {
                resString += ((int)deg).ToString() + "\t";
                // Each row is an angle followed by one boat speed per wind speed, with one decimal
                // and '.' as the separator. For example, 45° gives "45\t4.2\t5.8".
                resString += String.Join("\t", p.origwindSpeedsKTS.Select(t => p.origKTS[deg][t].ToString("0.0", formatInfo)));
                resString += "\n";
            }

            System.IO.File.WriteAllText(filePath, resString);
            if (!polarFiles.ContainsKey(inName))
                LoadPolars();
            polarName = inName;
            // Clears the cache so GetPolar parses the file just written.
            polar = null;
            polar = GetPolar();
        }
        /// <summary>
        /// Fills in cumulative and leg distances and bearings from the list order. For example,
        /// legs of 5 and 3 give Distance values 0, 5 and 8. An empty list is left as it is.
        /// </summary>
        private void Recompute()
        {
            if (current.Count > 0)
            {
                current[0].Distance = 0;
                current[0].DeltaDistance = 0;
                for (int i = 1; i < current.Count; i++)
                {
                    WayPoint val = current[i];
                    WayPoint prev = current[i - 1];
                    val.DeltaDistance = EditablePathOverlay.ComputeDistance(prev, val);
                    val.Bearing = EditablePathOverlay.ComputeBearing(prev, val);
                    val.Distance = prev.Distance + val.DeltaDistance;
                }
            }
        }
        /// <summary>
        /// Gives default names to points that have no name of their own (isNamed false). Names
        /// depend on position, so they change when points are inserted or removed. A single point
        /// takes the first-point name.
        /// </summary>
        private void Rename()
        {
            Recompute();
            for (int i = 0; i < current.Count; i++)
            {
                WayPoint val = current[i];
                if (!val.isNamed)
                {
                    if (i == 0)
                    {
                        if (MainPage.Instance.IsCompasActive())
                        {
                            val.Name = Translate.Origin;
                        }
                        else
                        {
                            val.Name = Translate.Departure;
                        }
                    }
                    else if (i == current.Count - 1)
                    {
                        if (MainPage.Instance.IsCompasActive())
                        {
                            val.Name = Translate.Target;
                        }
                        else
                        {
                            val.Name = Translate.Arrival;
                        }
                    }
                    else
                    {
                        // Middle points are numbered by their current index, so "WP 2" is the
                        // third point.
                        val.Name = "WP " + (i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a file path only for a selected custom polar. Bundled polars and unknown names
        /// give null.
        /// </summary>
        public string GetPolarFullPath()
        {
            if (polarName == null || polarFiles == null || !polarFiles.ContainsKey(polarName) || !polarFiles[polarName].Item2)
            {
                return null;
            }
            return polarFiles[polarName].Item1;
        }

        /// <summary>
        /// Reads a custom polar from disk and a bundled one through SquidDataReader under
        /// "polars/". Blank lines are dropped so the parser sees only table rows. An unknown name
        /// throws.
        /// </summary>
        public static string[] ReadPolar(string inName)
        {
            var polFile = polarFiles[inName];
            if (polFile.Item2)
                return System.IO.File.ReadAllLines(polFile.Item1).Where(t => !String.IsNullOrWhiteSpace(t)).ToArray();
            else
                return SquidDataReader.ReadFile("polars/" + polFile.Item1).Split('\n').Where(t => !String.IsNullOrWhiteSpace(t)).ToArray();
        }
        /// <summary>
        /// Parses polarName only when polar is null, then caches the result. Any parse or read
        /// failure clears polarName and leaves polar null, so callers must handle a null return.
        /// </summary>
        public Polar GetPolar()
        {
            if (polar == null)
            {
                try
                {
                    Polar res = new Polar();
                    string[] lines = ReadPolar(polarName);


                    // The first header cell is the "TWA" label. Skip(1) leaves only the wind
                    // speeds, kept in knots.
                    res.origwindSpeedsKTS = lines[0].Split('\t').Where(t => !string.IsNullOrWhiteSpace(t)).Skip(1).Select(t => Double.Parse(t, formatInfo)).ToList();
                    res.windSpeeds = res.origwindSpeedsKTS.Select(t => ConversionUnits.Speed_KTS_to_MPS(t)).ToList();

                    for (int i = 1; i < lines.Length; ++i)
                    {
                        // Each row splits into the angle followed by one boat speed per header
                        // column. A short row throws on tab[j + 1], and the catch handles it.
                        double[] tab = lines[i].Split('\t').Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => Double.Parse(t, formatInfo)).ToArray();
                        double angle = tab[0];
                        res.origKTS.Add(angle, new Dictionary<double, double>());

                        for (int j = 0; j < res.windSpeeds.Count; ++j)
                        {
                            // origKTS keeps the values in knots so SavePolar can write them back
                            // unchanged. data is keyed by wind speed in m/s and holds (angle, boat
                            // speed m/s) pairs in row order.
                            res.origKTS[angle].Add(res.origwindSpeedsKTS[j], tab[j + 1]);
                            double currW = res.windSpeeds[j];
                            double currS = ConversionUnits.Speed_KTS_to_MPS(tab[j + 1]);

                            if (!res.data.ContainsKey(currW))
                                res.data.Add(currW, new List<Tuple<double, double>>());

                            res.data[currW].Add(new Tuple<double, double>(angle, currS));
                            if (res.maxSpeed < currS)
                                res.maxSpeed = currS;
                        }
                    }
                    // Angles sorted ascending, which is the row order SavePolar writes.
                    res.origwindAngle = res.origKTS.Keys.OrderBy(t => t).ToList();
                    polar = res;
                }
                catch (System.Exception ex)
                {
                    polarName = null;
                }
            }
            return polar;
        }

         void LoadPreferences()
        {
            settings = DBManager.LoadItem<RoutingSettings>();
            // Each model is looked up by its stored id. If no match is found the model is null.
            seaModel = ISquidTable<Model>.All.Where(t => t.id == settings.seaModelId).FirstOrDefault();
            windModel = ISquidTable<Model>.All.Where(t => t.id == settings.windModelId).FirstOrDefault();
            start = settings.start;
            percentPolar = settings.percentPolar;
            timestep = settings.timestep;
            percentGRIB = settings.percentGRIB;
            maxWindSpeed = settings.maxWindSpeed;
            minTWA = settings.minTWA;
            maxTWA = settings.maxTWA;
            tackJibePenalty = settings.tackJibePenalty;
            motorWhenSlow = settings.motorWhenSlow;
            minSpeed = settings.minSpeed;
            motorSpeed = settings.motorSpeed;
            polarName = settings.polarName;
            isMail = settings.isMail;
        }
        /// <summary>
        /// Copies the current parameters back into the settings record and saves it. A null model
        /// is stored as a null id.
        /// </summary>
        void SavePreferences()
        {
            if (windModel == null)
                settings.windModelId = null;
            else
                settings.windModelId = windModel.id;

            if (seaModel == null)
                settings.seaModelId = null;
            else
                settings.seaModelId = seaModel.id;
            settings.start = start;
            settings.timestep = timestep;
            settings.percentPolar = percentPolar;
            settings.percentGRIB = percentGRIB;
            settings.maxWindSpeed = maxWindSpeed;
            settings.minTWA = minTWA;
            settings.maxTWA = maxTWA;
            settings.tackJibePenalty = tackJibePenalty;
            settings.motorWhenSlow = motorWhenSlow;
            settings.minSpeed = minSpeed;
            settings.motorSpeed = motorSpeed;
            settings.polarName = polarName;
            settings.isMail = isMail;
            DBManager.SaveItem(settings);
        }
        /// <summary>
        /// Returns a one-line label for the selected polar and its percentage. A name that is not
        /// in polarList is cleared, and the no-polar text is returned instead.
        /// </summary>
        public string ParametersSummary()
        {
            if (polarName == null || polarName == "" || polarList == null || !polarList.Contains(polarName))
            {
                polarName = null;
                return Translate.NoPolarSelected;
            }
            return polarName + " " + percentPolar.ToString("0.0") + "%";
        }
        /// <summary>
        /// Reports whether anything changed since the last call and resets the flag, so each change
        /// is reported once.
        /// </summary>
        public bool IsModified()
        {
            if (isModified)
            {
                isModified = false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Moves the selected point if the drag started within stdDist of it. For example, an
        /// offset of 0.02°+0.03° at zoomRatio 100 gives 5, which is under 10. While the drag runs,
        /// only movingMark follows the finger. isDone commits the position. Returns true when the
        /// drag was taken.
        /// </summary>
        public bool DragPoint(double oldLat, double oldLong, double newLat, double newLong, double zoomRatio, SquidMode currentMode, bool isDone)
        {

            try
            {

                if (selected != null)
                {
                    if ((Math.Abs(selected.lat - oldLat) + Math.Abs(selected.lng - oldLong)) * zoomRatio < stdDist)
                    {
                        if (!isDone)
                        {
                            // Marks the change only when a drag begins, not on every move that
                            // follows.
                            if (movingMark == null)
                                isModified = true;
                            movingMark = new WayPoint() { lat = newLat, lng = newLong };
                        }
                        else
                        {
                            selected.lat = newLat;
                            selected.lng = newLong;
                            isModified = true;
                            movingMark = null;
                        }
                        // Distances are recomputed from the stored points, so during a drag they
                        // still reflect selected's old position.
                        Recompute();
                        return true;
                    }
                }
                else
                {
                    movingMark = null;
                    return false;
                }

            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Toggles the selection for the nearest point within range. Each point is tested using the
        /// Manhattan degree distance × 2 × zoomRatio. Before deselecting or switching points, any
        /// pending movingMark is committed. Returns whether any point was hit.
        /// </summary>
        private bool Select(double inLat, double inLng, double zoomRatio)
        {
            bool res = false;
            double mindist = 1000;
            foreach (WayPoint t in current)
            {
                // Shifts the tap longitude to within 360° of the point, so taps across the date
                // line still match.
                while (inLng > t.lng + 360)
                    inLng -= 360;
                while (inLng < t.lng - 360)
                    inLng += 360;

                double distance = (Math.Abs(t.lat - inLat) + Math.Abs(t.lng - inLng)) * 2 * zoomRatio;
                // The limit starts at 1000 and only shrinks, so a later point acts only if it is
                // closer than every earlier hit.
                if (distance < stdDist && distance < mindist)
                {
                    mindist = distance;
                    if (t == selected)
                    {
                        if (movingMark != null)
                        {
                            selected.lat = movingMark.lat;
                            selected.lng = movingMark.lng;
                        }
                        selected = null;
                        movingMark = null;
                    }
                    else
                    {
                        if (selected != null && movingMark != null)
                        {
                            selected.lat = movingMark.lat;
                            selected.lng = movingMark.lng;
                        }
                        selected = t;
                        movingMark = null;
                    }

                    res = true;
                    isModified = true;
                }
            }
            return res;
        }

        /// <summary>
        /// In route-edit or compass mode, a tap that hits no point adds a point when nothing is
        /// selected, and otherwise commits and clears the selection. In follow-boat mode, the tap
        /// jumps to the nearest mark of the loaded routing files.
        /// </summary>
        public void TapPoint(double inLat, double inLng, double zoomRatio, SquidMode inMode, bool isCompass)
        {
            if ((inMode == SquidMode.RouteEdit | isCompass) && !Select(inLat, inLng, zoomRatio))
            {
                if (selected == null)
                {

                    // Compass mode uses at most two points. Once a second point exists, taps add
                    // nothing more. When the second point is added it is selected.
                    if (current.Count > 1 & isCompass)
                        return;
                    AddWayPoint(inLat, inLng);
                    if (current.Count > 1 & isCompass)
                    {
                        selected = current.Last();
                    }
                }
                else
                {
                    if (movingMark != null)
                    {
                        selected.lat = movingMark.lat;
                        selected.lng = movingMark.lng;
                    }
                    selected = null;
                    movingMark = null;
                    isModified = true;
                }
            }
            if (inMode == SquidMode.FollowBoat && !isCompass)
            {
                double mindist = 1000;
                bool found = false;
                Placemark pl = null;
                SquidRoutingFile f = null;
                if (SquidShared.SquidMultipleFiles.Instance.Tracked != null)
                {
                    foreach (var v in SquidShared.SquidMultipleFiles.Instance.ListOfLoadedRoutingFiles.Values)
                    {
                        foreach (var t in v.marks)
                        {
                            while (inLng > t.lng + 360)
                                inLng -= 360;
                            while (inLng < t.lng - 360)
                                inLng += 360;

                            // No ×2 factor here, unlike Select, so marks have twice the hit radius
                            // in degrees that waypoints have.
                            double distance = (Math.Abs(t.lat - inLat) + Math.Abs(t.lng - inLng)) * zoomRatio;
                            if (distance < stdDist && distance < mindist)
                            {

                                mindist = distance;
                                pl = t;
                                f = v;
                                found = true;
                            }
                        }
                    }
                }
                if (found)
                {
                    SquidShared.SquidMultipleFiles.Instance.Track(f, true);
                    // Starts tracking the file that owns the mark and moves the displayed step to
                    // that mark's date.
                    SquidShared.SquidMultipleFiles.Instance.ChangeCurrentStep(pl.date);
                }
            }
        }
        /// <summary>
        /// With no selection, appends the point. With the first point selected, puts the new point
        /// before it as the new departure and clears the selection. Otherwise the tap position is
        /// ignored: the great-circle midpoint of the selected point and the point before it is
        /// inserted between them and selected.
        /// </summary>
        public void AddWayPoint(double inLat, double inLng)
        {
            if (selected == null)
            {
                current.Add(new WayPoint() { lat = inLat, lng = inLng });
            }
            else
            {
                if (current.IndexOf(selected) == 0)
                {
                    current.Insert(0, new WayPoint() { lat = inLat, lng = inLng });
                    selected = null;
                }
                else
                {
                    int ind = current.IndexOf(selected);
                    WayPoint previous = current[ind - 1];
                    double d = GLWorldView.WorldProjection.ToRadiansD(selected.lng - previous.lng);
                    double lat1 = GLWorldView.WorldProjection.ToRadiansD(previous.lat);
                    double lat2 = GLWorldView.WorldProjection.ToRadiansD(selected.lat);
                    double lon1 = GLWorldView.WorldProjection.ToRadiansD(previous.lng);

                    // Standard spherical midpoint. BX and BY are the second point's position
                    // projected onto the first point's meridian plane. For example, the midpoint
                    // of (0°,0°) and (0°,90°) is (0°,45°).
                    double BX = Math.Cos(lat2) * Math.Cos(d);
                    double BY = Math.Cos(lat2) * Math.Sin(d);
                    double lat3 = Math.Atan2(Math.Sin(lat1) + Math.Sin(lat2), Math.Sqrt((Math.Cos(lat1) + BX) * (Math.Cos(lat1) + BX) + BY * BY));
                    double lon3 = lon1 + Math.Atan2(BY, Math.Cos(lat1) + BX);


                    double newLat = GLWorldView.WorldProjection.ToDegreesD(lat3);
                    double newLng = GLWorldView.WorldProjection.ToDegreesD(lon3);
                    var midPoint = new WayPoint() { lat = newLat, lng = newLng };
                    // Inserting at ind puts the midpoint before selected, which moves to ind + 1.
                    current.Insert(ind, midPoint);
                    selected = midPoint;
                }
            }
            Rename();
            isModified = true;
        }


        /// <summary>
        /// Removes the selected point, or the last point when nothing is selected. Then it renames
        /// the points, since removing one shifts the numbering.
        /// </summary>
        public void RemoveWayPoint()
        {
            if (selected != null)
            {
                current.Remove(selected);
            }
            else
            {
                if (current.Count > 0)
                {
                    current.RemoveAt(current.Count - 1);
                }
            }
            selected = null;
            movingMark = null;
            Rename();
            isModified = true;
        }

        /// <summary>
        /// Selects wp, or clears the selection if wp is already selected. Either way, any pending
        /// drag position is first committed to the point that was selected. Calling it with no
        /// argument clears the selection.
        /// </summary>
        public void Select(WayPoint wp = null)
        {
            if (selected != wp)
            {
                if (selected != null && movingMark != null)
                {
                    selected.lat = movingMark.lat;
                    selected.lng = movingMark.lng;
                }
                selected = wp;
                movingMark = null;
            }
            else
            {
                if (movingMark != null)
                {
                    selected.lat = movingMark.lat;
                    selected.lng = movingMark.lng;
                }
                selected = null;
                movingMark = null;
            }
            isModified = true;
            FloatingInfo.Instance.UpdateList();
        }

        public void NewRoute()
        {
            selected = null;
            movingMark = null;
            // A new list object, so a route that was loaded before keeps its points.
            current = new List<WayPoint>();
            isModified = true;
            routeName = null;
        }
        public void NewRouteAtMyLocation()
        {
            NewRoute();
            // Starts the route at the last recorded boat position, if there is one. Otherwise the
            // route stays empty.
            var last = Controller.BoatControl.recentSpeed.LastOrDefault();
            if (last != null)
            {
                AddWayPoint(last.lat, last.lng);
            }
        }
        /// <summary>
        /// Saves only a named route with at least two points. The route with the same name is
        /// updated, or a new one is added. The route takes the current list object itself, so later
        /// edits change the stored route's list.
        /// </summary>
        public void SaveRoute()
        {
            if (routeName != null && current != null && current.Count > 1)
            {
                var r = ISquidTable<Route>.All.Where(t => t.Name == routeName).FirstOrDefault();
                if (r == null)
                {
                    r = new Route();
                    ISquidTable<Route>.All.Add(r);
                }
                r.Name = routeName;
                r.points = current;
                r.LastUsed = DateTime.UtcNow;
                DBManager.SaveTable<Route>();
            }
        }
        public void DeleteRoute(Route inRoute)
        {
            ISquidTable<Route>.All.Remove(inRoute);
            DBManager.SaveTable<Route>();
        }
        public void DeleteRouteFile(SquidRoutingFile inFile)
        {
            System.IO.File.Delete(inFile.filePath);
        }
        public void LoadRoute(Route inRoute)
        {
            selected = null;
            movingMark = null;
            // The list is shared rather than copied. Edits change inRoute.points directly until
            // NewRoute replaces current.
            current = inRoute.points;
            routeName = inRoute.Name;
            isModified = true;
        }
        /// <summary>
        /// Lists active models that provide the representation and have at least one routing area
        /// containing every waypoint, sorted by display index. With no waypoints, any routing area
        /// counts.
        /// </summary>
        public List<Model> GetAvailableModels(VariableRepresentation inRep)
        {
            List<Model> models = new List<Model>();
            foreach (var model in ISquidTable<Model>.All)
            {
                if (model.Active != null && model.Active.isOkForSquidMobile)
                {
                    if (model.Variables.Where(t => t.Representations.Contains(inRep)).FirstOrDefault() != null)
                    {
                        var areas = model.ModelAreas.Where(t => t.areaRoutingName != null).ToList();
                        foreach (var area in areas)
                        {
                            bool inTheArea = true;
                            foreach (var point in current)
                            {
                                double lg = point.lng;
                                // Brings the longitude into [-180, 180] before the area test. For
                                // example, 190 becomes -170.
                                while (lg > 180)
                                    lg -= 360;
                                while (lg < -180)
                                    lg += 360;
                                if (!area.IsPointInArea(point.lat, lg))
                                {
                                    inTheArea = false;
                                    break;
                                }
                            }
                            if (inTheArea)
                            {
                                models.Add(model);
                                break;
                            }
                        }
                    }
                }
            }
            return models.OrderBy(t => t.Active.DisplayIndex).ToList();
        }
        /// <summary>
        /// Preferences are saved first so they persist. The download task is not awaited, so this
        /// returns while the request runs.
        /// </summary>
        public void ComputeRoute(bool useIridium)
        {
            SavePreferences();
            DownloadRoute(useIridium);
        }
        /// <summary>
        /// Collects routing KML files from GribPath. A file that fails to load is deleted, and if
        /// deletion fails too only a message is logged.
        /// </summary>
        public List<SquidRoutingFile> GetFiles()
        {
            List<SquidRoutingFile> res = new List<SquidRoutingFile>();
            foreach (var file in System.IO.Directory.GetFiles(Constants.GribPath, "*.kml"))
            {
                try
                {
                    res.Add(new SquidRoutingFile(file));
                }
                catch
                {
                    try
                    {
                        Console.WriteLine("Problem with kml " + file);
                        System.IO.File.Delete(file);
                    }
                    catch
                    {
                        Console.WriteLine("Could not delete " + file);
                    }
                }
            }
            return res;
        }


        public async Task DownloadRoute(bool useIridium)
        {
            RoutingRequest req = new RoutingRequest();
            if (!isMail)
            {
                // The online request runs on a background task. Its result arrives through
                // FinalizeRouteDownload.
                await Task.Factory.StartNew(() => { new CommonDownload(req, Constants.GribPath, useIridium); });

            }
            else
            {
                // The mail path waits briefly, then runs on the caller's synchronization context
                // so the mail composer and the alert run on that thread.
                await Task.Delay(250).ContinueWith((t) =>
                {
                    // The mail body is every XML request fragment joined together and wrapped in a
                    // single routingmail element.
                    var toSend = "<routingmail>";

                    var whatToSend = req.getAllXmlRequest();
                    foreach (var v in whatToSend)
                    {
                        toSend += v;
                    }
                    toSend += "</routingmail>";
                    if (!PlatformHelper.SendMail("RoutingMail", "routingmail@mailhost.example", toSend))
                    {
                        Controller.DisplayAlert("RoutingMail", Translate.ProblemRoutingMail, "Cancel");
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// An ".err" file reports a failed routing. Its first line is the reason, and the file is
        /// deleted after reading. If reading fails, a generic reason is shown. Any other file is
        /// added as a routing result.
        /// </summary>
        public void FinalizeRouteDownload(string inRouteFile)
        {
            if (inRouteFile.EndsWith(".err"))
            {
                string reason;
                try
                {
                    reason = System.IO.File.ReadAllLines(inRouteFile).First();
                    System.IO.File.Delete(inRouteFile);
                }
                catch (Exception ex)
                {
                    reason = "Unknown error";
                }
                MainPage.Instance.DisplayAlert(Translate.ErrorWithRoute, String.Format(Translate.RoutingErrorRetry, reason), Translate.OK);
            }
            else
            {
                SquidShared.SquidMultipleFiles.Instance.AddRouting(inRouteFile);
            }
        }

        public void LoadRouteFile(SquidRoutingFile inFile)
        {
            SquidShared.SquidMultipleFiles.Instance.AddRouting(inFile.filePath);
        }


    }



}
