/*
 * Reports an exception to a server as JSON. SendFeedback builds a static ErroModel of app and
 * device details through CreatErrorModel the first time it runs, then reuses it on later calls.
 * Each call overwrites the exception fields, serializes the model with Newtonsoft.Json and posts
 * it to whatever address Server returns. Any error raised while reporting is caught and ignored.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;

namespace FeedbackLibrary
{
    public static class Feedback
    {
        private static ErroModel erroModel;
        /// <summary>
        /// Maps the built-in URL to the one actually used; the default returns it unchanged.
        /// </summary>
        public static Func<string, string> Server = url => url;

        public static void SendFeedback(Exception e)
        {
            try
            {
                if (e.StackTrace.Contains("--- End of managed Java.Lang.RuntimeException stack trace ---")) return;

                using HttpClient MyClient = new HttpClient();

                if (erroModel == null)
                    CreatErrorModel();

                // Picks the first stack-frame line mentioning the app name; for example, "at
                // App.Page.Click () in Page.cs:12" gives "Page.cs:12".
                var line = e.StackTrace.Split("\n").Any(t => t.Contains(erroModel.ApplicationName)) ? e.StackTrace.Split("\n").First(t => t.Contains(erroModel.ApplicationName)) : "Not specified";

                erroModel.Stacktrace = e.StackTrace;
                erroModel.TargetedLine = line.Split(" in ").Last();
                erroModel.ExceptionRaised = e.GetType().ToString();

                 string json = JsonConvert.SerializeObject(erroModel);

                var data = new StringContent(json, Encoding.UTF8, "application/json");

                System.Console.WriteLine($"Feedback: {json}");

                // Blocks on .Result until the POST completes.
                var result = MyClient.PostAsync(new Uri(Server("https://crash-collector.example/crash/report")), data).Result;

                System.Console.WriteLine($"Finished: {result}");
            } catch(Exception erro) { }
        }

        public static void CreatErrorModel()
        {
            erroModel = new ErroModel()
            {
                ApplicationName = AppInfo.Name,
                Version = AppInfo.VersionString,
                Build = AppInfo.BuildString,
                DeviceType = DeviceInfo.DeviceType.ToString(),
                DeviceModel = DeviceInfo.Model,
                DeviceVersion = DeviceInfo.VersionString,
                ExceptionPackage = AppInfo.PackageName,
                OS = DeviceInfo.Platform.ToString()
            };

            if (AppInfo.Name.Contains(".Android"))
            {
                // Turns a name like "App.Android" into "App", which SendFeedback then searches for
                // in stack frames.
                erroModel.ApplicationName = AppInfo.Name.Replace(".Android", "");
            }
        }
    }
}
