// The start: what Android does at launch (the MainLauncher activity with an optional file Intent), then the UI loop.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;

static class Program
{
    static int Main(string[] args)
    {
        Host.Tablet = args.Contains("--tablet");
        var file = args.FirstOrDefault(a => !a.StartsWith("--"));
        var main = Assembly.Load("GaldeMex").GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        if (main == null)
        {
            Console.Error.WriteLine("no MainLauncher activity in GaldeMex");
            return 1;
        }
        Host.Init();
        // SIGTERM and SIGINT are cancelled and turned into a quit on the UI thread.
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Quit);
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Quit);
        var intent = new Intent(file == null ? "android.intent.action.MAIN" : Intent.ActionView);
        if (file != null) intent.Data = Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(file)));
        Host.Post(() => Activity.Launch(main, intent));
        Host.Run();
        return 0;
    }

    static void Quit(PosixSignalContext context)
    {
        context.Cancel = true;
        Host.Post(Host.Quit);
    }
}
