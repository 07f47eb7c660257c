/*
 * Talks to a purchase server to create, merge and prepare accounts and to register in-app
 * purchases, and defines the JSON reply shapes it reads. Query posts parameters as one JSON form
 * field and returns the raw body, which GetResponse deserializes; each public call then checks the
 * reply's status string. Credentials flow through CommonParam.Instance: PrepareAccount may switch
 * from the shared free account to stored store credentials, or fall back to CreateAccount.
 * ConfirmPurchase works out the new subscription period from local UserSub rows, saves a log entry
 * to the local Purchase table, and then sends the request.
 */
using Newtonsoft.Json;
using SquidShared;
using System.Net.Http;
using System.Threading.Tasks;

using System;
using System.Collections.Generic;
using System.Linq;


namespace GaldeMex
{
    public class PurchaseResponse
    {
        public string status;
        public Dictionary<string, string> data;
    }
    /// <summary>
    /// Reply shape for a list of subscriptions, each a key/value dictionary in the form
    /// LocalUserSub reads.
    /// </summary>
    public class PurchaseResponseSubs
    {
        public string status;
        public PurchaseResponseSubsList data;
    }
    public class PurchaseResponseSubsList
    {
        public List<Dictionary<string, string>> subscriptions;
    }
    public class LocalUserSub
    {
        //ID,ID_USER_FK,ID_SUB_FK,START,FIN
        public int ID_SUB_FK;
        public DateTime START, FIN;
        /// <summary>
        /// A missing productId, dateStart or dateEnd key, or a non-numeric value, throws.
        /// </summary>
        public LocalUserSub(Dictionary<string, string> d)
        {
            ID_SUB_FK = int.Parse(d["productId"]);
            START = GetDate(d["dateStart"]);
            FIN = GetDate(d["dateEnd"]);
        }
        /// <summary>
        /// Expects three '-'-separated integers in year, month, day order, the format
        /// ConfirmPurchase sends; fewer parts or an invalid date throw.
        /// </summary>
        DateTime GetDate(string s)
        {
            int[] a = s.Split('-').Select(t => int.Parse(t)).ToArray();
            return new DateTime(a[0], a[1], a[2]);
        }
        public Subscription subscription
        {
            get
            {
                // Returns the first Subscription whose id equals ID_SUB_FK, or null if there is
                // none.
                return ISquidTable<Subscription>.All.Where(q => q.id == ID_SUB_FK).FirstOrDefault();
            }
        }
    }

    public static class PurchaseController
    {
        static T GetResponse<T>(string response)
        {
            return JsonConvert.DeserializeObject<T>(response);
        }
        /// <summary>
        /// Sends the parameters as JSON in a single form field named q, so null parameters go out
        /// as null. A non-success HTTP status and any other failure both surface as one wrapping
        /// exception.
        /// </summary>
        static async Task<string> Query(string path, Dictionary<string, object> parameters = null)
        {
            try
            {
                HttpClient client = new HttpClient();
                string url = Constants.Server("https://grib-server.vendor.example/squidmobile/" + path);
                var values = new Dictionary<string, string>();
                values.Add("q", JsonConvert.SerializeObject(parameters));

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(url, content);

                if (!response.IsSuccessStatusCode) throw new Exception("Problem with post");
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw new Exception("Problem PurchaseController query", ex);
            }
        }
        public static async Task<bool> CreateAccount()
        {
            // The server creates a new account and returns its credentials in data; exceptions
            // from Query are not caught here.
            PurchaseResponse r = GetResponse<PurchaseResponse>(await Query("createaccount.php"));
            if (r.status != "SUCCESS_OK") return false;

            CommonParam.Instance.APPSTOREEMAIL = r.data["email"];
            CommonParam.Instance.APPSTOREPASSWORD = r.data["password"];
            // The new credentials are kept as store credentials only if a login with them
            // succeeds; otherwise all stored credentials and the token are cleared.
            bool b = await Controller.CheckLogin(r.data["email"], r.data["password"], true);
            if (!b)
            {
                CommonParam.Instance.APPSTOREEMAIL = null;
                CommonParam.Instance.APPSTOREPASSWORD = null;
                CommonParam.Instance.EMAIL = null;
                CommonParam.Instance.PASSWORD = null;
                CommonParam.Instance.TOKEN = null;
            }
            return b;
        }

