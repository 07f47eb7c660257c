/*
 * Holds app-wide version numbers, the last query position and the user's credentials in one object
 * reached through Instance, which each constructor call replaces. ResetAllParam clears email,
 * password and token, while InitDefaults clears email and password and sets the local DB version
 * to 1.
 */
using SquidShared;
using System;

namespace SquidShared
{
    public class CommonParam : IWithDefaults
    {
        private static CommonParam _instance;

        public string versionName;
        public int versionCode;
        public int localDBVersion;
        public int proposedAutoDownloadVersion;
        public double latestQueryLat;
        public double latestQueryLng;
        public Boolean requestReviewPoppedUp;

        /// <summary>
        /// Null until the first CommonParam is constructed.
        /// </summary>
        public static CommonParam Instance => _instance;

        public DateTime lastRestore = DateTime.MinValue;

        public CommonParam()
        {
            _instance = this;
        }

        #region User data

        public string EMAIL { get; set; }

        public string PASSWORD { get; set; }

        public string TOKEN { get; set; }

        public string APPSTOREEMAIL { get; set; }

        public string APPSTOREPASSWORD { get; set; }

        #endregion

        public void ResetAllParam()
        {
            EMAIL = null;
            PASSWORD = null;
            TOKEN = null;
        }

        public void InitDefaults()
        {
            EMAIL = null;
            PASSWORD = null;
            //db version is the last version where a run-time operation has been made
            localDBVersion = 1;
        }
    }
}
