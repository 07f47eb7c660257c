/*
 * Wraps a view in a modal page with a title bar and tracks open pages in a static dictionary keyed
 * by title, so each title opens at most one page. Show reserves the key, then on the main thread
 * builds the page, pauses the main page's glView and pushes the page. OnDisappearing releases the
 * key once the page has left the modal stack, and resumes glView when no entries remain. The close
 * and save buttons pop the page, but each has a guard: one for active downloads and one for views
 * that reject the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace GaldeMex
{
    public partial class SquidPage : ContentPage
    {
        string title;
        XSafeZoneView content;
        bool isStepPage;
        /// <summary>
        /// A null value marks a page that has been reserved but not yet built and pushed.
        /// </summary>
        public static Dictionary<string, SquidPage> openPages = new Dictionary<string, SquidPage>();
        bool HasToSaveConsole;

        public static void Show(Page inPage, View inView, String inTitle, String inBtnName = "")
        {
            if (!openPages.ContainsKey(inTitle))
            {
                // The key is reserved synchronously, so a second call with the same title arriving
                // before the main-thread work runs is ignored.
                openPages.Add(inTitle, null);
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        openPages[inTitle] = new SquidPage(inView, inTitle, inBtnName);
                        MainPage.Instance.glView.Pause();
                        inPage.Navigation.PushModalAsync(openPages[inTitle]);
                    }
                    catch
                    {
                        // Frees the title if construction or the push call throws, so the page can
                        // be opened again later.
                        openPages.Remove(inTitle);
                    }

                });
            }
        }

        private SquidPage(View inView, String inTitle, String inBtnName)
        {
            InitializeComponent();

			if (inTitle == "NMEA Console")
			{
                HasToSaveConsole = true;
			}
			else
			{
                HasToSaveConsole = false;
			}

            title = inTitle;
            content = new XSafeZoneView(false, true, true, true);
            content.Content = inView;
            baseView.Content = content;
            isStepPage = false;
            lblTitle.Text = inTitle;
            txtButton.Text = inBtnName;
            // Gives the hosted view a reference to this page.
            if (inView is ISubPage)
                ((ISubPage)inView).ParentPage = this;
            SizeChanged += RefreshLayout;
        }

        void RefreshLayout(object sender, EventArgs e)
        {
            var safeArea = XSafeZoneHelper.GetSafeThickness(true, true, true, true);
            // Only the top inset is applied to the page itself; the left and right insets go into
            // the title bar's padding, each with 10 extra units.
            Padding = new Thickness(0, safeArea.Top, 0, 0);
            titleBar.Padding = new Thickness(safeArea.Left + 10, 2, safeArea.Right + 10, 2);
        }

        void CloseClicked(object sender, EventArgs e)
        {
            // This is an exact type comparison, so a subclass of AreaDownloadsPage would take the
            // plain close path.
            if (content.Content.GetType() == typeof(AreaDownloadsPage))
            {
                if (AreaDownloadsPage.isDownloading == false)
                {
                    Navigation.PopModalAsync();
                }
                else
                {
                    Controller.DisplayAlert("Download in progress", "Please wait until download is finished or stop cance it.", "OK");
                }
            }
            else
            {
                Navigation.PopModalAsync();
            }
        }

        void SaveClicked(object sender, EventArgs e)
        {
            // A view implementing IViewWithSaveClose can keep the page open by returning false
            // from SaveView.
            if (content.Content is IViewWithSaveClose && !((IViewWithSaveClose)content.Content).SaveView())
                return;
            Navigation.PopModalAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (content.Content is IOnAppearing)
                ((IOnAppearing)content.Content).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // OnDisappearing also fires when another modal covers this page. In that case the page
            // is still on the stack, so cleanup runs only after it has actually been popped.
            if (!Navigation.ModalStack.Contains(this))
            {
                if (content.Content is IViewWithClose)
                    ((IViewWithClose)content.Content).PreClose();
                openPages.Remove(title);
				
                // glView stays paused while any titled page is still open or still being opened.
                if (openPages.Count == 0)
                {
                   MainPage.Instance.glView.Play();
                }
            }
        }
    }
}