        public static async Task<bool> MergeAccounts(string clearPass)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("email", CommonParam.Instance.APPSTOREEMAIL);
            d.Add("password", CommonParam.Instance.APPSTOREPASSWORD);
            d.Add("userEmail", CommonParam.Instance.EMAIL);
            d.Add("userPassword", clearPass);
            try
            {
                PurchaseResponse r = GetResponse<PurchaseResponse>(await Query("mergeaccount.php", d));
                // A duplicate merge also counts as success, and either success drops the store
                // credentials; a failed status or any exception returns false and keeps them.
                if (r.status != "SUCCESS_OK" && r.status != "SUCCESS_DUPLICATE") return false;
                else
                {
                    CommonParam.Instance.APPSTOREEMAIL = null;
                    CommonParam.Instance.APPSTOREPASSWORD = null;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static async Task<bool> PrepareAccount()
        {
            Controller.ResetLoginCheck();
            // Fails early if the current credentials do not log in.
            bool b = await Controller.LoggedIn();
            if (!b)
                return false;
            //Si on est déjà enregistré sous le compte gratuit partagé, on remplace par email google play
            if (CommonParam.Instance.EMAIL == "freeapp@mail.example")
            {
                // Switches to the stored store credentials and tries to log in up to twice. If
                // none are stored, b stays true, so the code falls through to CreateAccount below.
                if (!string.IsNullOrWhiteSpace(CommonParam.Instance.APPSTOREEMAIL) && !string.IsNullOrWhiteSpace(CommonParam.Instance.APPSTOREPASSWORD))
                {
                    //L'adresse appstore = google play n'est pas vide, on essaie de se connecter avec
                    CommonParam.Instance.EMAIL = CommonParam.Instance.APPSTOREEMAIL;
                    CommonParam.Instance.PASSWORD = CommonParam.Instance.APPSTOREPASSWORD;
                    Controller.ResetLoginCheck();
                    b = await Controller.LoggedIn();
                    if (!b)
                    {
                        Controller.ResetLoginCheck();
                        b = await Controller.LoggedIn();
                    }
                }
                if (!b)
                {
                    return false;
                }
            }
            //Si on est encore enregistré sous le compte gratuit partagé, on crée un compte spécial freeapp
            if (CommonParam.Instance.EMAIL == "freeapp@mail.example")
                return await CreateAccount();
            return true;
        }
        public static DateTime? GetSubscriptionDate(int id)
        {
            // Latest end date among local subscriptions to this product that end today (UTC) or
            // later, or null if there are none.
            var dates = ISquidTable<UserSub>.All.Where(t => t.ID_SUB_FK == id).Where(t => t.FIN >= (DateTime.UtcNow.Date)).OrderByDescending(t => t.FIN).Select(t => t.FIN).Take(1);
            if (dates.Count() == 0)
                return null;
            return dates.Max(t => t);
        }

        public static async Task<bool> ConfirmPurchase(string oti, string receipt, int productId, DateTime transactionDate, DateTime finalDate)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            // Authenticates with email and password when a password is stored, and otherwise with
            // the token.
            if (CommonParam.Instance.PASSWORD != null)
            {
                d.Add("email", CommonParam.Instance.EMAIL);
                d.Add("password", CommonParam.Instance.PASSWORD);
            }
            else
                d.Add("token", CommonParam.Instance.TOKEN);
            d.Add("oti", oti);
            d.Add("receipt", receipt);
            d.Add("platform", "ios");
            d.Add("productId", productId);

            string log;

            try
            {
                DateTime? beginDate = GetSubscriptionDate(productId);

                // The new period starts at the transaction date, or the day after the current
                // subscription ends if that is later; for example, a subscription ending on day 10
                // and a transaction on day 5 give a start on day 11.
                DateTime begin = transactionDate;
                if (beginDate.HasValue)
                    if (beginDate.Value.AddDays(1) > begin)
                        begin = beginDate.Value.AddDays(1);
                begin = begin.Date;

                DateTime end = finalDate.Date;

                // When the purchase adds no days, such as a final date on or before the existing
                // end, nothing is sent and true is returned.
                if (end < begin || (beginDate.HasValue && end <= beginDate.Value)) return true;

                // Dates are sent as zero-padded year-month-day, the format LocalUserSub.GetDate
                // parses.
                d.Add("dateStart", begin.Year.ToString("0000") + "-" + begin.Month.ToString("00") + "-" + begin.Day.ToString("00"));
                d.Add("dateEnd", end.Year.ToString("0000") + "-" + end.Month.ToString("00") + "-" + end.Day.ToString("00"));

            }
            catch { }
            // If the date step threw, the request goes ahead without dates. The log lists every
            // parameter except password, oti and token as one "key: value" per line, with the
            // email label replaced by owner.
            log = string.Join("\n", d.Where(t => t.Key != "password" && t.Key != "oti" && t.Key != "token").Select(t => t.Key + ": " + t.Value.ToString())).Replace("email: ", "owner: ");
            // Appends a check line: the MD5 of a fixed prefix plus the log text.
            log = log + "\ntoken: " + HashEncryption.MD5Hash("LOG_TOKEN_SALT_PLACEHOLDER" + log);
            // The log is saved locally before the server call, so it exists even if registration
            // fails.
            ISquidTable<Purchase>.All.Add(new Purchase { Log = log });
            DBManager.SaveTable<Purchase>();

            // Only SUCCESS_OK counts as success; exceptions from Query propagate to the caller.
            PurchaseResponse r = GetResponse<PurchaseResponse>(await Query("registerpurchase.php", d));
            if (r.status != "SUCCESS_OK") return false;
            return true;
        }

    }
}
