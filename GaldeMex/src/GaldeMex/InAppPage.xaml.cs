using Xamarin.Forms;
#if __IOS__
using UIKit;
#endif

namespace GaldeMex
{
    public partial class InAppPage : ContentView, ISubPage, IOnAppearing
    {
        public ContentPage ParentPage { get; set; }
        public InAppPage()
        {
            InitializeComponent();
        }

        public void OnAppearing()
        {
            Content = new InAppView();
        }
    }
}
