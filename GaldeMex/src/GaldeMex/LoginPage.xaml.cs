/*
 * Login modal: on construction it shows either an account panel listing the user's current
 * subscriptions or the login form. Its buttons sign in through Controller.CheckLogin, offer to
 * merge a store purchase account into the new login, sign out, or send the user to an external
 * account-creation page. After a successful sign-in or sign-out it closes itself and calls
 * MainPage.Instance.AlreadyLogged.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SquidShared;

namespace GaldeMex
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set while SubmitClicked awaits the login call, so a second tap during that time does
        /// nothing.
        /// </summary>
        private bool isSubmitting = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public LoginPage()
        {
            InitializeComponent();
            lblVersion.Text = Constants.kCurrentVersionDescription;
            magicStack.AutoSize = true;
            UpdateData();
        }

        void UpdateData()
        {
            // A missing email is replaced by the default free-app address, which the test below
            // treats as not logged in.
            if (CommonParam.Instance.EMAIL == null)
            {
                CommonParam.Instance.EMAIL = "freeapp@mail.example";
            }
            // The account panel shows only for a direct login with a real account; the default
            // address and addresses under the generated-users domain get the login form instead.
            if (Controller.DirectLoggedIn() && CommonParam.Instance.EMAIL != "freeapp@mail.example" && !CommonParam.Instance.EMAIL.EndsWith("@users.dorroza.be"))
            {
                infoForm.IsVisible = true;
                logInForm.IsVisible = false;
                error.IsVisible = false;
                lblInfo.Text = CommonParam.Instance.EMAIL;
                stkSubs.Children.Clear();
                // Subscriptions ending today or later, soonest first; each becomes a row with its
                // name on the left and its end date, or "Active" for free ones, on the right.
                var allNotExpired = UserSub.All.Where(q => q.FIN >= DateTime.Today).OrderBy(q => q.FIN);
                foreach (var line in allNotExpired)
                {
                    var sl = new StackLayout();
                    sl.Orientation = StackOrientation.Horizontal;
                    var lbl = new Label();
                    lbl.Text = line.subscription.LIB;
                    lbl.HorizontalOptions = LayoutOptions.StartAndExpand;
                    lbl.TextColor = Color.White;
                    var lbl2 = new Label();
                    if (!line.isFree)
                    {
                        lbl2.Text = line.FIN.ToShortDateString();
                    }
                    else
                    {
                        lbl2.Text = "Active";
                    }
                    lbl2.HorizontalOptions = LayoutOptions.End;
                    lbl2.XAlign = TextAlignment.End;
                    lbl2.TextColor = Color.White;
                    sl.Children.Add(lbl);
                    sl.Children.Add(lbl2);
                    stkSubs.Children.Add(sl);
                }
            }
            else
            {
                logInForm.IsVisible = true;
                infoForm.IsVisible = false;
            }
        }

        private async void SubmitClicked(object sender, EventArgs e)
        {
            if (this.isSubmitting)
            {

            }
            else
            {
                this.isSubmitting = true;
                error.IsVisible = false;
                if (await Controller.CheckLogin(email.Text, password.Text,true))
                {
                    await Navigation.PopModalAsync();
                    // The merge offer appears only when a store account email is known, differs
                    // from the email just logged in, and is not the default address; the password
                    // typed here is passed to MergeAccounts.
                    if (CommonParam.Instance.APPSTOREEMAIL != null && CommonParam.Instance.APPSTOREEMAIL != CommonParam.Instance.EMAIL && CommonParam.Instance.EMAIL != "freeapp@mail.example")
                    {
                        if (await MainPage.Instance.DisplayAlert("Merge Accounts", String.Format(Translate.MergeDescription, CommonParam.Instance.EMAIL), Translate.YES, Translate.NO))
                        {
                            if (!await PurchaseController.MergeAccounts(password.Text))
                            {
                                await MainPage.Instance.DisplayAlert("Merge Accounts", Translate.MergeImpossible, "OK");
                            }
                            else
                            {
                                await MainPage.Instance.DisplayAlert("Merge Completed", String.Format(Translate.MergeSuccess, CommonParam.Instance.EMAIL), "OK");
                            }
                        }
                    }
                    MainPage.Instance.AlreadyLogged();
                }
                else
                {
                    // Controller.LoginProblem is appended on a second line so the reason shows
                    // under the generic message.
                    error.Text = Translate.Wrongloginorpassword + "\n" + Controller.LoginProblem;
                    error.IsVisible = true;
                }
                this.isSubmitting = false;
            }
        }

        private async void CreateClicked(object sender, EventArgs e)
        {
            // The modal is closed before the browser opens, so the user comes back to the main
            // page.
            await Navigation.PopModalAsync();
            Device.OpenUri(new Uri("https://www.weather-charts.example/en/authentication?back=my-account"));
        }

        private async void CloseClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();

        }
        private async void LogoutClicked(object sender, EventArgs e)
        {
            // Sign-out goes through CheckLogin with null credentials and false as the third
            // argument; a true result is treated as success.
            if (await Controller.CheckLogin(null,null,false))
            {
                Navigation.PopModalAsync();
                MainPage.Instance.AlreadyLogged();
            }
            else
            {
                error.Text = Translate.Wrongloginorpassword;
                error.IsVisible = true;
            }

        }
    }
}
