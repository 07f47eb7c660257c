// Stand-in for the Android main looper: one UI thread with a queue and timers, screen size, outbox.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Android.App
{
    public static class Host
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<(DateTime due, TimeSpan every, Func<bool> f)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        static readonly AutoResetEvent wake = new AutoResetEvent(false);
        static Thread ui;
        static bool running;

        public static bool Tablet;
        public static float Density = 1;
        public static int WidthDip => Tablet ? 1024 : 360;
        public static int HeightDip => Tablet ? 768 : 640;
        public static Action Idle;

        public static string Home => Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath();
        public static bool IsUIThread => Thread.CurrentThread == ui;

        public static void Init()
        {
            ui = Thread.CurrentThread;
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            SynchronizationContext.SetSynchronizationContext(new Context());
        }

        public static void Post(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
            }
            wake.Set();
        }

        /// <summary>
        /// The timer is registered only when the loop runs this posted action. As with
        /// Device.StartTimer, a true result from f schedules it again one interval later.
        /// </summary>
        public static void StartTimer(TimeSpan every, Func<bool> f) => Post(() => timers.Add((DateTime.UtcNow + every, every, f)));

        public static void Run()
        {
            for (running = true; running;)
            {
                while (true)
                {
                    Action a;
                    lock (queue)
                    {
                        if (queue.Count == 0) break;
                        a = queue.Dequeue();
                    }
                    Guard(a);
                }
                var now = DateTime.UtcNow;
                foreach (var t in timers.ToArray())
                {
                    if (t.due > now) continue;
                    timers.Remove(t);
                    var again = false;
                    Guard(() => again = t.f());
                    if (again) timers.Add((now + t.every, t.every, t.f));
                }
                if (Idle != null) Guard(Idle);
                // With no Idle handler the loop sleeps up to one second unless a post or a due
                // timer wakes it; with one it wakes about every 15 ms.
                var next = now.AddMilliseconds(Idle == null ? 1000 : 15);
                foreach (var t in timers) if (t.due < next) next = t.due;
                var wait = next - DateTime.UtcNow;
                if (wait > TimeSpan.Zero) wake.WaitOne(wait);
            }
        }

        public static void Quit()
        {
            Activity.Current?.Pause();
            Stop();
        }

        static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e) when (Runtime.AndroidEnvironment.Raise(e))
            {
                Console.Error.WriteLine(e);
            }
        }

        public static void Stop()
        {
            running = false;
            wake.Set();
        }

        public static string Outbox(string name)
        {
            var dir = Path.Combine(Home, "outbox");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// This stub does not start an activity for the URI; it writes the URI to an outbox file
        /// and prints it.
        /// </summary>
        public static void OpenUri(string uri)
        {
            var path = Outbox("uri-" + DateTime.UtcNow.Ticks + ".txt");
            File.WriteAllText(path, uri);
            Console.WriteLine("open: " + uri + " -> " + path);
        }

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsUIThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Host.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
