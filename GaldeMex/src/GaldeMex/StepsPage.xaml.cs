/*
 * Step picker: GenerateSteps reads the query's comma-separated step list into ActiveSteps, lays
 * out one switch and label per model step in a grid three pairs wide, and switches on the saved
 * steps. Each switch's Toggled handler keeps ActiveSteps in step through CheckStep, and SaveView
 * writes the list back to the query and asks GribPage.Instance to update its display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldeMex.GraphicTemplates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SquidShared;

namespace GaldeMex
{
    public partial class StepsPage : ContentView, IViewWithSaveClose
    {
        private Grid StepGrid;
        private List<Int32> ActiveSteps;

        /// <summary>
        /// Keyed by step number; a duplicate number in the model's step list would make Add throw.
        /// </summary>
        public Dictionary<Int32, Switch> StepSwitchDic = new Dictionary<int, Switch>();

        public StepsPage(Page parentPage) {
            InitializeComponent();
            GenerateSteps();
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width,height);

        }



        public bool SaveView()
        {
            // Steps are joined in toggle order, not sorted: starting from "3, 6" and switching on
            // 0 saves "3, 6, 0".
            Controller.CurrentQuery.Steps = string.Join(", ",ActiveSteps);
            GribPage.Instance.UpdateDisplay();
            return true;
        }

        private void GenerateSteps() {

            if (Controller.CurrentQuery.Steps != null && Controller.CurrentQuery.Steps != "")
            {
                // "3, 6,9" parses to [3, 6, 9]; any non-numeric entry makes Int32.Parse throw.
                ActiveSteps = Controller.CurrentQuery.Steps.Split(',').Select(t => Int32.Parse(t.Trim())).ToList();
            }
            else
            {
                ActiveSteps = new List<int>();
            }

            this.StepGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions=LayoutOptions.FillAndExpand };
            // Six columns: switches sit in the wide even columns and their labels in the narrower
            // odd ones, three pairs per row.
            StepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)});
            StepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            StepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)});
            StepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            StepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)});
            StepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            StepGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Int32 row = 0;
            Int32 col = 0;
            foreach (var step in Controller.CurrentQuery.model.StepList)
            {
                var sw = new SquidSwitch()
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                
                sw.Toggled += (sender, e) => {
                    CheckStep(step, sender);
                };
                StepSwitchDic.Add(step, sw);
                StepGrid.Children.Add(sw, col, row);
                col += 1;

                StepGrid.Children.Add(new Label
                {
                    Text = step.ToString(),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                }, col, row);
                col += 1;
                // After the third pair (column 6), wrap to the start of the next row.
                if (col == 6)
                {
                    col = 0;
                    row += 1;
                }

            }
            // Setting IsToggled fires Toggled, which calls CheckStep; iterating a copy lets
            // ActiveSteps change during the loop, and a saved step absent from the model's list
            // throws KeyNotFoundException.
            foreach (var step in ActiveSteps.ToList())
            {
                StepSwitchDic[step].IsToggled = true;
            }

            this.sclSteps.Content = StepGrid;

        }

        private void CheckStep(Int32 stepnumber, object sender)
        {
            var sw = (Switch)sender;

            if (sw.IsToggled)
            {
                // The check prevents duplicates, including when GenerateSteps re-toggles a step
                // that is already active.
                if (!ActiveSteps.Contains(stepnumber))
                {
                    ActiveSteps.Add(stepnumber);
                }
            }
            else
            {
                ActiveSteps.RemoveAll(t => t == stepnumber);
            }
        }
    }
}
