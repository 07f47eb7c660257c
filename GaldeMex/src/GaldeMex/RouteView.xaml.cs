/*
 * Row view bound to a Route; each handler casts BindingContext to Route, hands it to
 * Controller.PathEdit, then tells the single RoutePage instance what to refresh or show.
 */
using System;
using Xamarin.Forms;

namespace GaldeMex
{
    public partial class RouteView : ContentView
    {
        public RouteView()
        {
            InitializeComponent();

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

        }
        private void DeleteRoute(object sender, EventArgs args)
        {
            // The cast throws if the row is bound to anything other than a Route.
            Route route = (Route)BindingContext;
            Controller.PathEdit.DeleteRoute(route);

            RoutePage.Instance.UpdateRouteList();
        }

        private void EditRoute(object sender, EventArgs args)
        {
            Route route = (Route)BindingContext;
            Controller.PathEdit.LoadRoute(route);

            // Loading must come first so the page opens the edit view on the route just loaded.
            RoutePage.Instance.ModifyRoute();
        }

        private void SelectRoute(object sender, EventArgs args)
        {
            // Loads the route the same way as EditRoute, but then refreshes the page data instead
            // of opening the edit view.
            Route route = (Route)BindingContext;
            Controller.PathEdit.LoadRoute(route);

            RoutePage.Instance.UpdateData();
          
        }

    }
}
