/*
 * Launcher activity that also opens .grb2, .kml and .pol files passed as content URIs. When the
 * intent carries data, OnCreate looks up the display name and copies the content into the app's
 * personal folder. It then puts the file's path in Controller.ImportedFile, or the error message
 * in brackets if the copy fails. After a half-second delay it starts MainActivity on the UI
 * thread, and NoHistory keeps the splash off the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Provider;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GaldeMex.Droid
{
    [Activity(Label = "Squid Mobile", Icon = "@drawable/icon", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    [IntentFilter(new[] { Intent.ActionView },
           Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
           DataScheme = ContentResolver.SchemeContent,
           DataMimeType = "application/octet-stream",
           DataPathPattern = ".*\\.grb2")]
    [IntentFilter(new[] { Intent.ActionView },
           Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
           DataScheme = ContentResolver.SchemeContent,
           DataMimeType = "application/vnd.google-earth.kml+xml",
           DataPathPattern = ".*\\.kml")]
    [IntentFilter(new[] { Intent.ActionView },
           Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
           DataScheme = ContentResolver.SchemeContent,
           DataMimeType = "text/plain",
           DataPathPattern = ".*\\.pol")]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.start_page);

            // Android only. If ACTION_VIEW intent, then save the file on disk, and let the app know the filename.
            if (Intent.Data != null)
            {
                string name = null;
                try
                {
                    // A null cursor or an empty result throws before name is set, and the empty
                    // catch leaves name null, so no copy is tried.
                    ICursor returnCursor = ContentResolver.Query(Intent.Data, new String[] { IOpenableColumns.DisplayName }, null, null, null);
                    returnCursor.MoveToFirst();
                    int columnIndex = returnCursor.GetColumnIndex(IOpenableColumns.DisplayName);
                    // GetColumnIndex returns -1 when the provider lacks the column, which leaves
                    // name null.
                    if (columnIndex >= 0)
                    {
                        name = returnCursor.GetString(columnIndex);
                    }
                    returnCursor.Close();
                }
                catch { }

                if (name != null)
                {
                    try
                    {
                        // making copy in the app's personal folder
                        var fileName = System.IO.Path.GetFileName(name);
                        // GetFileName drops any directory part, so "dir/map.kml" becomes
                        // "map.kml". Rejecting empty, "." and ".." keeps the target a file
                        // directly inside the personal folder.
                        if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                        {
                            throw new IOException("Invalid file name: " + name);
                        }
                        // File.Create overwrites a file of the same name left by an earlier
                        // import.
                        var filePath = System.IO.Path.Combine(
                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                            fileName);
                        //input stream from SAF folder
                        using System.IO.Stream fileInput = ContentResolver.OpenInputStream(Intent.Data);
                        //output stream to internal folder
                        using System.IO.FileStream fileOutput = System.IO.File.Create(filePath);
                        //write data from SAF stream to internal memory
                        fileInput.CopyTo(fileOutput);
                        // Closing here flushes the copy before its path is published, because the
                        // using declarations dispose the streams only when the try block ends.
                        fileOutput.Close();
                        Controller.ImportedFile = filePath;
                    }
                    catch (System.Exception exception)
                    {
                        // Failures, the invalid-name exception among them, put the message in
                        // square brackets in place of a path.
                        Controller.ImportedFile = "[" + exception.Message + "]";
                    }
                }
            }

            // Outside the debugger, we still get the log file, but we can't load a view until
            // a little delay takes place.
            // Also - debugger (slow) catches an auth exception if we don't wait.
            Task.Delay(500).ContinueWith(t => Process(), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Process()
        {
            Intent newActivity = new Intent(this, typeof(MainActivity));
            // ReorderToFront brings a running MainActivity to the top instead of making another
            // instance, and StartActivityIfNeeded starts one only when the intent needs it.
            newActivity.SetFlags(ActivityFlags.ReorderToFront);
            StartActivityIfNeeded(newActivity, 0);

            return;
        }

    }
}
