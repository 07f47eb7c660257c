/*
 * Fills a stack container with one ModelCatalogView for each model whose Active entry exists and
 * is flagged isOkForSquidMobile, ordered by that entry's DisplayIndex.
 */
using System.Linq;
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public partial class CatalogPage : ContentView
    {
        public CatalogPage()
        {
            InitializeComponent();
            foreach (var m in ISquidTable<Model>.All.Where(
                t => t.Active != null  && t.Active.isOkForSquidMobile).OrderBy(t => t.Active.DisplayIndex).ToList())
            {
                stkContainer.Children.Add(new ModelCatalogView(m));
            }
        }
    }
}
