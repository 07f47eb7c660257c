/*
 * Stores GRIB display choices: an Alpha value and a list of active views, each tying a variable ID
 * to its family and one representation. Save replaces, for each variable in specs, all stored
 * views with one per listed representation, leaves other variables untouched, then persists the
 * whole object through DBManager.
 */
using SquidShared;
using System.Collections.Generic;

namespace SquidShared
{
    public class GribActiveView
    {
        public int VariableID;
        public VariableFamily fam;
        public VariableRepresentation rep;
    }

    public class GribSettings
    {
        public double Alpha = 1.0;
        public List<GribActiveView> ActiveViews = new List<GribActiveView>();

        public void Save(Dictionary<Variable, List<VariableRepresentation>> specs)
        {
            // An empty representation list removes the variable's views without adding any.
            foreach (var variable in specs.Keys)
            {
                //Remove all occurrences
                ActiveViews.RemoveAll(t => t.VariableID == variable.id);

                //Insert new one(s)
                foreach (var spec in specs[variable])
                {
                    ActiveViews.Add(new GribActiveView()
                    {
                        VariableID = variable.id,
                        fam = variable.Family,
                        rep = spec
                    });
                }
            }
            DBManager.SaveItem<GribSettings>(this);
        }
    }
}
