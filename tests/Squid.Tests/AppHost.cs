using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Xunit;

namespace Squid.Tests
{
    // Starts the app once per test run as the launcher does: HOME in a fresh folder, the MainLauncher
    // activity on a UI thread running the host loop. Tests that touch app state share the "app" collection.
    public static class AppHost
    {
        static readonly object gate = new object();
        static bool started;

        public static string Home { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "squid-" + Guid.NewGuid().ToString("N"))).FullName;

        static AppHost() => Environment.SetEnvironmentVariable("HOME", Home);

        public static void Start()
        {
            lock (gate)
            {
                if (started) return;
                started = true;
                var main = typeof(GaldeMex.Constants).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                new Thread(() =>
                {
                    Host.Init();
                    Host.Post(() => Activity.Launch(main, new Intent("android.intent.action.MAIN")));
                    Host.Run();
                }) { IsBackground = true }.Start();
            }
        }

        // The stand-in server in this process on a free loopback port, SQUID_SERVER pointed at it.
        public static void StartServer()
        {
            lock (gate)
            {
                if (Environment.GetEnvironmentVariable("SQUID_SERVER") != null) return;
                var server = SquidServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
                server.StartAsync().Wait();
                Environment.SetEnvironmentVariable("SQUID_SERVER", server.Urls.First());
            }
        }

        public static T OnUI<T>(Func<T> f)
        {
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Host.Post(() => { try { result = f(); } catch (Exception e) { error = e; } done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "UI thread did not answer");
            if (error != null) throw error;
            return result;
        }

        public static void OnUI(Action a) => OnUI(() => { a(); return 0; });

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!OnUI(condition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }
    }

    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection { }
}
