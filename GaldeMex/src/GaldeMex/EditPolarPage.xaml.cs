/*
 * Edits one polar table in a modal view and saves or deletes it through Controller.PathEdit. The
 * constructor makes sure a name exists, shows it without the custom prefix, fetches the polar and
 * hosts it in a PolarTableView. That table view calls back into Update after a tap changes the
 * selection, and into Modify after a double tap. The add, delete and edit handlers change the
 * shared Polar object and then call editor.Invalidate so the grid redraws. SaveView stores the
 * polar under the entered name and runs the refresh callback handed in by the caller.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeMex
{
	public partial class EditPolarPage : ContentView, ISubPage, IViewWithSaveClose
	{
		public ContentPage ParentPage { get; set; }

		Polar data;
		PolarTableView editor;
		Action refresh;
		bool isCustom;

		public EditPolarPage(Action inRefresh)
		{
			refresh = inRefresh;

			InitializeComponent();

			// A missing name becomes a custom-prefixed placeholder, so the Contains and Replace
			// calls below always have a string to work on.
			if (Controller.PathEdit.polarName == null) 
			{
				Controller.PathEdit.polarName = Translate.CustomPrefix + "Unknown";
			}

			// Only names carrying the custom prefix can be deleted, and Delete rebuilds that
			// prefixed name from the entry text.
			if (!Controller.PathEdit.polarName.Contains(Translate.CustomPrefix)) 
			{
				btnDelete.IsVisible = false;
			}

			entryName.Text = Controller.PathEdit.polarName.Replace(Translate.CustomPrefix, "");

			data = Controller.PathEdit.GetPolar();
			editor = new PolarTableView(data, Update, Modify);
			tableHolder.Content = editor;
			// The first Update sets the buttons from whatever selection the polar already holds.
			Update();
		}

		public bool SaveView()
		{
			Controller.PathEdit.SavePolar(data, entryName.Text);
			refresh();
			return true;
		}

		void Delete(object sender, EventArgs e)
		{
			Controller.PathEdit.DeletePolar(Translate.CustomPrefix + entryName.Text);
			refresh();
			Navigation.PopModalAsync();
		}

		void Update() 
		{
			// PolarTableView.Select stores -1 when a tap misses every row or column, so a negative
			// value means nothing is selected on that axis.
			if (data.selectedTWA >= 0) btnDelRow.IsEnabled = true;
			else btnDelRow.IsEnabled = false;

			if (data.selectedTWS >= 0) btnDelCol.IsEnabled = true;
			else btnDelCol.IsEnabled = false;

			if (data.selectedTWA >= 0 && data.selectedTWS >= 0) btnEdit.IsEnabled = true;
			else btnEdit.IsEnabled = false;
		}

		async void AddRow(object sender, EventArgs e) 
		{
			// A null result means the prompt was cancelled, dismissed or given text that did not
			// parse, and the table is left unchanged.
			double? result = await XPopup.InputValue(Navigation, Translate.NewTWA, null);

			try 
			{
				if (result != null) 
				{
					data.AddTWA(result.Value);
					editor.Invalidate();
				}
			}
			catch 
			{
				
			}
		}

		void DelRow(object sender, EventArgs e) 
		{
			try 
			{
				data.DeleteTWA(data.selectedTWA);
				editor.Invalidate();
				Update();
			}
			catch 
			{
				
			}
		}

		async void AddCol(object sender, EventArgs e) 
		{
			double? result = await XPopup.InputValue(Navigation, Translate.NewTWS, null);
		
			try 
			{
				if (result != null) 
				{
					data.AddTWS(result.Value);
					editor.Invalidate();
					Update();
				}
			}
			catch 
			{
				
			}
		}

		void DelCol(object sender, EventArgs e) 
		{
			try 
			{
				data.DeleteTWS(data.selectedTWS);
				editor.Invalidate();
				Update();
			}
			catch 
			{
				
			}
		}

		void Edit(object sender, EventArgs e) 
		{
			Modify();
		}

		async void Modify() 
		{
			double? initialValue = null;
			try 
			{
				// The lookup also checks the selection: when no cell matches the selected TWA and
				// TWS, the indexer throws and the method returns before any prompt opens.
				initialValue = data.origKTS[data.selectedTWA][data.selectedTWS];
			}
			catch {
				// no data selected, we are done
				return;
			}
			// The prompt shows the wind speed with one decimal and the angle with none, and the
			// entry starts out holding the current cell value.
			double? result = await XPopup.InputValue(Navigation, string.Format(Translate.NewPolarValue, data.selectedTWS.ToString("0.0"), data.selectedTWA.ToString("0")), initialValue);

			try 
			{
				if (result != null) 
				{
					data.ModifyValue(data.selectedTWA, data.selectedTWS, result.Value);
					editor.Invalidate();
				}
			}
			catch 
			{

			}
		}
	}
}
