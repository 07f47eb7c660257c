/*
 * Writes the boat's recorded points to filePath as a KML file. A fixed document header is followed
 * by one placemark per point, named WP1, WP2 and so on, and any existing file is replaced.
 */
using System.IO;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GaldeMex
{
    public class SquidTraceFile
    {
        public string filePath;

        public SquidTraceFile(string inFilePath)
        {
            filePath = inFilePath; 
        }

        public void Save()
        {
            string theText = "";
            theText += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"+
 "<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gc=\"http://www.routing-vendor.example/gc\">\n"+
 "<Document>\n"+
 "<name>SquidMobile</name>\n"+
 "<description>\n"+
 "    Powered by Northwind Routing (http://www.routing-vendor.example)\n"+
 "</description>\n"+
 "<Folder>\n"+
 "    <name>My Route</name>\n"+
 "    <description></description>\n";

            int i = 1;
            foreach (RecordPoint p in Controller.BoatControl.recorded)
            {
                // KML coordinates are longitude first, each with five decimals in
                // PathEditorController.formatInfo; e.g. 2.5 and 48.25 become 2.50000, 48.25000.
                theText += " <Placemark>\n"+
 "        <name>WP"+ (i++)+"</name>\n"+
 "        <Point>\n"+
 "            <coordinates>"+ p.lng.ToString("0.00000",PathEditorController.formatInfo) + ", " + p.lat.ToString("0.00000",PathEditorController.formatInfo) + "</coordinates>\n"+
 "        </Point>\n"+
 "    </Placemark>\n";
            }

            theText += "</Folder>\n</Document>\n</kml>\n";
            File.WriteAllText(filePath, theText);
        }
    }
}
