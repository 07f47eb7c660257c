/*
 * Fills the labels of one model's catalog card: its name, resolution text, variable names, each
 * area with its north-west and south-east corners in the user's coordinate format, and a summary
 * of its steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public partial class ModelCatalogView : ContentView
    {
        public ModelCatalogView(Model inModel)
        {
            InitializeComponent();
            lblName.Text = inModel.CleanName;
            lblDescription.Text = string.Format(Translate.Resolution, inModel.PRECISION);
            lblVars.Text = string.Join("\n", inModel.Variables.Select(t => t.CleanName));
            lblAreas.Text = string.Join("\n", inModel.ModelAreas.Select(t => t.areaName + "\n\t" + GetAreaLabel(t)));

            if (inModel.StepList.Count() >= 2)
            {
                var steps = inModel.StepList.ToList();
                // The format gets the last step divided by 24 and truncated, then the gap between
                // the first two steps; e.g. steps 0, 3, …, 168 give 7 and 3. A model with fewer
                // than two steps gets StepsNoInfo instead.
                lblSteps.Text = string.Format(Translate.StepsDescription, (int)(steps.Last() / 24.0), steps[1] - steps[0]);
            }
            else
            {
                lblSteps.Text = Translate.StepsNoInfo;
            }
        }

        private string GetAreaLabel(Area area)
        {
            string northWest = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(area.nwLat, area.nwLon);
            string southEast = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(area.seLat, area.seLon);
            return string.Format("{0} \n\t- {1}", northWest, southEast);
        }
    }
}
