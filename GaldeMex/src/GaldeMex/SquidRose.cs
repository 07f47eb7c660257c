/*
 * Draws a square compass rose from stacked full-size images plus a heading label and three
 * SquidNMEABoxGrid readouts, and redraws it from NMEAGPSController's dictionaries in UpdateNMEA.
 * UpdateNMEA is subscribed to NMEAUpdated by FloatingBoatInfo and posts its work to the main
 * thread, where the views are changed. The course layer turns with COG and the wind layer with
 * AWA. The first update that carries COG swaps the upper and lower boxes for the middle SOG box.
 */
using System;

using Xamarin.Forms;

namespace GaldeMex
{
    public class SquidRose : ContentView
    {
        Image compass;
        Image compassWind;
        Label lblHead;

        SquidNMEABoxGrid upBox;
        SquidNMEABoxGrid downBox;
        SquidNMEABoxGrid middleBox;
        public SquidRose()
        {

            lblHead = new Label()
            {
                Text = "N/A",
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };



            AbsoluteLayout abs = new AbsoluteLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            var mainStk = new StackLayout();
            mainStk.Children.Add(abs);

            // The layout's height follows the container's width, keeping the rose square so the
            // stretched images keep their proportions.
            mainStk.SizeChanged += (sender, e) =>
            {

                abs.HeightRequest = mainStk.Width;

            };

            this.Content = mainStk;



            Image roseBack = new Image
            {
                Source = ImageSource.FromFile("roseback.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill
            };


                compass = new Image
            {
                Source = ImageSource.FromFile("rosecog.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill
            };
            compassWind = new Image
            {
                Source = ImageSource.FromFile("rosewa.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill
            };
            
            Image roseFront = new Image
            {
                Source = ImageSource.FromFile("rosefront.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill
            };
            
            // The upper and middle boxes both show SOG; the lower one shows TWA.
            upBox = new SquidNMEABoxGrid(new NMEAViewItem { key = "SOG", color = 3 }) { InRose = true, IsTop = true };
            downBox = new SquidNMEABoxGrid(new NMEAViewItem { key = "TWA", color = 3 }) { InRose = true, };
            // Starts invisible and ignores touches; UpdateNMEA makes it visible once a course is
            // known.
            middleBox = new SquidNMEABoxGrid(new NMEAViewItem { key = "SOG", color = 3 }) { InRose = true, BackgroundColor = Color.White, InputTransparent=true, Opacity=0 };



            // Children draw in the order added: background, course card, front overlay, then the
            // wind layer and heading label on top, each image filling the whole square.
            abs.Children.Add(roseBack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);

            abs.Children.Add(compass, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
            abs.Children.Add(roseFront, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
            abs.Children.Add(compassWind, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
            // Proportional bounds: centred horizontally near the top, 15% of the width and 8% of
            // the height.
            abs.Children.Add(lblHead, new Rectangle(0.5, 0.005, 0.15, 0.08), AbsoluteLayoutFlags.All);



            // Makes the upper and lower boxes ignore touches; it must run after they are created
            // because the setter uses them.
            IsClickable = false;


            abs.Children.Add(downBox, new Rectangle(0.5, 0.65, 0.4, 0.17), AbsoluteLayoutFlags.All);
            abs.Children.Add(upBox, new Rectangle(0.5, 0.35, 0.4, 0.17), AbsoluteLayoutFlags.All);
            // Added last, so the middle box lies over the other two.
            abs.Children.Add(middleBox, new Rectangle(0.5, 0.5, 0.4, 0.23), AbsoluteLayoutFlags.All);

        }


        public bool IsClickable
        {
            set
            {
                upBox.InputTransparent = !value;
                downBox.InputTransparent = !value;

            }
        }

        public void UpdateNMEA()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (NMEAGPSController.NMEAValues.ContainsKey("COG"))
                {
                    // The course image turns counter-clockwise by the course, e.g. COG 90 gives
                    // rotation −90 and the label "90°".
                    compass.Rotation = -(double)NMEAGPSController.NMEAValues["COG"];
                    lblHead.Text = (Math.Round((double)NMEAGPSController.NMEAValues["COG"])).ToString() +"°";

                    // Passes the raw nullable value's ToString rather than the "0.#" text the box
                    // builds itself.
                    middleBox.UpdateValues("SOG", NMEAGPSController.NMEAValues["SOG"].ToString(), NMEAGPSController.NMEAUnits["SOG"]);
                    // Runs once: after the first course update the boxes stay switched.
                    if (middleBox.Opacity == 0)
                    {
                        downBox.Opacity = 0;
                        upBox.Opacity = 0;
                        middleBox.Opacity = 1;
                    }
                }

                // A missing, null or NaN wind angle resets the wind layer to 0.
                if (NMEAGPSController.NMEAValues.ContainsKey("AWA") && NMEAGPSController.NMEAValues["AWA"] != null && !Double.IsNaN((double)NMEAGPSController.NMEAValues["AWA"]))
                {
                    compassWind.Rotation = (double)NMEAGPSController.NMEAValues["AWA"];
                }
                else
                {
                    compassWind.Rotation = 0;
                }
            });
        }
    }
}
