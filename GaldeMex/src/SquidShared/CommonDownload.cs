/*
 * Downloads the payload for each XML request of a Requests object by POSTing it to a server script
 * and, after an interruption, continuing it with ranged GETs, then saves each payload to the given
 * folder and reports progress, completion and errors through static events. The constructor runs
 * the whole job synchronously: it may first open a GCIridium connection, then collects the
 * requests and calls DownloadRunner again while a pause is pending, polling every 500 ms until
 * restartDownload is set. DownloadRunner walks the requests by CurrentIndex and calls download,
 * which uses postRequest for a fresh resume id or getRequestedData to continue; both stream into
 * CurrentFileContents through getFileFromResponse, and FinalizeFile writes the result. Progress
 * lives in instance fields reached through the static Instance, so Pause, Resume and AbortDownload
 * act on the running download from another thread by flipping flags and closing the live stream,
 * response and request.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using VelroNor;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace SquidShared
{
    public class CommonDownload
    {
        /// <summary>
        /// Set by the constructor and cleared by DownloadRunner when a run ends without a pause;
        /// Pause, Resume and AbortDownload do nothing while it is null.
        /// </summary>
        private static CommonDownload Instance;

        #region download global variables
        /// <summary>
        /// Bytes of the current file already copied into CurrentFileContents; it is the Range start
        /// of a resumed GET, a nonzero value lets download continue instead of starting over, and
        /// DownloadRunner resets it to zero before the next request.
        /// </summary>
        private long CurrentOffset;
        /// <summary>
        /// Holds the whole "&amp;resume_id=..." fragment so it can be appended to the POST body; a
        /// null value or a zero offset makes download start a new POST with a fresh id.
        /// </summary>
        private string CurrentResumeId;
        /// <summary>
        /// Parallel to CurrentRequestedFileName: entry i of the XML requests is saved under caption
        /// entry i.
        /// </summary>
        private List<string> CurrentXmlRequest;
        private List<string> CurrentRequestedFileName;
        /// <summary>
        /// Advanced only when an iteration ends without stopDownload, so a paused run restarts on
        /// the same request.
        /// </summary>
        private int CurrentIndex;
        private string CurrentFileServer;
        /// <summary>
        /// Cumulative list of saved file paths handed to endOfDownload after each request.
        /// </summary>
        private List<string> CurrentDownloadedFiles;
        /// <summary>
        /// Two entries from getDownloadedFileName, the local file name and the Content-MD5 header
        /// value; only the first is used when saving.
        /// </summary>
        private string[] CurrentServerFileName;
        /// <summary>
        /// Sized from the Content-Length of the first POST response of a file; resumed GETs fill it
        /// from CurrentOffset onward.
        /// </summary>
        private Byte[] CurrentFileContents;
        #endregion

        #region user input
        private string folderPath;
        #endregion

        #region internal variable
        /// <summary>
        /// Kept so abortDownload can abort the POST in flight; ranged GETs build their own local
        /// request.
        /// </summary>
        HttpWebRequest request;
        /// <summary>
        /// Set by abortDownload or on a failure to break the read and request loops; DownloadRunner
        /// clears it at the start of each run.
        /// </summary>
        Boolean stopDownload;
        /// <summary>
        /// While true, the constructor keeps calling DownloadRunner and endOfDownload and error
        /// reports are withheld.
        /// </summary>
        Boolean pauseDownload;
        /// <summary>
        /// Starts true so the first run does not wait; Pause clears it, and Resume or a failure
        /// turned into a pause sets it again.
        /// </summary>
        Boolean restartDownload = true;
        /// <summary>
        /// Set only by AbortDownload; it ends both the wait loop and the retry loop in the
        /// constructor.
        /// </summary>
        Boolean forceQuit;
        /// <summary>
        /// Never reset once set, so the "Impossible to receive data." report only follows runs in
        /// which no file ever completed.
        /// </summary>
        Boolean downloadedSomething;
        Boolean useIridium;
        /// <summary>
        /// Static so AbortDownload can reach and close the connection; AbortDownload sets it to
        /// null before closing.
        /// </summary>
        private static GCIridium iridium;
        /// <summary>
        /// Live stream and response of the current transfer, stored by getFileFromResponse so
        /// abortDownload can close them and unblock a pending Read.
        /// </summary>
        private Stream remoteStream;
        private WebResponse response;
        #endregion

        #region called delegate 
        /// <summary>
        /// Called with the total size and then zero at the start of a file, then with the byte
        /// offset after each chunk; the constructor and download also pass zero with a status text.
        /// </summary>
        public delegate void PBarIncreaseDelegate(int progress, string message);

        public delegate void DownloadStartDelegate();

        /// <summary>
        /// Receives the saved file paths after each request, or null when AbortDownload ends the
        /// download.
        /// </summary>
        public delegate void EndOfDownloadDelegate(List<string> downloadedFiles);

        public delegate void DownloadProblemDelegate(string error);

        public static event PBarIncreaseDelegate pBarMove;

        public static event EndOfDownloadDelegate endOfDownload;

        public static event DownloadProblemDelegate downloadProblem;

        public static event DownloadStartDelegate downloadStart;
        #endregion

        /// <summary>
        /// Setup the download. 
        /// </summary>
        /// <param name="req"> The request to send to the server </param>
        /// <param name="folderPath"> TheFolder path where the data will be downloaded </param>
        public CommonDownload(Requests req, string folderPath, Boolean inUseIridium)
        {
            // Published before any work so Pause and AbortDownload can reach this run while the
            // constructor is still blocking.
            Instance = this;

            useIridium = inUseIridium;

            if (useIridium)
            {
                pBarMove(0, "Iridium Go!");
                iridium = new GCIridium(SquidPreferences.Instance.GetString(PreferenceItem.Key_IridiumLogin), SquidPreferences.Instance.GetString(PreferenceItem.Key_IridiumPasswd));
                // Blocks on the connection result; on failure, unless an abort already happened,
                // the problem is reported and the constructor returns before reading any request.
                if (!iridium.ConnectToIridiumGo().Result && !forceQuit)
                {
                    downloadProblem.Invoke(GaldeMex.Translate.NoIridiumBox);
                    return;
                }
            }

            // req.Track runs only when something listens to downloadStart.
            if (downloadStart != null)
            {
                req.Track();
                downloadStart();
            }
           
            // Null for a request that is neither GribRequest nor RoutingRequest, leaving the URL
            // as the bare base path.
            CurrentFileServer = getCorrespondingPhpFileServer(req);
            CurrentXmlRequest = req.getAllXmlRequest();
            CurrentRequestedFileName = req.getAllRequestedFileName();
            CurrentDownloadedFiles = new List<string>();
           
            this.folderPath = folderPath;
           
            CurrentIndex = 0;

            // Runs DownloadRunner once, and after a pause waits in 500 ms steps until
            // restartDownload is set, then runs again from the kept index and offset; it stops
            // once a run ends unpaused or forceQuit is set.
            do
            {
                while (!restartDownload && !forceQuit)
                {
                    Task.Delay(500).Wait();
                }
                if (!forceQuit)
                    DownloadRunner();
            } while (pauseDownload && !forceQuit);

            // iridium is already null here if AbortDownload closed the connection.
            if (useIridium && iridium != null)
            {
                iridium.CloseInternetConnection();
            }
        }

        /// <summary>
        /// Pause the Download
        /// </summary>
        public static void Pause()
        {
            if (Instance != null)
            {
                // Clearing restartDownload makes the constructor wait; abortDownload then closes
                // the stream so the blocking read returns, and endOfDownload is skipped because
                // pauseDownload is already true.
                Instance.restartDownload = false;
                Instance.pauseDownload = true;
                Instance.abortDownload();
            }
        }

        /// <summary>
        /// Resume the previous Download
        /// </summary>
        public static void Resume()
        {
            if (Instance != null)
            {
                // Only sets flags; the waiting constructor loop notices within 500 ms and
                // continues from the kept index and offset.
                Instance.restartDownload = true;
                Instance.pauseDownload = false;
            }
        }

        private void DownloadRunner()
        {
            stopDownload = false;
            try
            {
                while (CurrentIndex < CurrentXmlRequest.Count)
                {
                    // Backs up 100 bytes, not below zero, before continuing: an offset of 5000
                    // resumes at 4900, while one of 60 becomes 0, which makes download start the
                    // file over with a new resume id.
                    CurrentOffset = Math.Max(CurrentOffset - 100, 0);
                    // A success that coincides with a stop is not counted; a success clears
                    // pauseDownload so endOfDownload fires for this request.
                    if (download(CurrentXmlRequest[CurrentIndex], CurrentRequestedFileName[CurrentIndex], CurrentFileServer) && !stopDownload)
                    {
                        downloadedSomething = true;
                        pauseDownload = false;
                    }
                    // Fires after every request that ends unpaused, not only the last, each time
                    // with the cumulative list.
                    if (endOfDownload != null && !pauseDownload)
                    {
                        Console.WriteLine("End of download will be called.");
                        endOfDownload(CurrentDownloadedFiles);
                    }
                   
                    // On a stop the index and offset are kept for the next DownloadRunner call.
                    if (stopDownload)
                        break;

                    CurrentOffset = 0;
                    CurrentIndex++;
                }
            }
            catch (Exception ex)
            {
                // While paused, an exception is taken as the interruption itself and only marks a
                // stop.
                if (!pauseDownload)
                {
                    downloadProblem(ex.Message);
                } else
                {
                    stopDownload = true;
                }
            }

            if (!downloadedSomething && !pauseDownload && !stopDownload)
            {
                downloadProblem("Impossible to receive data.");
            }

            if (!pauseDownload) //pause = stop temporany
            {
                // Dropping Instance turns later Pause, Resume and AbortDownload calls into no-ops.
                Instance = null;
            }
        }

        /// <summary>
        /// Waits for a signal and opens the connection, retrying for as long as
        /// NoSatelliteFoundException is thrown; any other exception is swallowed, so the task still
        /// completes normally.
        /// </summary>
        private async Task PrepareIridium()
        {
            try
            {
                Boolean retry;
                do
                {
                    retry = false;
                    try
                    {
                        await iridium.WaitForSignal(2);
                        await iridium.EstablishInternetConnection("203.0.113.10", false);
                    } catch (NoSatelliteFoundException)
                    {
                        retry = true;
                    }
                } while (retry);
            }catch
            {
            }
        }

        /// <summary>
        /// Server Download Data
        /// </summary>
        /// <param name="req">The request that will be send to the server. The request depend of what you want to download.</param>
        /// <param name="requestedFileName">The caption of the file that is downloaded.</param>
        /// <param name="phpFileServer">The server-side php file that will handle the request. States where to redirect the reply. Depend of the request type.</param>
        /// <returns>True if the data has been download. False otly whre an error occured, such as time out.</returns>
        public Boolean download(string req, string requestedFileName, string phpFileServer)
        {
            Boolean retour = false;
            Boolean get = false;

            // No resume id or a zero offset means nothing can be continued, so a new id is made
            // and the old buffer and name are dropped; otherwise get skips the POST and only
            // ranged GETs follow.
            if (CurrentResumeId == null || CurrentOffset == 0)
            {
                CurrentResumeId = "&resume_id=" + CommonTools.GetNewResumeId(CommonParam.Instance.EMAIL);
                CurrentServerFileName = null;
                CurrentFileContents = null;
            } else
            {
                get = true;
            }

            try
            {

                if (useIridium)
                {
                    Task t = PrepareIridium();

                    // Polls the connection task every 500 ms and forwards iridium.ConnectionStatus
                    // to the progress event as a status text.
                    while (!t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
                    {
                        Task.Delay(500).Wait();

                        pBarMove(0, iridium.ConnectionStatus); 
                    }
                } 
                
                if (!get)
                {
                    // With useIridium the base URL's host is rewritten for the GCIridium
                    // connection; the script name from getCorrespondingPhpFileServer is appended.
                    string url = (useIridium ? "https://grib-server.example/squidmobile/".Replace("https://grib-server.example", "http://203.0.113.10") : "https://grib-server.example/squidmobile/") + phpFileServer;
                    Byte[] byteFullRequest = turnStringRequestTobyte(CurrentResumeId, req);

                    request = prepareRequest("POST", url);
                    request.ContentLength = byteFullRequest.Length;

                    // postRequest reads the whole body through getFileFromResponse and returns
                    // false on a failure it does not rethrow.
                    retour = postRequest(requestedFileName, byteFullRequest, request);

                    // With GCIridium a failed POST becomes a pause with restartDownload already
                    // true, so the constructor retries without waiting for Resume.
                    if (!retour && useIridium)
                    {
                        stopDownload = true;
                        pauseDownload = true;
                        restartDownload = true;
                    }                    
                }
                // Continues with ranged GETs every 500 ms until one succeeds, a stop comes or no
                // buffer exists; when the offset already equals the buffer length, e.g. 8192 of
                // 8192 bytes, the file is saved without another request.
                while (!stopDownload && !retour && CurrentFileContents != null)
                {
                    if (CurrentOffset > 0 && CurrentOffset == CurrentFileContents.Length)
                    {
                        Console.WriteLine("We are done, we should exit!");
                        FinalizeFile();
                        retour = true;
                    }
                    else
                    {
                        Task.Delay(500).Wait();
                        retour = getRequestedData(CurrentResumeId, requestedFileName);
                    }
                }

                // Clearing the id after a finished file forces a fresh POST for the next request.
                if (!stopDownload && retour)
                {
                    CurrentResumeId = null;
                }
            }
            catch (Exception e)
            {
                // Once bytes have arrived, or with GCIridium, an error becomes a pause so the
                // constructor retries from the kept offset; a failure before any byte goes up to
                // DownloadRunner, which reports it.
                if (CurrentOffset > 0 || useIridium)
                {
                    stopDownload = true;
                    pauseDownload = true;
                    restartDownload = true;
                }
                else
                    throw e; 
            }

            return retour;
        }

        /// <summary>
        /// Transform the String request in Byte array in order to be send to the server.
        /// Convert the String in Byt array.
        /// </summary>
        /// <param name="requestResumeId">Downloaded unique ID.</param>
        /// <param name="req">The request</param>
        /// <returns>Return an ByteArray that represent the request that will be sent to the server. All sensible informations are include</returns>
        public Byte[] turnStringRequestTobyte(string requestResumeId, string req)
        {
            // The body is the credentials, then the resume fragment with its own leading
            // ampersand, then the XML, which Uri.EscapeUriString percent-encodes before the ASCII
            // conversion.
            string fullRequestString = getPrestashopCredentials() + requestResumeId + "&xml=" + Uri.EscapeUriString(req);
            return Encoding.ASCII.GetBytes(fullRequestString.ToCharArray());
        }

        /// <summary>
        /// The credential needed for the request
        /// Credentials are Client_version Account Id User Password
        /// </summary>
        /// <returns>credential in a string format</returns>
        private static string getPrestashopCredentials()
        {
            // Builds "token=...&account_db=..." followed by "&client_Version=...&client_build=..."
            // from CommonParam; it begins every POST body, so it has no leading ampersand.
            string connectionCredential = string.Format("token={0}&account_db={1}", CommonParam.Instance.TOKEN, "example_account");

            string clientVersion = string.Format("&client_Version={0}&client_build={1}", CommonParam.Instance.versionName, CommonParam.Instance.versionCode);
            return connectionCredential + clientVersion;
        }

        /// <summary>
        /// Create a web request to the given url, with the server credentials and timeouts.
        /// </summary>
        /// <param name="method"> The HTTP method.</param>
        /// <param name="stringUrl"> The url of the request.</param>
        /// <param name="args"> The query string appended to the url.</param>
        public static HttpWebRequest prepareRequest(string method, string stringUrl, string args = "")
        {
            // GaldeMex.Constants.Server maps the URL before args is appended; LogInConnection also
            // builds its request here.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GaldeMex.Constants.Server(stringUrl) + args);
                
            request.Method = method;
            // ReadWriteTimeout limits each stream read or write to 10 s, while Timeout limits
            // getting the response or request stream to 100 s.
            request.ReadWriteTimeout = 10000;
            request.Timeout = 100000;
            request.Credentials = new NetworkCredential("USERNAME_PLACEHOLDER", CommonTools.DecodeForm64("PASSWORD_PLACEHOLDER"));
            request.AllowAutoRedirect = true;
            request.UnsafeAuthenticatedConnectionSharing = true;
            request.PreAuthenticate = true;
            request.MaximumAutomaticRedirections = 5;

            request.ContentType = "application/x-www-form-urlencoded";

            return request;
        }

        /// <summary>
        /// Make the request to the server.
        /// Receive the reply and update the list of downloaded files.
        /// </summary>
        /// <param name="requestedFileName"> The name of the file that had been requested.</param>
        /// <param name="byteFullRequest"> The full request to be sent to the server.</param>
        /// <param name="request">The object that will carry the request to the server.</param>
        private Boolean postRequest(string requestedFileName, Byte[] byteFullRequest, HttpWebRequest request)
        {
            Stream objStream = null;

            try
            {
                // The body is written and its stream closed before GetResponse, which sends the
                // request.
                objStream = request.GetRequestStream();
                objStream.Write(byteFullRequest, 0, byteFullRequest.Length);
                objStream.Close();

                WebResponse response = request.GetResponse();
                objStream = response.GetResponseStream();

                // withInit makes getFileFromResponse size the buffer and take the file name from
                // this response.
                getFileFromResponse(requestedFileName, response, objStream, true);

                objStream.Close();
                response.Close();

            }
            catch (WebException e)
            {
                Console.WriteLine("Disconnected " + e.Status.ToString());
                // Web errors are rethrown as DownloadException unless a stop came after bytes
                // arrived; statuses throwTheAppropriateException does not map fall through to
                // return false.
                if (!stopDownload || CurrentOffset == 0)
                {
                    throwTheAppropriateException(e);
                }
                return false;
            }
            catch (Exception)
            {
                // Other failures, including the plain exceptions getFileFromResponse throws for an
                // empty or short body, only return false.
                return false;
            }
            finally
            {
                if (objStream != null)
                {
                    objStream.Close();
                }
            }

            return true;
        }

        private Boolean getRequestedData(string requestResumeId, string caption)
        {
            HttpWebResponse response = null;
            string url = (useIridium ? "https://grib-server.example/squidmobile/".Replace("https://grib-server.example", "http://203.0.113.10") : "https://grib-server.example/squidmobile/") + "resumedownload.php";
            Stream remoteStream = null;

            // AddRange with one value asks for everything from CurrentOffset on, e.g.
            // "bytes=4900-", so the body continues the buffer at that index.
            HttpWebRequest request = prepareRequest("GET", url, "?resume_id=" + requestResumeId);
            request.AddRange(CurrentOffset);

            try
            {
                Console.WriteLine("Trying to restart from " + CurrentOffset.ToString());
                response = (HttpWebResponse)request.GetResponse();
                remoteStream = response.GetResponseStream();

                // No withInit: the buffer and file name from the first POST are reused.
                getFileFromResponse(caption, response, remoteStream);

                if (remoteStream != null)
                    remoteStream.Close();
                if (response != null)
                    response.Close();

                return true;
            }
            catch (WebException e)
            {
                // After a stop, web errors are swallowed and download handles the interruption.
                if (!stopDownload)
                {
                    throwTheAppropriateException(e);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (remoteStream != null)
                    remoteStream.Close();
            }
           
        }

        private void getFileFromResponse(string caption, WebResponse response, Stream remoteStream, Boolean withInit = false)
        {
            // Reads in 2048-byte chunks straight into CurrentFileContents at CurrentOffset.
            Byte[] buffreader = new Byte[2048]; //2 ko
            int bytesRead = 0;

            this.remoteStream = remoteStream;
            this.response = response;

            if(withInit)
            {
                // Only the first response of a file sets the name and buffer size; a resumed
                // response's shorter length is not used for sizing.
                CurrentServerFileName = getDownloadedFileName(this.response, caption);
                CurrentFileContents = new Byte[this.response.ContentLength];
            }

            Console.WriteLine("Download file size is " + this.response.ContentLength.ToString());
            Console.WriteLine("Combined file size is " + (this.response.ContentLength + CurrentOffset).ToString());
            Console.WriteLine("Total file size is " + CurrentFileContents.Length.ToString());

            // An empty body counts as a failure, which the callers turn into false.
            if (this.response.ContentLength == 0)
            {
                throw new Exception();
            }

            if (withInit)
            {
                // The first call gives the total size, the second resets the progress to zero.
                pBarMove(CurrentFileContents.Length, null);
                pBarMove(0, null);
            }

            // Ends on a full buffer or a stop; abortDownload closing the stream is what releases a
            // blocking Read.
            while ((CurrentOffset < CurrentFileContents.Length) && !stopDownload)
            {
                bytesRead = this.remoteStream.Read(buffreader, 0, buffreader.Length);
                if (stopDownload)
                {
                    break;
                }
                // A stream ending before the buffer is full raises an exception, leaving
                // CurrentOffset at the bytes received so a later GET can continue.
                if (bytesRead == 0)
                {
                    throw new Exception();
                }
                Array.Copy(buffreader, 0, CurrentFileContents, CurrentOffset, bytesRead);
                CurrentOffset = CurrentOffset + bytesRead;
                pBarMove(Convert.ToInt32(CurrentOffset), null);
            }

            // A stopped read leaves the partial buffer in memory for a resume instead of saving
            // it.
            if (!stopDownload)
            {
                FinalizeFile();
            }
        }

        private void FinalizeFile()
        {
            // Quotes are removed and Path.GetFileName drops any directory part of the name; an
            // empty result, "." or ".." falls back to error.txt.
            string name = Path.GetFileName(CurrentServerFileName[0].Replace("'", ""));
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                name = "error.txt";
            string file = CommonTools.saveDownloadedData(CurrentFileContents, name, folderPath);
            // A null path from saveDownloadedData is not recorded.
            if (file != null)
                CurrentDownloadedFiles.Add(file);
        }

        private string[] getDownloadedFileName(WebResponse response, string caption)
        {
            // Takes the text after "attachment; filename=" in Content-Disposition, or error.txt
            // when the header lacks that prefix.
            string fileName = (response.Headers["Content-Disposition"] ?? "").StartsWith("attachment; filename=") ? response.Headers["Content-Disposition"].Substring("attachment; filename=".Length) : "error.txt";
            string md5Hash = response.Headers["Content-MD5"];

            // Compressed and GRIB names become the caption with spaces as underscores plus a local
            // timestamp, e.g. "North Atlantic" and "x.grb.bz2" give
            // "North_Atlantic_<yyyy-MM-dd_HH-mm-ss>.grb.bz2"; an inner extension other than .grb
            // becomes grb2, a plain .grb is saved as .grb2, other names stay as sent.
            if (Path.GetExtension(fileName).Equals(".bz2"))
            {
                fileName = string.Format("{0}_{1}.{2}.bz2", caption.Replace(' ', '_'), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), Path.GetExtension(Path.GetFileNameWithoutExtension(fileName)).Equals(".grb") ? "grb" : "grb2");
            }
            else if (Path.GetExtension(fileName).Equals(".gz"))
            {
                fileName = string.Format("{0}_{1}.{2}.gz", caption.Replace(' ', '_'), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), Path.GetExtension(Path.GetFileNameWithoutExtension(fileName)).Equals(".grb") ? "grb" : "grb2");
            }
            else if (Path.GetExtension(fileName).Equals(".grb2"))
            {
                fileName = string.Format("{0}_{1}.grb2", caption.Replace(' ', '_'), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            }
            else if (Path.GetExtension(fileName).Equals(".grb"))
            {
                fileName = string.Format("{0}_{1}.grb2", caption.Replace(' ', '_'), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            }

            return new string[] { fileName , md5Hash };
        }

        public static Boolean isGoodCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            // Matches the RemoteCertificateValidationCallback shape and accepts a certificate only
            // when validation reported no SSL policy errors.
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        private string getCorrespondingPhpFileServer(Requests req)
        {
            // Chosen by runtime type, with GribRequest checked before RoutingRequest.
            if (req is GribRequest)
                return "gribrequest.php";
            if (req is RoutingRequest)
                return "routingrequest.php";
            return null;
        }

        //WebExceptionStatus: https://msdn.microsoft.com/en-us/library/system.net.webexceptionstatus(v=vs.110).aspx
        private void throwTheAppropriateException(WebException e)
        {
            // Maps failure statuses to user-facing DownloadException messages; pipeline failure,
            // cancellation and any unlisted status return without throwing.
            switch (e.Status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.Timeout:
                    throw new DownloadException("The server is unreachable.");
                case WebExceptionStatus.ProtocolError:
                    // A ProtocolError carries the HTTP response, whose status description is shown
                    // in the message.
                    throw new DownloadException("There is a communication error with the server.\n" + ((HttpWebResponse)e.Response).StatusDescription + " \n please try later.");
                case WebExceptionStatus.ReceiveFailure:
                    throw new DownloadException("The requested file is corrupted. \n Please try later.");
                case WebExceptionStatus.SendFailure:
                    throw new DownloadException("Can't send the request to the server.\n Please check your connexion.");
                case WebExceptionStatus.ConnectionClosed:
                    throw new DownloadException("The connection was prematurely closed.\n Please try later.");
                case WebExceptionStatus.UnknownError:
                     throw new DownloadException("A problem occured. \n Please try later.");
                case WebExceptionStatus.PipelineFailure:
                case WebExceptionStatus.RequestCanceled:
                    return;
            }
        }

        public static void AbortDownload()
        {
            if (Instance != null)
            {
                if (Instance.useIridium)
                {
                    // The static connection is detached before closing so the constructor's final
                    // close sees null.
                    var c = iridium;
                    iridium = null;
                    if (c != null)
                        c.CloseInternetConnection();
                }

                // forceQuit ends the constructor loops, and pauseDownload is cleared before
                // abortDownload so endOfDownload(null) fires and DownloadRunner drops Instance.
                Instance.forceQuit = true;
                Instance.pauseDownload = false;
                Instance.restartDownload = false;
                Instance.abortDownload(); 
            }
        }

        private void abortDownload()
        {
            // stopDownload is set before anything is closed so loops woken by the closed stream
            // see the stop and exit.
            stopDownload = true;
            if (remoteStream != null)
                remoteStream.Close();
            if (response != null)
                response.Close();
            Console.WriteLine("close response");
            if (request != null)
                request.Abort();
            // Only an abort, not a pause, signals the end, passing null instead of a file list.
            if (endOfDownload != null && !pauseDownload)
                endOfDownload(null);
        }
    }
}
