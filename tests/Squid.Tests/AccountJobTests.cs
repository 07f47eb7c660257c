using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FormsPlugin.Iconize;
using GaldeMex;
using SquidShared;
using Xamarin.Forms;
using Xunit;

namespace Squid.Tests
{
    /// <summary>
    /// Joins the "app" collection, which AppHost.cs defines with parallel runs disabled, because
    /// these tests change app state that other tests in the collection also use.
    /// </summary>
    [Collection("app")]
    public class AccountJobTests
    {
        /// <summary>
        /// The log-off test expects CommonParam to hold this e-mail afterwards, together with the
        /// server's token for it.
        /// </summary>
        const string Free = "freeapp@mail.example";

        /// <summary>
        /// The topmost modal page, or null when none is pushed; callers read it on the UI thread,
        /// through OnUI or inside WaitFor.
        /// </summary>
        static Page Top() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

        // The stand-in server's data copied to a folder of its own, changed there, and served until disposed.
        static IDisposable ServedData(Action<string> change)
        {
            // Directory.GetFiles is not recursive, so only the files directly in the data folder
            // are copied, not its subfolders.
            string data = SquidServer.Server.Data, copy = Directory.CreateTempSubdirectory("squid-data").FullName;
            foreach (var f in Directory.GetFiles(data))
                File.Copy(f, Path.Combine(copy, Path.GetFileName(f)));
            // The edit runs on the copy before Data is switched to it, so the server only ever
            // serves the copy after the change is complete.
            change(copy);
            SquidServer.Server.Data = copy;
            // Data is set back before the copy is deleted, so the server is no longer pointed at
            // the folder when it disappears.
            return new AppHost.Undo(() =>
            {
                SquidServer.Server.Data = data;
                Directory.Delete(copy, true);
            });
        }

        // The account page as the toolbox's user button opens it.
        static LoginPage OpenAccount()
        {
            // The toolbox's Logoff handler is called directly with a null sender; the wait that
            // follows relies on it pushing a LoginPage.
            AppHost.OnUI(() => FloatingToolbox.Instance.Logoff(null, EventArgs.Empty));
            AppHost.WaitFor(() => Top() is LoginPage, "the account page");
            return (LoginPage)AppHost.OnUI(Top);
        }

        /// <summary>
        /// Both entries are filled and the first Button of logInForm is clicked in a single
        /// UI-thread call, so the click sees the texts just set; SendClicked raises Clicked as a
        /// tap would.
        /// </summary>
        static void Submit(LoginPage page, string email, string password) => AppHost.OnUI(() =>
        {
            page.FindByName<Entry>("email").Text = email;
            page.FindByName<Entry>("password").Text = password;
            ((IButtonController)page.FindByName<StackLayout>("logInForm").Children.OfType<Button>().First()).SendClicked();
        });

        // Login or logout closes the page, then the main page runs its catalogue update.
        static void WaitClosedAndUpdated(DateTime before) =>
            AppHost.WaitFor(() => UpdatePage.LastUpdate > before && !Application.Current.MainPage.Navigation.ModalStack.Any(), "the page to close and the update after it", 60);

