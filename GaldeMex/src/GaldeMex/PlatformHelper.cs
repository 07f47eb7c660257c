// Host stand-in for the Android mail composer and the store review prompt: writes what was asked to $HOME/outbox.
using System;
using System.IO;

namespace GaldeMex
{
    public static class PlatformHelper
    {
        /// <summary>
        /// Builds To and Subject lines, a blank line, then the body; returns whether the file was
        /// written.
        /// </summary>
        public static bool SendMail(string subject, string to, string body)
        {
            return Outbox("mail", "To: " + to + "\nSubject: " + subject + "\n\n" + body, "mail to " + to);
        }

        internal static bool Outbox(string kind, string text, string log)
        {
            try
            {
                var dir = Path.Combine(Android.App.Host.Home, "outbox");
                Directory.CreateDirectory(dir);
                // One file per call, named after the kind and the UTC time down to milliseconds.
                var file = Path.Combine(dir, kind + "-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".txt");
                File.WriteAllText(file, "host stand-in (" + kind + "): nothing was sent\n" + text + "\n");
                Console.WriteLine("host stand-in: " + log + " -> " + file);
                return true;
            }
            catch
            {
                // Any path or I/O failure is caught and reported only as false.
                return false;
            }
        }
    }

    public static class XReview
    {
        public static void AskReview()
        {
            // The result of the write is not checked here.
            PlatformHelper.Outbox("review", "The app asked the store for its review prompt.", "review prompt asked");
        }
    }
}
