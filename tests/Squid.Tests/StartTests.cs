using System;
using System.Linq;
using GaldeMex;
using Xamarin.Forms;
using Xunit;

namespace Squid.Tests
{
    [Collection("app")]
    public class StartTests
    {
        // As stubs/start runs it: SplashScreen -> MainActivity -> App -> MainPage; with no model in the
        // catalogue yet, the catalogue update page comes over it and closes once the update is done.
        [Fact]
        public void StartsToMainPageWithCatalogueUpdateOverIt()
        {
            AppHost.StartServer();
            AppHost.Start();
            AppHost.WaitFor(() => Application.Current?.MainPage is MainPage, "the main page");
            AppHost.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is UpdatePage || UpdatePage.LastUpdate != DateTime.MinValue, "the update page", 60);
        }
    }
}