        // Empty fields give their reasons; the ordinary account logs in (its password in the body of a
        // POST, not in the address), the account page then shows it with its subscription; logging off
        // goes back to the shared free account with the server's token.
        [Fact]
        public async Task LoginShowsSubscriptionsAndLogOffReturnsToFreeAccount()
        {
            // Returns once the server, the app and the start's catalogue update are all done.
            AppHost.Ready();
            // The log is created before any login and disposed when the test ends, so it records
            // the free-account check below as well as the skipper's login.
            using var log = new ServerLog();
            // From the free account the start logs in with (another test may have left a person logged in).
            Assert.True(await AppHost.OnUI(() => Controller.CheckLogin(null, null, false)).WaitAsync(TimeSpan.FromSeconds(30)));
            var page = OpenAccount();
            // Logged in as the free account, the page shows the login form, not the account
            // details.
            Assert.True(AppHost.OnUI(() => page.FindByName<StackLayout>("logInForm").IsVisible && !page.FindByName<StackLayout>("infoForm").IsVisible));

            // With both fields empty, the e-mail error is the one expected; only the end of the
            // error text is checked.
            Submit(page, "", "");
            AppHost.WaitFor(() => page.FindByName<Label>("error").IsVisible && page.FindByName<Label>("error").Text.EndsWith("Blank Email"), "the blank e-mail error");
            Submit(page, "skipper@example.org", "");
            AppHost.WaitFor(() => page.FindByName<Label>("error").IsVisible && page.FindByName<Label>("error").Text.EndsWith("Blank Password"), "the blank password error");

            // Taking LastUpdate before submitting makes the wait pass only on an update that
            // finishes after this login.
            var before = UpdatePage.LastUpdate;
            Submit(page, "skipper@example.org", "skipper");
            WaitClosedAndUpdated(before);
            var logins = log.Hits("/squidmobile/authentication.php");
            Assert.All(logins, h => Assert.Equal(("POST", ""), (h.Method, h.Query ?? "")));
            Assert.Contains(logins, h => h.Text == "email=skipper%40example.org&password=skipper");

            page = OpenAccount();
            // Each subscription row's labels are joined with spaces and the rows with ";", so a
            // single row with labels "Free" and "Active" gives "Free Active".
            var shown = AppHost.OnUI(() => (page.FindByName<StackLayout>("infoForm").IsVisible, page.FindByName<StackLayout>("logInForm").IsVisible,
                page.FindByName<Label>("lblInfo").Text,
                string.Join(";", page.FindByName<StackLayout>("stkSubs").Children.Cast<StackLayout>().Select(r => string.Join(" ", r.Children.Cast<Label>().Select(l => l.Text))))));
            Assert.Equal((true, false, "skipper@example.org", "Free Active"), shown);

            // Log-off is the only Button inside infoForm; Single fails the test if there is not
            // exactly one.
            before = UpdatePage.LastUpdate;
            AppHost.OnUI(() => ((IButtonController)page.FindByName<StackLayout>("infoForm").Children.OfType<Button>().Single()).SendClicked());
            WaitClosedAndUpdated(before);
            // After log-off the free e-mail and the server's token for it are held, the password
            // is null, and the app counts as directly logged in on the free account.
            Assert.Equal((Free, SquidServer.Server.Token(Free), null, true, true), AppHost.OnUI(() =>
                (CommonParam.Instance.EMAIL, CommonParam.Instance.TOKEN, CommonParam.Instance.PASSWORD, Controller.DirectLoggedIn(), Controller.isFree)));

            // The page shows the login form again; it is then popped and the test waits for an
            // empty modal stack, so later tests start with no page open.
            page = OpenAccount();
            Assert.True(AppHost.OnUI(() => page.FindByName<StackLayout>("logInForm").IsVisible && !page.FindByName<StackLayout>("infoForm").IsVisible));
            AppHost.OnUI(() => page.Navigation.PopModalAsync());
            AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Any(), "the account page to close");
        }

