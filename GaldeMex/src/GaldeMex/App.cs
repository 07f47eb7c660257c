/*
 * Initialises Controller before creating MainPage. Sleep and resume pause and wake the GPS
 * controller, and resume also calls LoadImportedFileInternal when MainPage.Instance exists.
 */
using Xamarin.Forms;

namespace GaldeMex
{
    public class App : Application
    {
        public App()
        {
            Controller.Init();
            MainPage = new MainPage();
        }

        protected override void OnSleep()
        {
            NMEAGPSController.Sleep(true);
        }

        protected override void OnResume()
        {
            NMEAGPSController.Sleep(false);
            GaldeMex.MainPage.Instance?.LoadImportedFileInternal();
        }
    }
}
