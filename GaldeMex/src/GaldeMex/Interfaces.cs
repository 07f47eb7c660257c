/*
 * Small contracts for pages and views: a parent page link, an appearing hook, save and pre-close
 * hooks, and an overlay colour setter.
 */
using Xamarin.Forms;

namespace GaldeMex
{
    public interface ISubPage
    {
        ContentPage ParentPage { get; set; }
    }

    public interface IOnAppearing
    {
        void OnAppearing();
    }

    public interface IViewWithSaveClose
    {
        bool SaveView();
    }

    public interface IViewWithClose
    {
        void PreClose();
    }

    public interface IMultipleIdenticalOverlay
    {
        void SetMultipleIdentical(NGraphics.Color inColor);
    }
}
