/*
 * Stacks a routing file's summary above its road book view in a relative layout. The summary spans
 * the full width at the top. The road book starts at the summary's height and fills the rest of
 * the parent's height.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SquidShared;

namespace GaldeMex
{
    public partial class RoadBookPage : ContentView
	{
        RoadBookView roadbook;
        RoadBookSummary summary;

        public RoadBookPage(SquidRoutingFile file)
		{
			InitializeComponent ();

            roadbook = new RoadBookView(file);
            summary = new RoadBookSummary(file, false) { Padding = 5 };

            // Add it to the layout
            ContentBase.Children.Add(
            summary,
            Constraint.RelativeToParent(parent => 0),
            Constraint.RelativeToParent(parent => 0),
            Constraint.RelativeToParent(parent => parent.Width));

            // Add it to the layout
            ContentBase.Children.Add(
            roadbook,
            Constraint.RelativeToParent(parent => 0),
            Constraint.RelativeToView(summary, (parent, sibling) =>
            {
                return sibling.Height;
            }),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToView(summary, (parent, sibling) =>
            {
                // Parent height minus the summary's height, so the two views together fill the
                // parent with no overlap.
                return parent.Height - sibling.Height;
            }));
        }
    }
}
