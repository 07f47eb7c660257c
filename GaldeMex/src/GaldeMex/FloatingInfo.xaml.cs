/*
 * Shows an info panel over the map with weather-variable values at the map's last reported
 * coordinates, the route's waypoints, or the boat panel, depending on mode. The constructor
 * registers the singleton and subscribes to the map view's DidMove event, which stores the
 * coordinates and refreshes the displayed text and values. UpdateMode and SwitchView both end in
 * UpdateList, which rebuilds the stack from scratch. On each rebuild, the bound views are unbound
 * and moved to recycle pools, and they are reused before new ones are created.
 * RefreshMeteogramValue pushes the current mode and coordinates into every visible variable view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SquidShared;

namespace GaldeMex
{
	/// <summary>
	/// Shows an info panel on map.
	/// </summary>
	public partial class FloatingInfo : ContentView
	{
		static FloatingInfo _instance;
		public static FloatingInfo Instance {get{ return _instance;}}

		double latitude;
		double longitude;

		InfoMode currentMode;
		SquidMode squidMode;

		List<VariableInfoView> visibleViews;
		List<VariableInfoView> recycled;

		List<WayPointView> visibleWViews;
		List<WayPointView> recycledW;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:GaldeMex.FloatingInfo"/> class.
		/// </summary>
		public FloatingInfo()
		{
			_instance = this;

			InitializeComponent();

			translucent.BackgroundColor = Color.FromRgba(255, 255, 255, 150);

			MainPage.Instance.glView.DidMove += UpdateCoords;

			if (Device.Idiom == TargetIdiom.Phone)
				currentMode = InfoMode.ActiveVariablesShort;
			else
				currentMode = InfoMode.ActiveVariables;

			visibleViews = new List<VariableInfoView>();
			recycled = new List<VariableInfoView>();

			visibleWViews = new List<WayPointView>();
			recycledW = new List<WayPointView>();
		}

		public void UpdateMode(SquidMode inMode)
		{
			squidMode = inMode;
			UpdateList();
		}

		public void SwitchView()
		{
			// Cycles through the four InfoMode values as integers, so 3 wraps to 0.
			currentMode = (InfoMode)(((int)currentMode + 1)%4);

			UpdateList();

			if (squidMode == SquidMode.Default)
			{
				// In Default mode, an active-variables mode with nothing to show is skipped by
				// advancing again through recursion.
				if (visibleViews.Count == 0 && (currentMode == InfoMode.ActiveVariables || currentMode == InfoMode.ActiveVariablesShort))
					SwitchView();
			}
			else if (squidMode == SquidMode.FollowBoat)
			{
				BoatInfoView.Instance.SetMode(currentMode);
				BoatInfoView.Instance.Update();
			}

			// The button's rotation marks whether AllVariables is the current mode.
			if (currentMode == InfoMode.AllVariables)
				MainPage.Instance.floatingInfoButton.Rotation = 0;
			else
				MainPage.Instance.floatingInfoButton.Rotation = 45;
		}

		public void RefreshDragValue()
		{
			WPInfoView.Instance.Update();
		}

		void UpdateCoords(double inLat, double inLng, bool isVectorMap)
		{
			latitude = inLat;
			longitude = inLng;

			// Keeps the toolbar's vector status in step with the map, and alerts only on the
			// switch into vector.
			if (isVectorMap != MainToolbar.Instance.IsVectorActive)
			{
				MainToolbar.Instance.SetStatus(null, null, isVectorMap);
				if (isVectorMap)
					MainPage.Instance.DisplayAlert("Offline", "Unfortunately, in offline mode only the vector map is available.", "OK");
			}

			// Marshals the label and value updates onto the UI thread, whatever thread raises
			// DidMove.
			Device.BeginInvokeOnMainThread(() => 
			{
				// Replacing " - " with a line break splits the formatted coordinate pair onto two
				// lines.
				coords.Text = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(latitude, longitude).Replace(" - ", "\n");
				if (squidMode == SquidMode.Default)
					RefreshMeteogramValue();
			});
		}

		/// <summary>
		/// Updates the list.
		/// </summary>
		public void UpdateList()
		{
			// Maps each variable to the loaded files that provide it, so a variable found in
			// several files gets one view per file.
			Dictionary<Variable, List<DorroZaGribManager>> filesByVariable = new Dictionary<Variable, List<DorroZaGribManager>>();

			// Stays true unless a loaded file has available variables or the boat is followed, and
			// it drives the visibility of the floating info button.
			bool hidden = true;

			foreach (VariableInfoView v in visibleViews)
				v.Unbind();

			recycled.AddRange(visibleViews);
			visibleViews.Clear();

			foreach (WayPointView v in visibleWViews)
				v.Unbind();

			recycledW.AddRange(visibleWViews);
			visibleWViews.Clear();

			stkVariables.Children.Clear();

			// A selected waypoint takes precedence over every squidMode.
			if (Controller.PathEdit != null && Controller.PathEdit.selected != null)
			{
				scrllVariables.IsVisible = true;
				stkVariables.Children.Add(WPInfoView.Instance);
				WPInfoView.Instance.Update();
			}
			else if (squidMode == SquidMode.Default)
			{
				foreach (DorroZaGribManager file in SquidMultipleFiles.Instance.ListOfLoadedGribFiles.Values)
				{
					if (file.ListOfAvailableVariable.Count > 0)
						hidden = false;

					// Variables with a non-empty display entry are included in every mode, and
					// AllVariables below adds all available ones.
					foreach (Variable v in file.ListOfDisplay.Where(t => t.Value != null && t.Value.Count > 0).Select(t => t.Key))
					{
						if (!filesByVariable.ContainsKey(v))
						{
							filesByVariable.Add(v, new List<DorroZaGribManager>());
						}

						// Both loops can add the same file for the same variable, so this check
						// keeps each pair once.
						if (!filesByVariable[v].Contains(file))
							filesByVariable[v].Add(file);
					}

					if (currentMode == InfoMode.AllVariables)
					{
						foreach (Variable v in file.ListOfAvailableVariable)
						{
							if (!filesByVariable.ContainsKey(v))
							{
								filesByVariable.Add(v, new List<DorroZaGribManager>());
							}

							if (!filesByVariable[v].Contains(file))
								filesByVariable[v].Add(file);
						}
					}
				}

				if (currentMode != InfoMode.Nothing)
				{
					// Keeps only variables with an Active entry flagged for mobile, ordered by
					// DisplayIndex.
					foreach (Variable v in filesByVariable.Keys.Where(t => t.Active != null && t.Active.isOkForSquidMobile).OrderBy(t => t.Active.DisplayIndex).ToList())
					{
						foreach (DorroZaGribManager grib in filesByVariable[v])
						{
							VariableInfoView view;

							if (recycled.Count > 0)
							{
								view = recycled[0];
								recycled.RemoveAt(0);
							}
							else
							{
								view = new VariableInfoView();
							}

							// The flag is true when the variable comes from more than one file.
							view.Bind(v, grib, filesByVariable[v].Count() > 1);

							visibleViews.Add(view);
							stkVariables.Children.Add(view);
						}
					}
				}

				if (visibleViews.Count > 0)
				{
					RefreshMeteogramValue();
					scrllVariables.IsVisible = true;
				}
				else
				{
					scrllVariables.IsVisible = false;
				}
			}
			else if (squidMode == SquidMode.FollowBoat)
			{
				hidden = false;
				if (currentMode != InfoMode.Nothing)
				{
					scrllVariables.IsVisible = true;
					stkVariables.Children.Add(BoatInfoView.Instance);
				}
				else
				{
					scrllVariables.IsVisible = false;
				}
			}
			else
			{
				// Remaining modes list the path's waypoints, each with the next waypoint (null for
				// the last) and a 1-based number. With three waypoints the views are numbered 1, 2
				// and 3, and the third gets null.
				for (int i = 0; i < Controller.PathEdit.current.Count; i++)
				{
					WayPointView view;

					if (recycledW.Count > 0)
					{
						view = recycledW[0];
						recycledW.RemoveAt(0);
					}
					else
					{
						view = new WayPointView();
					}

					view.Bind(Controller.PathEdit.current[i], i < Controller.PathEdit.current.Count - 1 ? Controller.PathEdit.current[i + 1] : null, i + 1);

					visibleWViews.Add(view);
					stkVariables.Children.Add(view);
				}

				if (visibleWViews.Count > 0)
					scrllVariables.IsVisible = true;
				else
					scrllVariables.IsVisible = false;
			}

			MainPage.Instance.floatingInfoButton.IsVisible = !hidden;
		}

		public void RefreshMeteogramValue()
		{
			foreach (VariableInfoView view in visibleViews)
			{
				view.Update(currentMode, latitude, longitude);
			}
		}
	}
}