        // The update page brings back a catalogue row missing locally (and stores it); the toolbar's
        // catalogue button then lists each model of the server's catalog.json with its variables, the
        // areas the free licence covers (not the paid Mediterranean) and its steps.
        [Fact]
        public void CatalogueUpdatesAndCataloguePageListsModels()
        {
            AppHost.Ready();
            // Removing model 3 and the weatherModel version, then saving the Model table, leaves
            // the local catalogue without a row the server has, so the update has something to
            // bring back.
            AppHost.OnUI(() =>
            {
                Model.All.RemoveAll(m => m.id == 3);
                UpdateVersion.All.RemoveAll(v => v.TABLE_NAME == "weatherModel");
                DBManager.SaveTable<Model>();
            });
            var before = UpdatePage.LastUpdate;
            // Pushing an UpdatePage runs an update; the wait needs LastUpdate to move past before
            // and the page to close.
            AppHost.OnUI(() => Application.Current.MainPage.Navigation.PushModalAsync(new UpdatePage()));
            WaitClosedAndUpdated(before);
            Assert.Equal(("OCEAN", 0.25f), AppHost.OnUI(() => Model.All.Where(m => m.id == 3).Select(m => (m.LIB, m.PRECISION)).Single()));
            // LoadTable reads from storage, so this checks that the row was saved and not only
            // held in memory.
            Assert.Contains(DBManager.LoadTable<Model>(), m => m.id == 3 && m.LIB == "OCEAN");
            // The version row is recreated with the number 1.
            Assert.Equal(1, AppHost.OnUI(() => UpdateVersion.All.Single(v => v.TABLE_NAME == "weatherModel").NUMBER_LAST_MOD));

            // The account goes form-encoded: a password with &, + and % reaches the server whole.
            using (var log = new ServerLog())
            {
                // The current account is kept so that the finally block can restore it even if the
                // update fails or times out.
                var account = AppHost.OnUI(() => (CommonParam.Instance.EMAIL, CommonParam.Instance.PASSWORD));
                // The e-mail and password contain "+", "&" and "%", each of which must be
                // percent-encoded in a form body to arrive unchanged.
                AppHost.OnUI(() => (CommonParam.Instance.EMAIL, CommonParam.Instance.PASSWORD) = ("sea+1@example.org", "p&ss+w%rd"));
                try
                {
                    // StartUpdate returns a task; Wait gives false if it has not finished within
                    // 30 s, which fails the assertion.
                    Assert.True(AppHost.OnUI(() => Update.StartUpdate()).Wait(TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    AppHost.OnUI(() => (CommonParam.Instance.EMAIL, CommonParam.Instance.PASSWORD) = account);
                }
                // The body is split on "&", each field on its first "=", and each value unescaped,
                // so "password=p%26ss%2Bw%25rd" gives "p&ss+w%rd".
                var form = log.Hits("/squidmobile/update.php").Single().Text.Split('&').Select(f => f.Split('=', 2)).ToDictionary(f => f[0], f => Uri.UnescapeDataString(f.Length > 1 ? f[1] : ""));
                Assert.Equal(("sea+1@example.org", "p&ss+w%rd"), (form["email"], form["password"]));
                // The request field carries JSON that names the tables to update.
                Assert.Contains("\"tables\"", form["request"]);
            }

            // A catalogue row that cannot be read leaves the other tables updated and its table's
            // version as stored, so that the row is asked for again.
            using (ServedData(dir =>
            {
                var catalog = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "catalog.json")));
                // A row the app cannot read is appended to the served catalogue's subscription
                // array.
                catalog["subscription"].AsArray().Add(System.Text.Json.Nodes.JsonNode.Parse("[\"x\", \"Broken\", \"\", 1]"));
                File.WriteAllText(Path.Combine(dir, "catalog.json"), catalog.ToJsonString());
            }))
            {
                AppHost.OnUI(() =>
                {
                    Model.All.RemoveAll(m => m.id == 3);
                    // Removing both version rows makes the update ask for the weatherModel and
                    // subscription tables together.
                    UpdateVersion.All.RemoveAll(v => v.TABLE_NAME == "weatherModel" || v.TABLE_NAME == "subscription");
                    DBManager.SaveTable<Model>();
                    DBManager.SaveTable<UpdateVersion>();
                });
                Assert.True(AppHost.OnUI(() => Update.StartUpdate()).Wait(TimeSpan.FromSeconds(30)));
                // Model 3 comes back even though the subscription table holds the broken row.
                Assert.Contains(AppHost.OnUI(() => Model.All.ToList()), m => m.id == 3);
                // The subscription version is still missing from storage, so the next update asks
                // for that table again.
                Assert.DoesNotContain(DBManager.LoadTable<UpdateVersion>(), v => v.TABLE_NAME == "subscription");
            }
            // With the original data served again, this update runs before the catalogue page is
            // opened, so the listing below follows an update against the normal data.
            Assert.True(AppHost.OnUI(() => Update.StartUpdate()).Wait(TimeSpan.FromSeconds(30)));

