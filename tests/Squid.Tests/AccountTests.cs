using System.Linq;
using GaldeMex;
using SquidShared;
using Xamarin.Forms;
using Xunit;

namespace Squid.Tests
{
    [Collection("app")]
    public class AccountTests
    {
        static void Submit(LoginPage page, string email, string password) => AppHost.OnUI(() =>
        {
            page.FindByName<Entry>("email").Text = email;
            page.FindByName<Entry>("password").Text = password;
            ((IButtonController)page.FindByName<StackLayout>("logInForm").Children.OfType<Button>().First()).SendClicked();
        });

        static bool CatalogueReady() => ISquidTable<Model>.All.Count > 0 && !Application.Current.MainPage.Navigation.ModalStack.Any(p => p is UpdatePage);

        // The login page as the toolbox opens it: a wrong password shows the error and keeps the page;
        // the right one closes it, holds the token and only the free subscription, and the catalogue
        // update that follows fills the models.
        [Fact]
        public void OrdinaryAccountLogsInAndCatalogueFills()
        {
            AppHost.Ready();
            var page = AppHost.OnUI(() => { var p = new LoginPage(); Application.Current.MainPage.Navigation.PushModalAsync(p); return p; });

            Submit(page, "skipper@example.org", "wrong");
            AppHost.WaitFor(() => page.FindByName<Label>("error").IsVisible, "the login error");
            Assert.Contains(page, AppHost.OnUI(() => Application.Current.MainPage.Navigation.ModalStack.ToList()));

            Submit(page, "skipper@example.org", "skipper");
            AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Contains(page), "the login page to close");
            Assert.Equal("skipper@example.org", CommonParam.Instance.EMAIL);
            Assert.NotNull(CommonParam.Instance.TOKEN);
            Assert.True(Controller.isFree);
            AppHost.WaitFor(CatalogueReady, "the catalogue update after login", 60);
        }
    }
}
