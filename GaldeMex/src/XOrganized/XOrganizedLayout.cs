/*
 * Grid layout that places Children inside an AbsoluteLayout, choosing the most items per line that
 * fit the width. Collection changes schedule Redesign after 10 ms and width changes of the inner
 * layout after 250 ms, both on the main thread. needsRedesign turns further triggers into no-ops
 * while one is pending. Redesign measures every child for each candidate count, positions the
 * children by column width and line height, and shares any spare width equally among the columns.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace XOrganized
{
    public class XOrganizedLayout : ContentView
    {
        public ObservableCollection<View> Children { get; private set; }

        /// <summary>
        /// True from scheduling until Redesign starts running.
        /// </summary>
        private bool needsRedesign = false;
        
        private double previousWidth = 0;
        private double previousLayWidth = 0;

        public double Spacing = 2;

        private AbsoluteLayout lay = new AbsoluteLayout();
        private Object designLock = new Object();
        public XOrganizedLayout()
        {
            lay.Padding = 0;
            Children = new ObservableCollection<View>();

            Children.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs e) =>
                                                {
                                                    TriggerRedesign(10);
                                                };

            this.SizeChanged += (object sender, EventArgs e) =>
            {
                // Only width changes reach the inner layout, whose own SizeChanged handler then
                // schedules the redesign.
                if (this.Width != previousWidth)
                {
                    previousWidth = this.Width;
                    lay.WidthRequest = this.Width;
                }
            };
            this.Content = lay;
            lay.HorizontalOptions = LayoutOptions.FillAndExpand;

            lay.SizeChanged += (object sender, EventArgs e) =>
            {
                if (lay.Width != previousLayWidth)
                {
                    previousLayWidth = lay.Width;
                    TriggerRedesign(250);
                }
            };
        }

        private void TriggerRedesign(int delay)
        {
            // The first trigger sets the delay; a width change arriving within 10 ms of a child
            // being added yields a single Redesign.
            if (!needsRedesign)
            {
                needsRedesign = true;
                Task.Delay(delay).ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Redesign();
                    });
                });
            }
        }

        private void Redesign()
        {
            lock (designLock)
            { 
                if (needsRedesign)
                {
                    needsRedesign = false;
                    for (int rowCount = Children.Count; rowCount > 0; rowCount--)
                    {
                        double[] widths = new double[rowCount];

                        int colCount = (int)Math.Ceiling(Children.Count * 1.0 / rowCount);

                        double[] heights = new double[colCount];
                        for (int j = 0; j < colCount; j++)
                        {
                            heights[j] = 0;
                        }

                        for (int i = 0; i < rowCount; i++)
                        {
                            widths[i] = 0;
                            for (int j = i; j < Children.Count; j += rowCount)
                            {
                                int row = j / rowCount;
                                // Size requests are reset to -1 before measuring so sizes assigned
                                // on an earlier pass do not constrain the result; the minimum
                                // height is the tallest size found so far in that line.
                                Children[j].MinimumHeightRequest = heights[row];
                                Children[j].HeightRequest = -1;
                                Children[j].WidthRequest = -1;
                                Size size = Children[j].GetSizeRequest(Width, Height).Request;
                                widths[i] = Math.Max(widths[i], size.Width);
                                heights[row] = Math.Max(heights[row], size.Height);
                            }
                        }

                        double totalWidths = widths.Sum() + (rowCount - 1) * Spacing;
                        double layWidth = Width - Padding.Left - Padding.Right;
                        if (totalWidths <= layWidth)
                        {
                            // With layWidth 320, two columns 100 wide and spacing 2, totalWidths
                            // is 202 and extraWidth 59, so the second column sits at x = 161 and
                            // each child gets width max(159, its current width).
                            double extraWidth = (layWidth - totalWidths) / (rowCount * 1.0);
                            double[] x = new double[rowCount];
                            double[] y = new double[colCount];

                            x[0] = 0;
                            for (int i = 1; i < rowCount; i++)
                            {
                                x[i] = x[i - 1] + widths[i - 1] + Spacing + extraWidth;
                            }

                            y[0] = 0;
                            for (int i = 1; i < colCount; i++)
                            {
                                y[i] = y[i - 1] + heights[i - 1] + Spacing;
                            }

                            lay.Children.Clear();

                            // A placeholder ContentView goes in before the children, at the
                            // origin, with the whole grid's width and the first line's height as
                            // minimums.
                            lay.Children.Add(new ContentView{ MinimumWidthRequest = totalWidths, MinimumHeightRequest = heights[0]}, new Point(0, 0));
                            
                            for (int i = 0; i < Children.Count; i++)
                            {
                                int col = i % rowCount;
                                int row = i / rowCount;
                                lay.Children.Add(Children[i], new Point(x[col], y[row]));
                                Children[i].MinimumHeightRequest = heights[row];
                                Children[i].HeightRequest = heights[row];
                                Children[i].WidthRequest = Math.Max(widths[col] + extraWidth, Children[i].Width);
                            }
                            return;
                        }
                    }
                    // Reached when even a single item per line is wider than the available space,
                    // or when there are no children; every child is then placed at the origin,
                    // keeping the sizes last assigned.
                    lay.Children.Clear();
                    foreach (View v in Children)
                    {
                        lay.Children.Add(v, new Point(0, 0));
                    }
                }
            }
        }
    }
}
