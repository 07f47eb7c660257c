/*
 * One request per model area that meets the asked area; fileName is that area's name. Layout
 * (one line, no '&' nor '+': it is posted form-encoded; Controller turns every "gz" into "no"):
 * <grib_request><model>LIB</model><area name="ZONE NAME" top="50" left="-10" bottom="40" right="10" />
 * <steps>0,3,6</steps><variable id="1" alias="10u,10v" param1="UGRD" param2="VGRD" level="10" type_level="103" />...
 * <compression>gz</compression></grib_request>
 * Bounds are the part of the asked area inside the zone, in degrees (east and north positive).
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SquidShared
{
    public class GribRequest : Requests
    {
        public GribRequest(bool isMail, List<Variable> variables, List<string> steps, Area area, List<Area> modelAreas)
        {
            xmlRequest = new List<string>();
            fileName = new List<string>();
            foreach (Area zone in modelAreas)
            {
                Area part = area.getIntersectionArea(zone);
                if (part == null)
                    continue;
                string model = ISquidTable<Model>.All.FirstOrDefault(m => m.ModelAreas.Any(a => a.areaName == zone.areaName))?.LIB;
                string xml = string.Format(CultureInfo.InvariantCulture,
                    "<grib_request><model>{0}</model><area name=\"{1}\" top=\"{2}\" left=\"{3}\" bottom=\"{4}\" right=\"{5}\" /><steps>{6}</steps>",
                    model, zone.areaName, part.nwLat, part.nwLon, part.seLat, part.seLon, string.Join(",", steps));
                foreach (Variable v in variables)
                    xml += string.Format("<variable id=\"{0}\" alias=\"{1}\" param1=\"{2}\" param2=\"{3}\" level=\"{4}\" type_level=\"{5}\" />",
                        v.id, v.Alias, v.Param1, v.Param2, v.Level, v.TypeLevel);
                xmlRequest.Add(xml + "<compression>gz</compression></grib_request>");
                fileName.Add(zone.areaName);
            }
        }
    }
}
