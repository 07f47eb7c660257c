/*
 * Drives a satellite terminal through SOAP calls to its local SDK endpoint: checking it answers,
 * waiting for signal, and opening or closing its Internet data call. Each operation builds an XML
 * envelope as a string, posts it through PerformQuery with the matching SOAPAction, and parses the
 * reply with LINQ to XML. getStatus replies are merged into the shared Status dictionary, which
 * later code reads by key. ConnectionStatus holds a readable progress message, and
 * ShouldStopEverything, set by Abort, ends the wait loops early. Public operations call
 * ConnectToIridiumGo first when IsConnected is false and throw NoIridiumFoundException if it
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace VelroNor
{
    /// <summary>
    /// Thrown by WaitForSignal, EstablishInternetConnection and CloseInternetConnection when their
    /// ConnectToIridiumGo call returns false.
    /// </summary>
    public class NoIridiumFoundException : Exception
    {
        public NoIridiumFoundException() : base("Could not connect to Iridium Go")
        {
            
        }
    }

    /// <summary>
    /// Thrown by WaitForInternet when polling ends on a state other than 4 and no abort is set.
    /// </summary>
    public class NoSatelliteFoundException : Exception
    {
        public NoSatelliteFoundException() : base("Signal is too low")
        {

        }

    }

    public class GCIridium
    {
        /// <summary>
        /// Set by ConnectToIridiumGo: true when both of its queries succeed, false when either
        /// throws.
        /// </summary>
        public bool IsConnected { get; private set; }
        public string ConnectionStatus { get; private set; }
        string Login;
        string Password;
        /// <summary>
        /// Accumulates name/value pairs from every getStatus reply; a repeated name overwrites the
        /// old value, and a name absent from a newer reply keeps its earlier value.
        /// </summary>
        Dictionary<string, string> Status = new Dictionary<string, string>();
        /// <summary>
        /// Set by Abort and during CloseInternetConnection, cleared by ConnectToIridiumGo and at
        /// the end of CloseInternetConnection; the wait loops and EstablishInternetConnection check
        /// it.
        /// </summary>
        bool ShouldStopEverything;

        public GCIridium(string login, string password)
        {
            Login = login;
            Password = password;
        }

        /// <summary>
        /// Posts the envelope as UTF-8 text/xml to the SDK address passed through
        /// GaldeMex.Constants.Server, with SOAPAction set to the SDK namespace plus entryPoint; the
        /// body is returned whatever the HTTP status.
        /// </summary>
        async Task<string> PerformQuery(string entryPoint, string soapString)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Add("SOAPAction", "http://iridiumgo.lan/sdk/" + entryPoint);
                var content = new StringContent(soapString, Encoding.UTF8, "text/xml");
                using (var response = await client.PostAsync(GaldeMex.Constants.Server("http://iridiumgo.lan/sdk/sdk.php"), content))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        async Task GetStatusAsync(string type="all")
        {
            string request = ConstructGetStatusRequest(type);
            string response = await PerformQuery("getStatus", request);
            ParseGetStatusResponse(response);
        }

        /// <summary>
        /// Each status element anywhere in the reply adds its first name and value descendants; a
        /// status lacking either makes First throw.
        /// </summary>
        void ParseGetStatusResponse(string response)
        {
            XDocument xmlDoc = XDocument.Parse(response);

            foreach(XElement element in xmlDoc.Descendants())
            {
                if(element.Name == "status")
                {
                    var children = element.Descendants();
                    var name = children.Where(t => t.Name == "name").First().Value;
                    var value = children.Where(t => t.Name == "value").First().Value;
                    if (Status.ContainsKey(name))
                    {
                        Status[name] = value;
                    }
                    else
                    {
                        Status.Add(name, value);
                    }
                }
            }
        }

        string ConstructGetStatusRequest(string type)
        {
            // {0} and {1} take Login and Password, and {2} takes type as the options name, such as
            // "all", "iridium" or "active call".
            return 
string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
   					 <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
        				<s:Body>
            				<getStatus xmlns=""http://iridiumgo.lan/sdk/"">
								<userCredentials xmlns="""">
									<userName>{0}</userName>
									<password>{1}</password>
								</userCredentials>
								<request xmlns="""">
									<options>
										<name>{2}</name>
										<value />
										<dataType>null</dataType>
									</options>
								</request>
							</getStatus>
        				</s:Body>
    				</s:Envelope>", Login, Password, type);
        }

        async Task<string> GetVersionAsync()
        {

            string request = ConstructGetVersionRequest();
            string response = await PerformQuery("getVersion", request);
            return ParseGetVersionResponse(response);
        }

        string ConstructGetVersionRequest()
        {
            return
@"<?xml version=""1.0"" encoding=""utf-8""?>
   					 <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
        				<s:Body>
            				<getVersion xmlns=""http://iridiumgo.lan/sdk/"">
            				</getVersion>
        				</s:Body>
    				</s:Envelope>";
        }

        /// <summary>
        /// First throws if either element is missing, which ConnectToIridiumGo turns into a failed
        /// connection.
        /// </summary>
        string ParseGetVersionResponse(string response)
        {
            XDocument xmlDoc = XDocument.Parse(response);
            string api = xmlDoc.Descendants().Where(t => t.Name == "apiVersion").First().Value;
            string firmware = xmlDoc.Descendants().Where(t => t.Name == "firmwareVersion").First().Value;

            return String.Format("Iridium Go Connected. API Version: {0} Firmware:{1}", api, firmware);
        }

        async Task PerformTaskConnectAsync(string restrictedIP, bool withDNS)
        {
            string request = ConstructPerformTaskConnectRequest(restrictedIP, withDNS);
            await PerformQuery("performTask", request);
        }

        string ConstructPerformTaskConnectRequest(string restrictedIP, bool withDNS)
        {
            // Task 2 with set state true; the firewall exception becomes restrictedIP followed by
            // "-all-all", and withDNS becomes "true" or "false".
            return
string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
   					 <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
        				<s:Body>
            				<performTask xmlns=""http://iridiumgo.lan/sdk/"">
      <userCredentials xmlns="""">
        <userName>{0}</userName>
        <password>{1}</password>
      </userCredentials>
      <taskList xmlns="""">
        <requestList>
          <taskID>2</taskID>
          <options>
            <name>set state</name>
            <value>true</value>
            <dataType>boolean</dataType>
          </options>
          <options>
            <name>Firewall allow all traffic</name>
            <value>false</value>
            <dataType>boolean</dataType>
          </options>
          <options>
            <name>Firewall exceptions</name>
            <value>{2}-all-all</value>
            <dataType>String</dataType>
          </options>
          <options>
            <name>Enable DNS forwarding</name>
            <value>{3}</value>
            <dataType>boolean</dataType>
          </options>
        </requestList>
      </taskList>
    </performTask>
        				</s:Body>
    				</s:Envelope>", Login, Password, restrictedIP, withDNS?"true":"false");
        }

        async Task PerformTaskDisconnectAsync()
        {
            string request = ConstructPerformTaskDisconnectRequest();
            await PerformQuery("performTask", request);
        }

        string ConstructPerformTaskDisconnectRequest()
        {
            // The same task 2 with set state false and no other options.
            return
string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
   					 <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
        				<s:Body>
            				<performTask xmlns=""http://iridiumgo.lan/sdk/"">
      <userCredentials xmlns="""">
        <userName>{0}</userName>
        <password>{1}</password>
      </userCredentials>
      <taskList xmlns="""">
        <requestList>
          <taskID>2</taskID>
          <options>
            <name>set state</name>
            <value>false</value>
            <dataType>boolean</dataType>
          </options>
        </requestList>
      </taskList>
    </performTask>

        				</s:Body>
    				</s:Envelope>", Login, Password);
        }

        /// <summary>
        /// Refreshes the "active call" group and returns "Internet connection status" as an int,
        /// e.g. "4" gives 4; a missing key or unparsable value counts as 1. Errors from the query
        /// itself still propagate.
        /// </summary>
        async Task<int> GetInternetStatus()
        {
            await GetStatusAsync("active call");
            double internetState;
            try
            {
                internetState = double.Parse(Status["Internet connection status"]);
            }
            catch
            {
                internetState = 1;
            }

            return (int)internetState;
        }

        /// <summary>
        /// Polls every 500 ms, with no delay before the first query, while the state is 1–4; it
        /// does not check ShouldStopEverything.
        /// </summary>
        async Task WaitForNoInternet()
        {
            bool isFirst = true;
            double internetState = 1;
            do
            {
                ConnectionStatus = "Closing connection";
                if (!isFirst)
                {
                    await Task.Delay(500);
                }
                isFirst = false;
                internetState = await GetInternetStatus();
                System.Console.WriteLine("Connection : " + internetState);
            } while (internetState > 0 && internetState < 5);

        }

        /// <summary>
        /// Waits 500 ms before each query and loops while the state is nonzero and below 4 and no
        /// abort is set. It stops on 0 or on 4 and above; only 4 counts as success, so 0 or 5 throw
        /// unless aborted.
        /// </summary>
        async Task WaitForInternet()
        {
            double internetState = 1;
            do
            {
                ConnectionStatus = "Waiting for Internet Call...";
                await Task.Delay(500);
                internetState = await GetInternetStatus();
                System.Console.WriteLine("Connection : " + internetState);
            } while (!ShouldStopEverything && (internetState != 0 && internetState < 4));
            if(internetState != 4 && !ShouldStopEverything)
            {
                ConnectionStatus = "Weak signal";
                throw new NoSatelliteFoundException();
            }

        }

        /// <summary>
        /// Only sets the flag; a loop notices it at its next check, after any query in progress
        /// completes.
        /// </summary>
        public void Abort()
        {
            ShouldStopEverything = true;
        }

        /// <summary>
        /// Clears an earlier abort, then requires getVersion and a full status query to succeed;
        /// any exception becomes a false result with a failure message instead of propagating.
        /// </summary>
        public async Task<bool> ConnectToIridiumGo()
        {
            try
            {
                ShouldStopEverything = false;
                ConnectionStatus = await GetVersionAsync();

                Console.WriteLine(ConnectionStatus);

                await GetStatusAsync("all");

                IsConnected = true;
            }
            catch(Exception)
            {
                ConnectionStatus = "Impossible to connect to Iridium Go";
                IsConnected = false;
            }
            return IsConnected;
        }

        /// <summary>
        /// Polls the "iridium" group every 500 ms until "Iridium signal strength" reaches
        /// signalValue or an abort is set; a missing or unparsable reading counts as 0, so
        /// signalValue 0 ends after the first poll.
        /// </summary>
        public async Task WaitForSignal(double signalValue)
        {
            if (!IsConnected)
            {
                if(!(await ConnectToIridiumGo()))
                {
                    ConnectionStatus = "Problem connecting to Iridium Box";
                    throw new NoIridiumFoundException();
                }
            }
            double effectiveStrength = 0;
            do
            {
                ConnectionStatus = "Waiting for signal...";
                await GetStatusAsync("iridium");
                try
                {
                    effectiveStrength = double.Parse(Status["Iridium signal strength"]);
                }
                catch
                {
                    effectiveStrength = 0;
                }
                Console.WriteLine("Signal : " + effectiveStrength);
                if(effectiveStrength < signalValue && !ShouldStopEverything)
                {
                    await Task.Delay(500);
                }
            } while (effectiveStrength < signalValue && !ShouldStopEverything);

        }

        /// <summary>
        /// If the call state is already 4, no connect task is sent. Otherwise it sends the connect
        /// task and waits in WaitForInternet, which may throw NoSatelliteFoundException. After an
        /// abort the final message is not set.
        /// </summary>
        public async Task EstablishInternetConnection(string restrictedIP, bool withDNS=true)
        {
            if (ShouldStopEverything)
            {
                return;
            }
            if (!IsConnected)
            {
                if(!(await ConnectToIridiumGo()))
                {
                    ConnectionStatus = "Problem connecting to Iridium Box";
                    throw new NoIridiumFoundException();
                }
            }
            int intermediateState = await GetInternetStatus();
            if (intermediateState != 4 && !ShouldStopEverything)
            {
                await PerformTaskConnectAsync(restrictedIP, withDNS);

                await WaitForInternet();
            }
            if (!ShouldStopEverything)
                ConnectionStatus = "Connected to Internet";
        }

        /// <summary>
        /// Sets the abort flag first so running wait loops stop, sends the disconnect task only for
        /// states 1–4, then waits for the state to leave 1–4 before clearing the flag. If the wait
        /// throws, the flag stays set.
        /// </summary>
        public async Task CloseInternetConnection()
        {
            if (!IsConnected)
            {
                if (!(await ConnectToIridiumGo()))
                {
                    ConnectionStatus = "Problem connecting to Iridium Box";
                    throw new NoIridiumFoundException();
                }
            }
            int intermediateState = await GetInternetStatus();

            ShouldStopEverything = true;
            if (intermediateState > 0 && intermediateState < 5)
            {
                await PerformTaskDisconnectAsync();
            }
            await WaitForNoInternet();
            ShouldStopEverything = false;
            ConnectionStatus = "Disconnected";
        }
    }
}
