/*
 * Reads a bundled Android asset fully into a string through DeviceInfo.Assets; BaseURL is the file
 * URL prefix those assets sit under.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using Android.Content.Res;
using GaldeMex.Droid;

namespace SquidData
{
    public static class SquidDataReader
    {
        public static string BaseURL = "file:///android_asset/";

        public static string ReadFile(string inName)
        {
            string result;
            using (StreamReader reader = new StreamReader(DeviceInfo.Assets.Open(inName)))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }
    }
}
