using System.Linq;
using GaldeMex;
using Xamarin.Forms;
using Xunit;

namespace Squid.Tests
{
    [Collection("app")]
    public class StartTests
    {
        // No server answers: SplashScreen -> MainActivity -> App -> MainPage; the free account is taken
        // offline and, with no model in the catalogue yet, the catalogue update page comes over it.
        [Fact]
        public void StartsToMainPageWithCatalogueUpdateOverIt()
        {
            AppHost.Start();
            AppHost.WaitFor(() => Application.Current?.MainPage is MainPage, "the main page");
            AppHost.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is UpdatePage, "the update page", 60);
        }
    }
}
