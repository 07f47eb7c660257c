/*
 * Row view bound to a SquidRoutingFile; each button handler reads the file back from
 * BindingContext and passes it to Controller.PathEdit or XShareData, then updates the shared
 * RoutePage instance.
 */
using System;
using Xamarin.Forms;

namespace GaldeMex
{
    public partial class RouteFileView : ContentView
    {
        public RouteFileView()
        {
            InitializeComponent();
          
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

        }
        private void DeleteRoute(object sender, EventArgs args) 
        {
            // The cast throws if the row is bound to anything other than a SquidRoutingFile.
            SquidRoutingFile routeFile = (SquidRoutingFile)BindingContext;
            Controller.PathEdit.DeleteRouteFile(routeFile);
            // The list is rebuilt after the delete so the removed file no longer shows.
            RoutePage.Instance.UpdateRouteList();
        }
        private void SelectRoute(object sender, EventArgs args) 
        {
            SquidRoutingFile routeFile = (SquidRoutingFile)BindingContext;
            Controller.PathEdit.LoadRouteFile(routeFile);
            // The modal page is closed only after the file has been loaded.
            RoutePage.Instance.Navigation.PopModalAsync();
      
        }
        private void ShareRoute(object sender, EventArgs args) 
        {
            XShareData.ShareFile(((SquidRoutingFile)BindingContext).filePath);
        }
       
    }
}
