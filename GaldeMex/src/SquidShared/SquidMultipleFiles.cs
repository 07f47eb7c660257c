/*
 * Holds one shared registry of open forecast grids, routing files and trace files, each keyed by
 * its file path, along with the selected path, the tracked route and the current forecast time.
 * Every add or remove passes through UpdateAvailableSteps. That method rebuilds the merged, sorted
 * time lists, picks a new current time, and hands it to UpdateStepTimer, which pushes the time
 * into each grid manager. File and step moves all end in ChangeCurrentFileLoaded or
 * UpdateStepTimer. Long operations are wrapped in start and end busy events that share one nesting
 * counter, and changes reach the display through static events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldeMex;

namespace SquidShared
{
	public class SquidMultipleFiles
	{
		private static SquidMultipleFiles _instance;

		/// <summary>
		/// Counts busy operations that have started but not ended, so that nested operations send
		/// the busy-off signal only once, when the outermost one finishes.
		/// </summary>
		private int NumberOfHeavyEvent;

		/// List of files to use with this application.
		public Dictionary<string, DorroZaGribManager> ListOfLoadedGribFiles { get; private set; }
		public Dictionary<string, SquidRoutingFile> ListOfLoadedRoutingFiles { get; private set; }
		public Dictionary<string, SquidTraceFile> ListOfLoadedTraceFiles { get; private set; }

		/// Handling steps
		public List<DateTime> AllAvailableSteps { get; private set; }
		/// <summary>
		/// Holds only grid forecast times, whereas AllAvailableSteps also includes routing mark
		/// dates. Both are rebuilt together, deduplicated and sorted ascending.
		/// </summary>
		public List<DateTime> AllAvailableGRIDSteps { get; private set; }
		public DateTime? CurrentStep { get; private set; }

		/// <summary>
		/// Counts all three kinds of file, unlike HasFileLoaded, which only looks at grids.
		/// </summary>
		public bool NoLoadedFile { get { return (ListOfLoadedGribFiles.Count == 0 && ListOfLoadedRoutingFiles.Count == 0 && ListOfLoadedTraceFiles.Count == 0); } }
		/// Handling Selection
		public List<string> AllFiles { get { return ListOfLoadedGribFiles.Keys.Union(ListOfLoadedRoutingFiles.Keys).Union(ListOfLoadedTraceFiles.Keys).ToList(); } }
		/// <summary>
		/// Holds an empty string, never null, when nothing is selected. Remove and
		/// ValidateSelection compare it against the dictionary keys.
		/// </summary>
		public string SelectedFile { get; private set; }
		public SquidRoutingFile Tracked { get; private set; }

		public delegate void CurrentFileLoadedChangedEventHandler(string filepath);
		public static event CurrentFileLoadedChangedEventHandler CurrentFileLoadedChanged_Event;

		public delegate void HeavyLoadEventHandler(bool started);
		public static event HeavyLoadEventHandler HeavyLoad_Event;

		public delegate void RefreshDisplayEventHandler();
		public static event RefreshDisplayEventHandler RefreshDisplay_Event;

		public SquidMultipleFiles()
		{
			ListOfLoadedGribFiles = new Dictionary<string, DorroZaGribManager>();
			ListOfLoadedRoutingFiles = new Dictionary<string, SquidRoutingFile>();
			ListOfLoadedTraceFiles = new Dictionary<string, SquidTraceFile>();

			AllAvailableSteps = new List<DateTime>();
			AllAvailableGRIDSteps = new List<DateTime>();
			SelectedFile = "";
			CurrentStep = null;


			// The grid managers' static display event is forwarded as a refresh, so Track, which
			// raises that event, ends in a RefreshDisplay_Event. Each new instance adds another
			// subscription.
			DorroZaGribManager.DisplayChanged_Event += () =>
			{
				RaiseRefreshDisplayEvent();
			};
		}

		/// <summary>
		/// Created lazily on first access, but the constructor stays public, so separately built
		/// instances keep their own file lists.
		/// </summary>
		public static SquidMultipleFiles Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new SquidMultipleFiles();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Saves only the selected file, and only when it is a trace file. Grids and routing files
		/// are never written back here.
		/// </summary>
		public void SaveFiles()
		{
			if (ListOfLoadedTraceFiles.ContainsKey(SelectedFile))
			{
				ListOfLoadedTraceFiles[SelectedFile].Save();
			}

		}
		/// <summary>
		/// A path that is already loaded changes nothing but still refreshes the display. A new
		/// route becomes both the selected file and the tracked one.
		/// </summary>
		public void AddRouting(string filePath)
		{
			RaiseStartHeavyLoadEvent();
			if (!ListOfLoadedRoutingFiles.ContainsKey(filePath))
			{
				SquidRoutingFile routingFile = new SquidRoutingFile(filePath);
				ListOfLoadedRoutingFiles.Add(filePath, routingFile);
				SelectedFile = filePath;
				// Track this one
				Tracked = routingFile;
				UpdateAvailableSteps();
				RaiseCurrentFileLoadedChangedEvent(SelectedFile);
			}

			RaiseRefreshDisplayEvent();
			RaiseEndHeavyLoadEvent();
		}

		/// <summary>
		/// Trace files add no times, so unlike AddRouting this never calls UpdateAvailableSteps.
		/// </summary>
		public void AddTraceFile(string filePath)
		{
			RaiseStartHeavyLoadEvent();
			if (!ListOfLoadedTraceFiles.ContainsKey(filePath))
			{
				ListOfLoadedTraceFiles.Add(filePath, new SquidTraceFile(filePath));
				SelectedFile = filePath;
				RaiseCurrentFileLoadedChangedEvent(SelectedFile);
			}

			RaiseRefreshDisplayEvent();
			RaiseEndHeavyLoadEvent();
		}
		/// Loads a grib file from its filepath (searches for automatic model, then type of grid)
		public void AddGrib(List<string> filepath)
		{
			try
			{
				// Paths already loaded are removed first, so the loop below always builds a fresh
				// manager for them. Each Remove raises its own busy start and end.
				foreach (string f in filepath)
				{
					if (ListOfLoadedGribFiles.ContainsKey(f))
					{
						Remove(f);
					}
				}
			}
			catch { }
			RaiseStartHeavyLoadEvent();
			try
			{
				foreach (string f in filepath)
				{
					if (!ListOfLoadedGribFiles.ContainsKey(f))
					{
						DorroZaGribManager manager = new DorroZaGribManager(f);
						// if the grib already loaded a grib of the same model in the generator, remove it

						// Very very ugly code to manage the very special case of ICON model (base does not work)
						foreach (string k in ListOfLoadedGribFiles.Keys.ToList())
						{
							// An older grid of the same base model is dropped unless it belongs to
							// this same batch. Loading a later run of a model therefore replaces
							// the earlier one, while several files of one batch stay side by side.
							if (ListOfLoadedGribFiles[k].BaseModel != null && ListOfLoadedGribFiles[k].BaseModel == manager.BaseModel &&
								!filepath.Contains(ListOfLoadedGribFiles[k].FilePath))
							{
								ListOfLoadedGribFiles.Remove(k);
							}
							else if (ListOfLoadedGribFiles[k].BaseModel != manager.BaseModel &&
							Catalog.ModelType(ListOfLoadedGribFiles[k].BaseModel) == Catalog.ModelType(manager.BaseModel))
							{
								// A grid of a different base model but the same model type stays
								// loaded, but its display list is emptied, so it draws nothing
								// until variables are chosen again.
								ListOfLoadedGribFiles[k].ListOfDisplay.Clear();
							}
						}
						ListOfLoadedGribFiles.Add(f, manager);
					}
				}
				// changes the current chosen file
				UpdateAvailableSteps();

				// The first path of the batch becomes the selection, and the current time moves to
				// that grid's step nearest the previous current time.
				if (filepath.Count > 0)
				{
					ChangeCurrentFileLoaded(filepath[0]);
				}

			}
			catch (Exception e) { Console.WriteLine("Impossible to load new file"); }
			// Raised even when loading failed, so listeners always receive the current selection.
			RaiseCurrentFileLoadedChangedEvent(SelectedFile);
			RaiseRefreshDisplayEvent();
			RaiseEndHeavyLoadEvent();
		}

		public void UnloadAll()
		{
			// Iterates over a copy, because Remove changes the dictionaries that AllFiles is built
			// from.
			foreach (string filepath in AllFiles.ToList())
			{
				Remove(filepath);
			}
		}

		// Removes a grib file from its name
		public bool Remove(string filepath)
		{
			RaiseStartHeavyLoadEvent();
			bool isRemoved = false;
			// The same path can be a key in more than one dictionary, so all three are checked and
			// cleared.
			if (ListOfLoadedGribFiles.ContainsKey(filepath))
			{
				ListOfLoadedGribFiles.Remove(filepath);
				isRemoved = true;
			}
			if (ListOfLoadedRoutingFiles.ContainsKey(filepath))
			{
				// A removed route that was being tracked stops being tracked, so Tracked never
				// refers to an unloaded file.
				if (Tracked == ListOfLoadedRoutingFiles[filepath])
				{
					Tracked = null;
				}
				ListOfLoadedRoutingFiles.Remove(filepath);
				isRemoved = true;
			}
			if (ListOfLoadedTraceFiles.ContainsKey(filepath))
			{
				ListOfLoadedTraceFiles.Remove(filepath);
				isRemoved = true;
			}

			if (isRemoved)
			{
				UpdateAvailableSteps();
				// Change selected file if necessary
				if (SelectedFile.Equals(filepath))
				{
					// Falls back to the first entry of AllFiles: grid keys first, then routing,
					// then trace, each in dictionary enumeration order, with duplicates dropped.
					if (AllFiles.Count > 0)
					{
						ChangeCurrentFileLoaded(AllFiles.ToList()[0]);
					}
					else
					{
						ChangeCurrentFileLoaded("");
					}
				}
				RaiseRefreshDisplayEvent();
			}
			RaiseEndHeavyLoadEvent();
			return isRemoved;
		}
		public void ValidateSelection()
		{
			if (!(ListOfLoadedGribFiles.ContainsKey(SelectedFile) || ListOfLoadedRoutingFiles.ContainsKey(SelectedFile) || ListOfLoadedTraceFiles.ContainsKey(SelectedFile)))
			{
				ChangeCurrentFileLoaded(AllFiles.ToList()[0]);
			}
		}
		public void MoveToNextLoadedFile()
		{
			List<string> all = AllFiles.ToList();
			// An unknown selection, such as the empty string, gives FindIndex -1 and so index 0,
			// which selects the first file. From the last file, the index equals Count and wraps
			// back to the first.
			int index = all.FindIndex(s => s == SelectedFile) + 1;
			if (index >= all.Count && all.Count > 0)
			{ // we were the last elt
				ChangeCurrentFileLoaded(all[0]);
			}
			else if (index >= 0 && index < all.Count)
			{
				ChangeCurrentFileLoaded(all[index]);
			}
			else
			{
				ChangeCurrentFileLoaded("");
			}
		}

		public void MoveToPreviousLoadedFile()
		{
			List<string> all = AllFiles.ToList();
			// From the first file the index becomes -1, and from an unknown selection -2. Both
			// cases wrap to the last file, or to an empty selection when nothing is loaded.
			int index = all.FindIndex(s => s == SelectedFile) - 1;
			if (index >= all.Count || index < 0)
			{ // we were the first elt
				if (all.Count > 0)
				{
					ChangeCurrentFileLoaded(all.Last());
				}
				else
				{
					ChangeCurrentFileLoaded("");
				}
			}
			else if (index >= 0 && index < all.Count)
			{
				ChangeCurrentFileLoaded(all[index]);
			}
			else
			{
				ChangeCurrentFileLoaded("");
			}
		}

		// changes the selected file according to the filepath
		// Also changes the currentstep according to the gribfile
		private void ChangeCurrentFileLoaded(String filepath)
		{
			// The event fires for every kind of file. Only selecting a grid also moves the current
			// time.
			SelectedFile = filepath;
			RaiseCurrentFileLoadedChangedEvent(filepath);
			if (filepath != "" && ListOfLoadedGribFiles.ContainsKey(filepath))
			{
				CheckStep(ListOfLoadedGribFiles[filepath]);
			}
		}

		private void CheckStep(DorroZaGribManager manager)
		{
			UpdateStepTimer(GetCloserStepInManager(manager).Value);
		}

		private void UpdateAvailableSteps()
		{
			// Trace files add no times. Routing mark dates go only into AllAvailableSteps, so the
			// two lists can differ.
			AllAvailableSteps.Clear();
			AllAvailableGRIDSteps.Clear();
			foreach (DorroZaGribManager manager in ListOfLoadedGribFiles.Values)
			{
				foreach (DateTime d in manager.ListOfSteps)
				{
					AllAvailableSteps.Add(d);
					AllAvailableGRIDSteps.Add(d);
				}
			}
			foreach (SquidRoutingFile file in ListOfLoadedRoutingFiles.Values)
			{
				foreach (DateTime d in file.marks.Select(t => t.date))
				{
					AllAvailableSteps.Add(d);
				}
			}
			AllAvailableSteps = AllAvailableSteps.Distinct().ToList();
			AllAvailableSteps.Sort();

			AllAvailableGRIDSteps = AllAvailableGRIDSteps.Distinct().ToList();
			AllAvailableGRIDSteps.Sort();

			// The new current time is the available step nearest the present UTC time, not the
			// previous CurrentStep, so loading or removing a file resets the timeline. With no
			// steps at all, CurrentStep becomes null.
			DateTime? newCurrentStep = GetCurrentCloserStep();
			if (newCurrentStep != null)
			{
				// Set Current Step to the closer step available in the step file (and so refresh routage)
				UpdateStepTimer(newCurrentStep.Value);
			}
			else
			{
				CurrentStep = newCurrentStep;
			}
		}

		public DateTime? GetCloserStepInManager(DorroZaGribManager manager)
		{
			if (CurrentStep != null)
			{
				// Distances are measured from CurrentStep, or from now when no step is set. For
				// grid steps 06:00 and 12:00 and a current time of 10:00, the distances are 4h and
				// 2h, so 12:00 is returned.
				IOrderedEnumerable<DateTime> nearest = manager.ListOfSteps.OrderBy(t => Math.Abs((t - CurrentStep.Value).Ticks));
				if (nearest.Count() > 0)
				{
					return nearest.First();
				}
				else
				{
					return null;
				}
			}
			else
			{
				IOrderedEnumerable<DateTime> nearest = manager.ListOfSteps.OrderBy(t => Math.Abs((t - DateTime.UtcNow).Ticks));
				if (nearest.Count() > 0)
				{
					return nearest.First();
				}
				else
				{
					return null;
				}
			}
		}

		public DateTime? GetCurrentCloserStep()
		{
			IOrderedEnumerable<DateTime> nearest = AllAvailableSteps.OrderBy(t => Math.Abs((t - DateTime.UtcNow).Ticks));
			if (nearest.Count() > 0)
			{
				return nearest.First();
			}
			else
			{
				return null;
			}
		}

		// Warning, this is not based on the currentStep, but on the given date    
		public DateTime? GetCloserStep(DateTime inRef)
		{
			// OrderBy is stable, so on a tie the earlier entry in the sorted list wins. For steps
			// 00:00 and 03:00 and a reference of 01:30, 00:00 is returned.
			IOrderedEnumerable<DateTime> nearest = AllAvailableSteps.OrderBy(t => Math.Abs((t - inRef).Ticks));
			if (nearest.Count() > 0)
			{
				return nearest.First();
			}
			else
			{
				return null;
			}
		}

		public DateTime? GetCloserGRIBStep(DateTime inRef)
		{
			IOrderedEnumerable<DateTime> nearest = AllAvailableGRIDSteps.OrderBy(t => Math.Abs((t - inRef).Ticks));
			if (nearest.Count() > 0)
			{
				return nearest.First();
			}
			else
			{
				return null;
			}
		}

		public void Track(SquidRoutingFile file, bool isON)
		{
			if (isON)
			{
				Tracked = file;
			}
			else
			{
				Tracked = null;
			}
			// When we track/untrack, we need to make all of this visible again
			DorroZaGribManager.RaiseDisplayChangedEvent();
		}


		// Change the current timer
		private async void UpdateStepTimer(DateTime step)
		{
			// CurrentStep is set before the loop because GetCloserStepInManager reads it. Since
			// the method is async void, its busy end and refresh can arrive after the caller's own
			// busy end. The shared counter keeps the busy state on until both have finished.
			RaiseStartHeavyLoadEvent();
			CurrentStep = step;
			try
			{
				foreach (DorroZaGribManager manager in ListOfLoadedGribFiles.Values)
				{
					// Change the GRIB if available
					if (step >= manager.ListOfSteps.Min() && step <= manager.ListOfSteps.Max())
					{
						DateTime? closeststep = GetCloserStepInManager(manager);
						if (closeststep != null)
						{
							await manager.SetCurrentStep(closeststep.Value);
							manager.InFrame = true;
						}
						else
						{
							manager.InFrame = false;
						}
					}
					else
					{
						manager.InFrame = false;
					}
				}
			}
			catch
			{
			}
			RaiseRefreshDisplayEvent();
			RaiseEndHeavyLoadEvent();
		}

		public bool MoveToNextStep()
		{
			if (!CurrentStep.HasValue)
			{
				return false;
			}
			// Steps are distinct after UpdateAvailableSteps, so LastIndexOf and IndexOf give the
			// same position. Stepping past the last index returns false without moving.
			return ChangeCurrentStep(AllAvailableSteps.LastIndexOf(CurrentStep.Value) + 1);
		}

		public bool MoveToNextStepCyclic()
		{
			if (!CurrentStep.HasValue)
			{
				return false;
			}
			// If the next index is past the end, the first step is chosen. With three steps at
			// index 2, index 3 fails and index 0 is used.
			return ChangeCurrentStep(AllAvailableSteps.LastIndexOf(CurrentStep.Value) + 1) || ChangeCurrentStep(0);
		}

		public bool MoveToPreviousStep()
		{
			if (!CurrentStep.HasValue)
			{
				return false;
			}
			return ChangeCurrentStep(AllAvailableSteps.IndexOf(CurrentStep.Value) - 1);
		}

		private bool ChangeCurrentStep(int newStepIndex)
		{
			// Rejects any index outside the list. This bounds check is the only one that the next
			// and previous moves rely on.
			if (AllAvailableSteps.Count <= newStepIndex || newStepIndex < 0)
			{
				return false;
			}
			UpdateStepTimer(AllAvailableSteps[newStepIndex]);
			return true;
		}

		// Change the current step to the newStep
		/// <returns>Return false if the step is unknown</returns>
		public bool ChangeCurrentStepToClosest(DateTime newStep)
		{
			try
			{
				// When there are no steps, GetCloserStep returns null, and reading Value throws.
				// The catch turns that into a false result.
				return ChangeCurrentStep(GetCloserStep(newStep).Value);
			}
			catch
			{ }
			return false;
		}

		// Change the current step to the newStep
		/// <returns>Return false if the step is unknown</returns>
		public bool ChangeCurrentStep(DateTime newStep)
		{
			// Needs an exact match in AllAvailableSteps. For the nearest step instead,
			// ChangeCurrentStepToClosest is used.
			if (AllAvailableSteps.Contains(newStep))
			{
				UpdateStepTimer(newStep);
				return true;
			}
			return false;
		}

		public bool CheckPossibleNextStep()
		{
			// When CurrentStep is not in the list, FindIndex gives -1. This check then reports
			// true for any non-empty list, and the previous-step check reports false.
			int index = AllAvailableSteps.FindIndex(item => item == CurrentStep) + 1;
			return !(index >= AllAvailableSteps.Count || index < 0);
		}

		public bool CheckPossiblePreviousStep()
		{
			int index = AllAvailableSteps.FindIndex(item => item == CurrentStep) - 1;
			return !(index >= AllAvailableSteps.Count || index < 0);

		}

		public void RaiseRefreshDisplayEvent()
		{
			if (RefreshDisplay_Event != null)
			{
				RefreshDisplay_Event();
			}
		}

		public void RaiseCurrentFileLoadedChangedEvent(string filepath)
		{
			if (CurrentFileLoadedChanged_Event != null)
			{
				CurrentFileLoadedChanged_Event(filepath);
			}
		}
		public void RaiseStartHeavyLoadEvent()
		{
			NumberOfHeavyEvent++;
			if (HeavyLoad_Event != null)
			{
				HeavyLoad_Event(true);
			}
		}
		public void RaiseEndHeavyLoadEvent()
		{
			NumberOfHeavyEvent--;
			// The busy-off signal is sent only when the counter returns to zero. Each start sends
			// a busy-on signal, even when one is already active.
			if (HeavyLoad_Event != null && NumberOfHeavyEvent == 0)
			{
				HeavyLoad_Event(false);
			}
		}

		public MeteogramItem GetCurrentMeteogramItem(double latitude, double longitude, Variable variable)
		{
			foreach (DorroZaGribManager manager in ListOfLoadedGribFiles.Values)
			{
				// Takes the first grid that has the variable as a key, even if that grid's display
				// list for it is empty. It returns null when no grid has the variable.
				if (manager.ListOfDisplay.ContainsKey(variable))
				{
					// Get this variable in this manager
					return manager.GetCurrentStepMeteogram(latitude, longitude, variable);
				}
			}
			return null;
		}

		public bool isThereSomeVariableDisplayed()
		{
			foreach (DorroZaGribManager manager in ListOfLoadedGribFiles.Values)
			{
				foreach (List<VariableRepresentation> item in manager.ListOfDisplay.Values)
				{
					if (item.Count > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		public List<Meteogram> GetMeteogram(double latitude, double longitude, Variable variable, List<DateTime> listOfSteps)
		{
			List<Meteogram> listOfMet = new List<Meteogram>();
			foreach (DorroZaGribManager manager in ListOfLoadedGribFiles.Values)
			{
				// Unlike GetCurrentMeteogramItem, this requires the variable to be actually
				// displayed, and it collects one meteogram per matching grid. When none match it
				// returns null, not an empty list.
				if (manager.ListOfDisplay.ContainsKey(variable) && manager.ListOfDisplay[variable].Count > 0)
				{
					// Get this variable in this manager
					listOfMet.Add(manager.GetMeteogram(manager.GribFile.FileName, latitude, longitude, variable, listOfSteps));
				}
			}
			if (listOfMet.Count > 0)
			{
				return listOfMet;
			}
			else
			{
				return null;
			}
		}
		public bool HasFileLoaded()
        {
			return ListOfLoadedGribFiles.Count > 0;
        }
    }
}
