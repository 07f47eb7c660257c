/*
 * Shows progress of a download as a white panel with a bar, a status label and Pause and Cancel
 * buttons. The owner reports progress through SetProgress, while the buttons call the static
 * CommonDownload pause, resume and abort methods. The largest progress value seen so far is the
 * bar's maximum, and the Pause button appears once a progress value above it arrives.
 */
using System;
using SquidShared;
using Xamarin.Forms;
namespace GaldeMex
{
    public class SquidProgress : TranslucentPanel
    {
        ProgressBar pb;
        Label lbl;
        TextButton pauseBtn, cancelBtn;
        /// <summary>
        /// Largest progress passed to SetProgress so far. It only grows and is the divisor for the
        /// bar's fraction.
        /// </summary>
        double max;
        /// <summary>
        /// Starts false, so the first tap pauses.
        /// </summary>
        bool isPaused;
        public SquidProgress()
        {
            BackgroundColor = Color.White;
            Padding = 20;
            var stack = new StackLayout();
            Content = stack;
            pb = new ProgressBar();
            stack.Children.Add(pb);
            lbl = new Label();
            lbl.FontSize = Constants.kFontToolbox;
            lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
            lbl.XAlign = TextAlignment.Center;
            lbl.Text = Translate.ContactingServer;
            stack.Children.Add(lbl);
            pauseBtn = new TextButton
            {
                Text = Translate.Pause,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Constants.kFontMedium
            };
            cancelBtn = new TextButton
            {
                Text = Translate.Cancel,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Constants.kFontMedium
            };
            cancelBtn.Clicked += Canceled;
            pauseBtn.Clicked += PauseResume;
            var pauseResume = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            pauseResume.Children.Add(pauseBtn);
            pauseResume.Children.Add(cancelBtn);
            // Shown by SetProgress the first time progress exceeds max, which means any value
            // above zero.
            pauseBtn.IsVisible = false;
            stack.Children.Add(pauseResume);
        }
        void PauseResume(object sender, EventArgs e)
        {
            if (isPaused)
            {
                isPaused = false;
                CommonDownload.Resume();
            }
            else 
            {
                isPaused = true;
                CommonDownload.Pause();
            }
            // The button text names the action the next tap will take.
            pauseBtn.Text = isPaused ? Translate.Resume : Translate.Pause;
        }
        void Canceled(object sender, EventArgs e)
        {
            CommonDownload.AbortDownload();
        }

        public void SetProgress(int progress, string msg)
        {
            // Example: 400 then 200 gives max 400, and the bar moves to 200 / 400 = 0.5.
            if (progress > max)
            {
                max = progress;
				pauseBtn.IsVisible = true;
            }
            // Max is still updated above when a message is given, but the bar keeps its position.
            if (msg == null)
            {
                // The max > 0 check avoids dividing by zero. Max is a double, so the division is
                // fractional.
                pb.ProgressTo(max > 0 ? progress / max : 0, 250, Easing.Linear);
                lbl.Text = Controller.HumanReadable(progress) + " / " + Controller.HumanReadable(max);
            }
            else
                lbl.Text = msg;
        }
    }
}
