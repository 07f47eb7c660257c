/*
 * Authenticates with either an email and password or a saved token and passes the outcome to ready
 * listeners. CheckUserInfo POSTs form-encoded arguments through CommonDownload.prepareRequest,
 * GetResponse stores the GC-Token header in token and returns the first body line, and
 * ExtractDataFromJson reads the authentication flag and subscription id and expiry pairs from it.
 * The whole call is synchronous and raises ready on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace SquidShared
{
    public class LogInConnection
    {
        string email;
        string password;
        string token;

        public delegate void LogInInfoReadyDelegate(string token, bool isUserOk, Dictionary<int, DateTime> subInfo);
        public event LogInInfoReadyDelegate ready;

        public LogInConnection(string email, string password)
        {
            this.email = email;
            this.password = password;
        }

        public LogInConnection(string token)
        {
            this.token = token;
        }

        public void CheckUserInfo()
        {
            try
            {
                string args;
                // A token, when present, takes precedence; a null email or password is sent as an
                // empty string.
                if (token == null)
                {
                    args = "email=" + Uri.EscapeDataString(email ?? "") + "&password=" + Uri.EscapeDataString(password ?? "");
                }
                else
                {
                    args = "token=" + Uri.EscapeDataString(token);
                }
                HttpWebRequest request = CommonDownload.prepareRequest("POST", "https://grib-server.example/squidmobile/authentication.php");
                byte[] body = System.Text.Encoding.ASCII.GetBytes(args);
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }

                JsonTextReader reader = new JsonTextReader(new StringReader(GetResponse(request)));

                ExtractDataFromJson(reader);
            } catch (WebException e)
            {
                // Rethrown as a new WebException with only the message, so status and response do
                // not reach the caller.
                throw new WebException(e.Message);
            }
        }

        void ExtractDataFromJson(JsonTextReader reader)
        {
            Dictionary<int, DateTime> subInfo = new Dictionary<int, DateTime>();
            bool isOk = Convert.ToBoolean(CommonTools.GetPropertyValueFromJson(reader, "authentification"));
            int i;
            DateTime expDate;
            // Reads id and expDate pairs until the reader reaches the end of input or of an array;
            // dates are parsed in en-GB day-month order, and ids of zero or below, or repeats, are
            // skipped so the first entry wins.
            while (!reader.TokenType.Equals(JsonToken.None) && !reader.TokenType.Equals(JsonToken.EndArray))
            {
                i = Convert.ToInt32(CommonTools.GetPropertyValueFromJson(reader, "id"));
                expDate = Convert.ToDateTime(CommonTools.GetPropertyValueFromJson(reader, "expDate"), System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                if (i > 0 && !subInfo.ContainsKey(i))
                {
                    subInfo.Add(i, expDate);
                }
            }
            if (ready != null)
            {
                ready(token, isOk, subInfo);
            }
        }

        public string GetResponse(HttpWebRequest request)
        {
            request.Proxy = null;
            WebResponse response = request.GetResponse();
            try
            {
                // When the header is missing GetValues returns null and FirstOrDefault throws, so
                // token becomes null; either way the stored token is overwritten and ready
                // receives the new value.
                token = response.Headers.GetValues("GC-Token").FirstOrDefault();   
            } catch
            {
                token = null;
            }
            BufferedStream objstreamarray = new BufferedStream(response.GetResponseStream());
            using (StreamReader objsreader = new StreamReader(objstreamarray))
            {
                // Only the first line of the body is returned, so a JSON reply spread over several
                // lines would be cut off.
                string webtext = objsreader.ReadLine();
                objsreader.Close();
                objstreamarray.Close();
                response.Close();
                return webtext;
            }
        }
    }
}
