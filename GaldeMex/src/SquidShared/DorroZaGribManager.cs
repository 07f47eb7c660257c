/*
 * Wraps one opened GRIB file, chooses which variables and representations are shown, and holds
 * decoded values for one forecast step at a time. The constructor opens the file and reads the run
 * time, the step list and the available variables. It then rebuilds the displayed set from saved
 * views and raises the static file-changed event. Values stay empty until SetCurrentStep loads
 * every available variable for a listed step on a worker thread; only after that does
 * GetCurrentStepMeteogram return data. Heavy-load start and end events bracket both the
 * constructor and each step change through a shared counter.
 */
using NGraphics;
using static GaldeMex.Controller;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SquidShared
{
    public class DorroZaGribManager
    {
        public DorroZaGrib GribFile { get; set; }

        public List<Variable> ListOfAvailableVariable;
        public string FilePath;

        /// <summary>
        /// Replaced as a whole on each successful step load rather than updated in place, so a
        /// reader holding the old reference keeps a consistent set for one step.
        /// </summary>
        public ConcurrentDictionary<Variable, FormatedDataValues> DicOfFormatedDataValues;
        public DateTime ReferenceTime;
        /// <summary>
        /// Holds the default DateTime until SetCurrentStep succeeds; it is set before the load
        /// finishes, so during a load it already names the new step.
        /// </summary>
        public DateTime CurrentStep { get; private set; }

        public List<DateTime> ListOfSteps { get; private set; }

        /// <summary>
        /// When false, GetCurrentStepMeteogram returns null without reading the file.
        /// </summary>
        public bool InFrame = true;

        public Dictionary<Variable, List<VariableRepresentation>> ListOfDisplay { get; private set; }

        public Color? managerColor;

        public Model BaseModel;

        /// <summary>
        /// Nesting counter for heavy-load events; the end event fires only when the counter drops
        /// back to zero.
        /// </summary>
        private int NumberOfHeavyEvent = 0;

        public DorroZaGribManager(string filepath)
        {
            {
                RaiseStartHeavyLoadEvent();
                FilePath = filepath;

                var filename = Path.GetFileName(filepath);
                // Picks the first stored model that has an area whose name followed by "_20"
                // starts the file name; BaseModel stays null if no model matches.
                BaseModel = ISquidTable<Model>.All.Where(t => t.ModelAreas.Where(u => filename.StartsWith(u.areaName + "_20")).FirstOrDefault() != null).FirstOrDefault();
            }
            GribFile = new DorroZaGrib(FilePath);
            ReferenceTime = ConversionUnits.GetDateTimeFromSeconds(GribFile.GribInput.getRunTime());
            ListOfSteps = GribFile.GetListOfSteps();

            DicOfFormatedDataValues = new ConcurrentDictionary<Variable, FormatedDataValues>();
            ListOfAvailableVariable = GribFile.GetListOfAvailableBand();


            ListOfDisplay = new Dictionary<Variable, List<VariableRepresentation>>();


            if (ListOfAvailableVariable.Count > 0)
            {
                var foundactivated = false;
                // Each saved view is matched first by variable id plus representation, then by
                // family plus representation; a variable matched by several views gathers all of
                // their representations.
                foreach (var savedItm in GribParams.ActiveViews)
                {
                    var variable = ListOfAvailableVariable.Find((t) => (t.id == savedItm.VariableID && t.Representations.Contains(savedItm.rep)));
                    if (variable == null)
                        variable = ListOfAvailableVariable.Find((t) => (t.Family == savedItm.fam && t.Representations.Contains(savedItm.rep)));
                    if (variable != null)
                    {
                        if (!ListOfDisplay.ContainsKey(variable))
                            ListOfDisplay.Add(variable, new List<VariableRepresentation>());
                        ListOfDisplay[variable].Add(savedItm.rep);
                        foundactivated = true;
                    }
                }
                // If no saved view matched, the default is the level-10 VGRD variable with
                // gradient and stream representations. Otherwise the first variable gets its first
                // representation, and nothing is added if it has none.
                if (!foundactivated)
                {
                    var wind = ListOfAvailableVariable.Find((x) => (x.Param1 == "VGRD" || x.Param2 == "VGRD") && x.Level == 10);
                    if (wind != null)
                    {
                        this.ListOfDisplay.Add(wind, new List<VariableRepresentation>()
                        {
                            VariableRepresentation.DirectGradient,
                            VariableRepresentation.DynamicStream,
                        });
                    }
                    if (wind == null)
                    {
                        var item = ListOfAvailableVariable[0];
                        if (item.Representations != null && item.Representations.Count > 0)
                            ListOfDisplay.Add(item, new List<VariableRepresentation>() { item.Representations.First() });
                    }
                }
            }
            // Raised after the displayed set is built, so subscribers see it filled.
            GribFileChanged_Event?.Invoke(this);
            RaiseEndHeavyLoadEvent();
        }

        public Meteogram GetCurrentMeteogram(double latitude, double longitude, Variable variable)
        {
            // Reads only the current step, by wrapping it in a one-item list.
            return GetMeteogram(latitude, longitude, variable, new List<DateTime>() { CurrentStep });
        }

        public Meteogram GetMeteogram(double latitude, double longitude, Variable variable, List<DateTime> listOfSteps)
        {
            return GribFile.GetMeteogram(latitude, longitude, variable, listOfSteps);
        }

        public Meteogram GetMeteogram(string fileName, double latitude, double longitude, Variable variable, List<DateTime> listOfSteps)
        {
            Meteogram result = GribFile.GetMeteogram(latitude, longitude, variable, listOfSteps);
            try
            {
                // Strips the last two underscore-separated parts, so "a_b_c" becomes "a_b" and
                // then "a". When an underscore is missing, LastIndexOf gives -1 and Remove throws.
                // The catch keeps whatever was already stripped, so "a_b" ends as "a".
                fileName = fileName.Remove(fileName.LastIndexOf("_"));
                result.FileName = fileName.Remove(fileName.LastIndexOf("_"));
            }
            catch (Exception ex)
            {
                result.FileName = fileName;
            }
            return result;
        }

        public MeteogramItem GetCurrentStepMeteogram(double latitude, double longitude, Variable variable)
        {
            if (!InFrame)
                return null;
            var coord = GribFile.Get2dPositionDataWithCoordinates(latitude, longitude);
            if (coord == null)
                return null;
            try
            {
                FormatedDataItem result = null;
                // Returns null when the variable has no loaded values, which is the case before
                // any step has been set.
                if (DicOfFormatedDataValues.ContainsKey(variable))
                {
                    // coord holds the point's grid indices in the order the Values array is
                    // indexed.
                    result = DicOfFormatedDataValues[variable].Values[coord[0], coord[1]];
                }
                else
                {
                    return null;
                }
                return new MeteogramItem(CurrentStep,
                                         variable,
                                         result.IsDefined,
                                         result.Value,
                                         result.Direction);
            }
            catch (Exception ex)
            {
                // Any failure while reading the cell is logged to the console and turned into a
                // null result.
                Console.WriteLine(ex.ToString());
            }
            return null;
        }

        async Task LoadFormatedValuesAsync()
        {
            await Task.Run(() =>
            {
                // Captured before loading so the result can be compared with CurrentStep
                // afterwards.
                var step = CurrentStep;
                var value = LoadFormatedValues(step);
                lock (DicOfFormatedDataValues)
                {
                    // Keeps the loaded set only if no later SetCurrentStep changed the step in the
                    // meantime, so a slow, stale load cannot overwrite a newer one.
                    if (step == CurrentStep)
                        DicOfFormatedDataValues = value;
                }
            });
        }

        public async Task<bool> SetCurrentStep(DateTime step)
        {
            // Steps not in the file's list are refused before any state changes.
            if (!ListOfSteps.Contains(step))
                return false;
            CurrentStep = step;
            RaiseStartHeavyLoadEvent();
            try
            {
                await LoadFormatedValuesAsync();
            }
            catch (Exception e)
            {
                // A failed load closes the heavy-load bracket and returns false without raising
                // the step-changed event, while CurrentStep keeps the new value.
                RaiseEndHeavyLoadEvent();
                return false;
            }
            RaiseEndHeavyLoadEvent();
            CurrentStepChanged_Event?.Invoke(this, CurrentStep);
            return true;
        }

        ConcurrentDictionary<Variable, FormatedDataValues> LoadFormatedValues(DateTime step)
        {
            var result = new ConcurrentDictionary<Variable, FormatedDataValues>();
            // Every available variable is decoded for the step, not only the displayed ones;
            // GetOrAdd keeps the first entry if a variable appears twice.
            foreach (var variable in ListOfAvailableVariable)
            {
                var dataValues = new FormatedDataValues(variable, GribFile);
                dataValues.Values = GribFile.GetFormatedDataValues(variable, step);
                result.GetOrAdd(variable, dataValues);
            }
            return result;
        }
        public delegate void GribFileChangedEventHandler(DorroZaGribManager Manager);
        /// <summary>
        /// These events are static, so subscribers hear from every manager instance and use the
        /// argument to tell them apart.
        /// </summary>
        static public event GribFileChangedEventHandler GribFileChanged_Event;

        public delegate void CurrentStepChangedEventHandler(DorroZaGribManager Manager, DateTime step);
        static public event CurrentStepChangedEventHandler CurrentStepChanged_Event;

        public delegate void DisplayChangedEventHandler();
        static public event DisplayChangedEventHandler DisplayChanged_Event;

        public delegate void HeavyLoadEventHandler(bool started);
        static public event HeavyLoadEventHandler HeavyLoad_Event;

        private void RaiseStartHeavyLoadEvent()
        {
            // Start is reported on every call; after two starts and one end the counter is 1 and
            // no end event is raised.
            NumberOfHeavyEvent++;
            HeavyLoad_Event?.Invoke(true);
        }

        private void RaiseEndHeavyLoadEvent()
        {
            NumberOfHeavyEvent--;
            if (NumberOfHeavyEvent == 0)
                HeavyLoad_Event?.Invoke(false);
        }

        public static void RaiseDisplayChangedEvent()
        {
            DisplayChanged_Event?.Invoke();
        }

        public Area GetGribArea()
        {
            return new Area(GribFile.GribInput.getUpperLeftLatitude(), GribFile.GribInput.getUpperLeftLongitude(), GribFile.GribInput.getLowerRightLatitude(), GribFile.GribInput.getLowerRightLongitude());
        }

        public bool CheckPossibleNextStep()
        {
            var current = ListOfSteps.FindIndex((item) => (item == CurrentStep));
            int nextStepIndice = current + 1;
            // FindIndex gives -1 when CurrentStep is not listed, which makes the next index 0, and
            // the greater-than-zero test rejects it. With five steps, index 3 allows a next step
            // and index 4 does not.
            return nextStepIndice < ListOfSteps.Count && nextStepIndice > 0;
        }
        public bool CheckPossiblePreviousStep()
        {
            var current = ListOfSteps.FindIndex((item) => (item == CurrentStep));
            int previousStepIndice = current - 1;
            // At index 0 the previous index is -1 and is rejected; an unlisted step gives -2 and
            // is rejected as well.
            return previousStepIndice < ListOfSteps.Count && previousStepIndice >= 0;
        }

        public ConcurrentDictionary<Variable, FormatedDataValues> GetCopyOfDicFormatedDataValues()
        {
            // The copy holds the set for the step that is current at call time and is unaffected
            // when a later load replaces the shared dictionary.
            return new ConcurrentDictionary<Variable, FormatedDataValues>(DicOfFormatedDataValues);
        }

        /// <summary>
        /// Replaces the variable's whole representation list with the caller's list object itself,
        /// then saves and notifies.
        /// </summary>
        public void AddDisplayedVariable(Variable variable, List<VariableRepresentation> listOfDisplayId)
        {
            if (this.ListOfDisplay.ContainsKey(variable))
            {
                this.ListOfDisplay.Remove(variable);
            }
            ListOfDisplay.Add(variable, listOfDisplayId);

            GribParams.Save(ListOfDisplay);
            RaiseDisplayChangedEvent();
        }
        public void AddDisplayedVariable(Variable variable, VariableRepresentation displayId)
        {
            if (this.ListOfDisplay.ContainsKey(variable))
            {
                // Appends the representation only if it is absent, so repeated calls create no
                // duplicates.
                if (!ListOfDisplay[variable].Contains(displayId))
                    ListOfDisplay[variable].Add(displayId);
            }
            else
            {
                ListOfDisplay.Add(variable, new List<VariableRepresentation>() { displayId });
            }
            GribParams.Save(ListOfDisplay);
            RaiseDisplayChangedEvent();
        }
        public void RemoveDisplayedVariable(Variable variable, VariableRepresentation displayId)
        {
            // The variable keeps its key even when its list becomes empty. The display event fires
            // only if the variable was present, while saving happens in both cases.
            if (this.ListOfDisplay.ContainsKey(variable))
            {
                ListOfDisplay[variable].Remove(displayId);
                RaiseDisplayChangedEvent();
            }
            GribParams.Save(ListOfDisplay);
        }
    }
}
