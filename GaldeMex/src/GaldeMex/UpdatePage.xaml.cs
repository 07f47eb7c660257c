/*
 * Keeps retrying the catalog refresh until it succeeds or enough weather models and zones are
 * already stored. If nothing is stored, it shows a one-time offline alert and waits a second
 * between attempts. It then stamps the update time and pops itself off the modal stack.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SquidShared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeMex
{
    public partial class UpdatePage : ContentPage
    {
        /// <summary>
        /// Stays at DateTime.MinValue until the first pass of DoAsync completes.
        /// </summary>
        public static DateTime LastUpdate = DateTime.MinValue;

        public UpdatePage ()
        {
            InitializeComponent ();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // DoAsync is async void, so it runs without being awaited.
            DoAsync();
        }

        async void DoAsync()
        {
            bool isDone = false;
            bool isFirst = true;
            bool forceExtra = false;


            while (!isDone)
            {
                try
                {
                    await Controller.UpdateCatalog();
                    if (forceExtra)
                    {
                        forceExtra = false;
                    }
                    else
                    {
                        isDone = true;
                    }
                }
                catch
                {
                    // A failed refresh is accepted only if at least one Model exists and some
                    // ZoneGeo has a ROUTINGNAME.
                    if (ISquidTable<Model>.All.Count == 0 || ISquidTable<ZoneGeo>.All.Where(t => t.ROUTINGNAME != null).FirstOrDefault() == null)
                    {
                        if (isFirst)
                        {
                            isFirst = false;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await this.DisplayAlert("Offline", "Please connect to the Internet the first time you use the App to retrieve weather models.", "OK");
                            });
                        }

                        isDone = false;
                        // Retries once per second until a refresh succeeds.
                        await Task.Delay(1000);
                    }
                    else
                    {
                        isDone = true;
                    }
                }
            }
            // isFirst is false only when the offline alert was shown, meaning stored data was
            // missing at least once.
            if (!isFirst)
            {
                Controller.ResetLoginCheck();
            }
            LastUpdate = DateTime.Now;
            try
            {
                // Popping is marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() => this.Navigation.PopModalAsync());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

    }
}