            AppHost.OnUI(() =>
            {
                // The catalogue button is the second IconLabel in the toolbar's StackLayout, and
                // its first gesture recognizer is cast to a tap.
                var book = ((StackLayout)MainToolbar.Instance.Content).Children.OfType<IconLabel>().ElementAt(1); // after the "more" button
                ((TapGestureRecognizer)book.GestureRecognizers[0]).SendTapped(book);
            });
            AppHost.WaitFor(() => Top() is SquidPage, "the catalogue page");
            var listed = AppHost.OnUI(() =>
            {
                // The catalogue sits two ContentViews deep: the SquidPage's baseView holds a
                // ContentView whose content is the CatalogPage.
                var catalog = (CatalogPage)((ContentView)((SquidPage)Top()).FindByName<ContentView>("baseView").Content).Content;
                // Each ModelCatalogView becomes "name|description|variables|areas|steps"; line
                // breaks in the variables become commas, and area lines that start with a tab are
                // dropped, so only the top-level area names remain.
                return catalog.FindByName<StackLayout>("stkContainer").Children.Cast<ModelCatalogView>().Select(v => string.Join("|",
                    v.FindByName<Label>("lblName").Text, v.FindByName<Label>("lblDescription").Text,
                    v.FindByName<Label>("lblVars").Text.Replace("\n", ","),
                    string.Join(",", v.FindByName<Label>("lblAreas").Text.Split('\n').Where(l => !l.StartsWith("\t"))),
                    v.FindByName<Label>("lblSteps").Text)).ToList();
            });
            // The expected order is the order of stkContainer's children.
            Assert.Equal(new[]
            {
                "Global 1°|Resolution: 1°|Wind 10 m,Gusts,Pressure (MSL),Temperature 2 m,Precipitation|World|7 days forecast, every 3 h",
                "Europe 0.25°|Resolution: 0.25°|Wind 10 m,Gusts,Pressure (MSL),Temperature 2 m|Europe|3 days forecast, every 1 h",
                "North Atlantic Ocean|Resolution: 0.25°|Wave height,Current|Atlantic|3 days forecast, every 3 h",
            }, listed);
            AppHost.OnUI(() => Top().Navigation.PopModalAsync());
            // The wait also requires SquidPage.openPages to be empty, not only the modal stack.
            AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Any() && !SquidPage.openPages.Any(), "the catalogue page to close");
        }

        // Refusals end the login check: a refused token refresh gives "Backend reject", and a server
        // that refuses the free account leads the start's check to the login page (it used to ask again for ever).
        [Fact]
        public async Task RefusedTokenAndRefusedFreeAccountEndTheCheck()
        {
            // Starts from the ready state; the finally block restores the free-account login
            // whatever the assertions do.
            AppHost.Ready();
            try
            {
                // A stale token, followed by a reset of the check, makes LoggedIn run a new check
                // with that token.
                AppHost.OnUI(() => { CommonParam.Instance.TOKEN = "stale"; Controller.ResetLoginCheck(); });
                bool refreshed = await AppHost.OnUI(() => Controller.LoggedIn()).WaitAsync(TimeSpan.FromSeconds(30));
                // The refresh must end false with the reason "Backend reject" rather than keep
                // waiting; the 30 s timeout fails the test otherwise.
                Assert.Equal((false, "Backend reject"), (refreshed, Controller.LoginProblem));

                // The served accounts.json is replaced with a list holding only the skipper
                // account, so the server refuses the free account.
                using (ServedData(dir => File.WriteAllText(Path.Combine(dir, "accounts.json"), "[{\"email\":\"skipper@example.org\",\"password\":\"skipper\"}]")))
                {
                    // With the e-mail and token cleared, the start's check falls back to the free
                    // account, which is now refused.
                    AppHost.OnUI(() => { CommonParam.Instance.EMAIL = null; CommonParam.Instance.TOKEN = null; Controller.ResetLoginCheck(); MainPage.Instance.CheckLogin(); });
                    AppHost.WaitFor(() => Top() is LoginPage, "the login page after the free account is refused");
                    Assert.False(AppHost.OnUI(Controller.DirectLoggedIn));
                }
            }
            finally
            {
                // Pops any LoginPage left open, logs in with the free account again as the first
                // test does, and waits for an empty modal stack, so later tests start logged in
                // with no page open.
                AppHost.OnUI(() => { if (Top() is LoginPage p) p.Navigation.PopModalAsync(); });
                Assert.True(await AppHost.OnUI(() => Controller.CheckLogin(null, null, false)).WaitAsync(TimeSpan.FromSeconds(30)));
                AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Any(), "the login page to close");
            }
        }
    }
}
