/*
 * A floating bar of icon buttons for route editing: back, erase waypoint, new route, open the
 * routing page and compute. Edit actions run on the shared path editor and then refresh the info
 * list and redraw the map. In quick mode the editing buttons are hidden and a tap hint is shown
 * instead. Compute checks access and settings, saves the route, starts computing it and returns to
 * weather mode.
 */
using System;
using System.Collections.Generic;
using GaldeMex.GraphicTemplates;
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public class FloatingRoutingTools : ContentView
    {
        StackLayout tools = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
        /// <summary>
        /// Holds every button except back, so SetQuickMode can hide them together.
        /// </summary>
        List<View> editButtons = new List<View>();
        Label hint = new Label { Text = Translate.TapToRoute, TextColor = Color.White, BackgroundColor = Color.FromRgba(0, 0, 0, 150), HorizontalOptions = LayoutOptions.Center, IsVisible = false };

        public FloatingRoutingTools()
        {
            Add("fa-arrow-left", Back);
            editButtons.Add(Add("fa-eraser", () => Edit(Controller.PathEdit.RemoveWayPoint)));
            editButtons.Add(Add("fa-file-o", () => Edit(Controller.PathEdit.NewRoute)));
            editButtons.Add(Add("fa-list", () => SquidPage.Show(MainPage.Instance, new RoutePage(), Translate.Routing)));
            editButtons.Add(Add("fa-play", Compute));
            Content = new StackLayout { Spacing = 5, Children = { tools, hint } };
        }

        /// <summary>
        /// Builds an icon, wires a tap on it to action, appends it to the bar and returns it.
        /// </summary>
        View Add(string icon, Action action)
        {
            var btn = new IconsTemplate(icon);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => action();
            btn.GestureRecognizers.Add(tap);
            tools.Children.Add(btn);
            return btn;
        }

        public void SetQuickMode(bool isQuick)
        {
            foreach (var v in editButtons)
                v.IsVisible = !isQuick;
            hint.IsVisible = isQuick;
        }

        void Edit(Action action)
        {
            action();
            FloatingInfo.Instance.UpdateList();
            MainPage.Instance.glView.DrawASAP();
        }

        void Back()
        {
            Controller.PathEdit.Select(null);
            MainPage.Instance.SetMode(SquidMode.Weather);
            SquidMultipleFiles.Instance.RaiseRefreshDisplayEvent();
        }

        void Compute()
        {
            // Free users are sent to the purchase page and nothing is computed.
            if (Controller.isFree)
            {
                SquidPage.Show(MainPage.Instance, new InAppPage(), "InApp");
                return;
            }
            var edit = Controller.PathEdit;
            // With fewer than two waypoints, no wind model or no polar name, the routing page
            // opens instead of a computation.
            if (edit.current.Count < 2 || edit.windModel == null || string.IsNullOrEmpty(edit.polarName))
            {
                SquidPage.Show(MainPage.Instance, new RoutePage(), Translate.Routing);
                return;
            }
            // A missing or past start time is moved to now, so the computation never starts in the
            // past.
            if (!edit.start.HasValue || edit.start.Value < DateTime.UtcNow)
                edit.start = DateTime.UtcNow;
            edit.SaveRoute();
            edit.ComputeRoute(false);
            // Back clears the selection and returns to weather mode after the computation is
            // started.
            Back();
        }
    }
}
