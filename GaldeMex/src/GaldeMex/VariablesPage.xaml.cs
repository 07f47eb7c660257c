/*
 * Variable picker whose selection lives directly in Controller.CurrentQuery.Variables: each
 * VariableAdapter reads and writes membership by variable id, so SaveView only has to refresh
 * GribPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SquidShared;

namespace GaldeMex
{
    public class VariableAdapter
    {
        public Variable myVar;
        public VariableAdapter(Variable inVariable)
        {
            myVar = inVariable;
        }

        public string name
        {
            get
            {
                return myVar.CleanName;
            }
        }


        public bool isChecked
        {
            get
            {
                // Membership is by id, so a different Variable instance with the same id counts as
                // checked.
                return Controller.CurrentQuery.Variables.Any(t => t.id == myVar.id);
            }
            set
            {
                if (value)
                {
                    // Adds only when absent, so repeated true values leave a single entry; false
                    // removes every entry with that id.
                    if (!isChecked)
                    {
                        Controller.CurrentQuery.Variables.Add(myVar);
                    }
                }
                else
                {
                    Controller.CurrentQuery.Variables.RemoveAll(t => t.id == myVar.id);
                }
            }

        }
    }

    public partial class VariablesPage : ContentView, IViewWithSaveClose
    {
        List<VariableAdapter> all;

        public VariablesPage()
        {
            InitializeComponent();
            all = Controller.CurrentQuery.model.Variables.Select(t=>new VariableAdapter(t)).ToList();
            lstVariableName.ItemsSource = all;
        }

        public bool SaveView()
        {
            GribPage.Instance.UpdateDisplay();
            return true;
        }

        void SelectAll(object sender, EventArgs args)
        {
            foreach (VariableAdapter vt in all)
            {
                // Only variables with at least one representation are selected; those with a null
                // or empty list keep their current state.
                if (vt.myVar.Representations != null)
                {
                    if (vt.myVar.Representations.Count > 0)
                    {
                        vt.isChecked = true;
                    }
                }
            }
            // A fresh copy is assigned so the list view rebinds and reads each isChecked again.
            lstVariableName.ItemsSource = all.ToList();
        }

        void Deselect(object sender, EventArgs args)
        {
            foreach (VariableAdapter vt in all)
            {
                vt.isChecked = false;
            }
            lstVariableName.ItemsSource = all.ToList();
        }
    }
}
