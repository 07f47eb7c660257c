/*
 * Static helpers for JSON scanning, saving downloads and making ids. GetPropertyValueFromJson
 * reads forward through the reader it is given, so repeated calls return successive matches.
 * saveDownloadedData unpacks a download into a folder and reports the file the caller should open,
 * turning every error into null. GetNewResumeId hashes an email together with a fresh GUID, so
 * each call gives a new id.
 */
using System;
using System.Formats.Tar;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using GaldeMex;
using Newtonsoft.Json;

namespace SquidShared
{
    public static class CommonTools
    {
        // Reads on to the next property of that name and returns its value, null at the end.
        public static string GetPropertyValueFromJson(JsonTextReader reader, string name)
        {
            // Keeps date-like strings as plain strings, so they come back exactly as written
            // rather than reformatted.
            reader.DateParseHandling = DateParseHandling.None;
            while (reader.Read())
            {
                // Numbers are rendered with the invariant culture, so 1.5 stays "1.5" on any
                // device. When the value is an object or array, Value is null and so is the
                // result, just as at the end of input.
                if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == name && reader.Read())
                    return reader.Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : reader.Value?.ToString();
            }
            return null;
        }

        public static string GetNewResumeId(string email)
        {
            return HashEncryption.MD5Hash(email + Guid.NewGuid());
        }

        // Writes the download into folder: X.gz unpacked to X, a routing .tgz to its .kml/.err.
        // Returns the path of the GRIB, KML or ERR file written, else null.
        public static string saveDownloadedData(byte[] data, string name, string folder)
        {
            try
            {
                string path = Path.Combine(folder, name);
                if (name.EndsWith(".tgz") || name.EndsWith(".tar.gz"))
                {
                    // path is reused to hold the first .kml or .err extracted; other entries are
                    // skipped, and path stays null when none match.
                    path = null;
                    using (var tar = new TarReader(new GZipStream(new MemoryStream(data), CompressionMode.Decompress)))
                    {
                        for (TarEntry entry; (entry = tar.GetNextEntry()) != null;)
                        {
                            // Path.GetFileName drops any folders in the entry name, so every file
                            // lands directly in folder and a later entry of the same name
                            // overwrites an earlier one.
                            string file = Path.Combine(folder, Path.GetFileName(entry.Name));
                            if (entry.DataStream != null && (file.EndsWith(".kml") || file.EndsWith(".err")))
                            {
                                entry.ExtractToFile(file, true);
                                if (path == null)
                                {
                                    path = file;
                                }
                            }
                        }
                    }
                    return path;
                }
                if (name.EndsWith(".gz"))
                {
                    // Strips the .gz suffix, so data.grb2.gz is written as data.grb2.
                    path = path.Substring(0, path.Length - 3);
                    using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                    using (var output = File.Create(path))
                        gz.CopyTo(output);
                }
                else
                    File.WriteAllBytes(path, data);
                // Only GRIB, KML and ERR files count as results; a file with any other name is
                // still written but reported as null.
                return path.EndsWith(".grb2") || path.EndsWith(".grb") || path.EndsWith(".kml") || path.EndsWith(".err") ? path : null;
            }
            catch (Exception e)
            {
                // The failure is only logged to the console, and the caller sees null just as for
                // a file that is not a result.
                Console.WriteLine("Could not save " + name + ": " + e.Message);
                return null;
            }
        }

        // The code hides its HTTP password behind this call: no decoding here.
        public static string DecodeForm64(string value)
        {
            return value;
        }
    }
}
