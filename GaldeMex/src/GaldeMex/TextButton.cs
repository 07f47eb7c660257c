/*
 * Makes a label clickable through a tap gesture and exposes taps as a Clicked event. On each tap
 * the label hides for 200 ms as visual feedback.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaldeMex
{
    public class TextButton : Label
    {
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public TextButton()
        {
            GestureRecognizers.Add(tap);

            Clicked += async (sender, e) =>
                {
                    Opacity = 0;
                    await Task.Delay(200);
                    Opacity = 1;
                };
        }
        /// <summary>
        /// Handlers attach directly to the tap recognizer, so sender and event args are those
        /// raised by its Tapped event.
        /// </summary>
        public event EventHandler Clicked
        {
    		add { tap.Tapped += value; }
    		remove { tap.Tapped -= value; }
        }
    }
}
