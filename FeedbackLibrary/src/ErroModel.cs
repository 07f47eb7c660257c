/*
 * Holds the app, device and exception details that Feedback fills in, serializes to JSON and posts
 * as one crash report.
 */
using System;

namespace FeedbackLibrary
{
    public class ErroModel
    {
        public string ApplicationName { get; set; }
        public string ExceptionRaised { get; set; }
        public string ExceptionPackage { get; set; }
        /// <summary>
        /// Text after the last " in " of the chosen stack frame, or "Not specified".
        /// </summary>
        public string TargetedLine { get; set; }
        public string Version { get; set; }
        public string Build { get; set; }
        public string DeviceType { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceVersion { get; set; }
        public string OS { get; set; }
        public string Stacktrace { get; set; }
    }
}
