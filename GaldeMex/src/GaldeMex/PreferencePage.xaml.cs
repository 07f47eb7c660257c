/*
 * Builds a preference editor from the catalog held by SquidPreferences and writes the edited
 * values back when the view closes. SetPref makes one collapsible section per category, with a
 * label and an editor for each preference chosen by its type, and records the sections in dicStack
 * and the editors in dicPick. Save walks dicPick, reads each editor according to the same type,
 * stores the value, updates the main page and then persists. Three buttons at the end delete user
 * files, reset preferences or clean the cache, and each one closes the modal page.
 */
using Xamarin.Forms;
using SquidShared;
using System.Collections.Generic;
using System.Linq;

namespace GaldeMex
{
    public partial class PreferencePage : ContentView, IViewWithClose
    {
        /// <summary>
        /// Category name mapped to the indented stack that holds that category's editors.
        /// </summary>
        Dictionary<string, StackLayout> dicStack;
        /// <summary>
        /// Preference mapped to its editor view. Save casts each view according to the preference
        /// type, so entries must match the controls made in SetPref. Preferences of other types get
        /// no entry and are never saved.
        /// </summary>
        Dictionary<PreferenceItem, View> dicPick;
        public PreferencePage()
        {
            InitializeComponent();
            SetPref();
        }

        public void SetPref()
        {
            // Each catalog entry maps a category name to its preferences, and each preference
            // pairs a display text (Key) with a PreferenceItem (Value).
            var lstCat = SquidPreferences.Instance.GetPrefCatalog();

            dicStack = new Dictionary<string, StackLayout>();
            dicPick = new Dictionary<PreferenceItem, View>();
            foreach (var entry in lstCat)
            {
                var layOut = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                var frame = new SquidFrame { Padding = new Thickness(5, 5, 5, 5) };

                var internalStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Spacing = 2 };
                var btnSetPrefVisible = new ImageButton()
                {
                    Source = ImageSource.FromFile("expand.png"),
                };
                // Each category's handlers capture their own entry, so the button and the title
                // toggle only that section.
                btnSetPrefVisible.Clicked += (s, e) =>
                {
                    SetStackVisibility(entry.Key, s);
                };
                var title = new SquidTitle { Text = entry.Key, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
                title.Tapped += (s, e) =>
                 {
                     // The title passes the icon button as sender so the icon changes along with
                     // the section.
                     SetStackVisibility(entry.Key, btnSetPrefVisible);
                 };
                internalStack.Children.Add(btnSetPrefVisible);
                internalStack.Children.Add(title);

                layOut.Children.Add(internalStack);
                // Hidden at start, which matches the expand icon on the button.
                var stackLayout = new StackLayout { Padding = new Thickness(40, 0, 0, 0), IsVisible = false };
                layOut.Children.Add(stackLayout);
                frame.Content = layOut;
                stkPref.Children.Add(frame);
                dicStack.Add(entry.Key, stackLayout);
                foreach (var pref in entry.Value)
                {

                    var frame2 = new SquidFrame { Padding = new Thickness(5, 5, 5, 5) };
                    var myLayout = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 2 };
                    var lbl = new Label { Text = pref.Key, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, YAlign = TextAlignment.Center, FontSize = Constants.kFontMedium };
                    var dummydummy = lbl.Width;// pour corriger un bug du parent qui n'est pas défini dans le case, faut appeler width auparavant
                    myLayout.Children.Add(lbl);
                    // The type decides both the control built here and how Save reads it back.
                    var reply = SquidPreferences.Instance.GetPrefType(pref.Value);

                    switch (reply)
                    {
                        case PreferenceType.TString:
                            var picker = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };
                            int i = 0;
                            // The picker lists descriptions, and the stored value is turned into
                            // its description to preselect the match. If nothing matches,
                            // SelectedIndex keeps its default of -1, and Save then finds no item
                            // at that index and stores nothing.
                            foreach (var item in SquidPreferences.Instance.GetPrefsChoices(pref.Value))
                            {
                                picker.Items.Add(item);
                                if (item == SquidPreferences.Instance.GetDescriptionForValue(pref.Value, SquidPreferences.Instance.GetString(pref.Value)))
                                    picker.SelectedIndex = i;
                                i++;
                            }

                            dicPick.Add(pref.Value, picker);
                            myLayout.Children.Add(picker);
                            break;
                        case PreferenceType.TBool:
                            myLayout.Orientation = StackOrientation.Horizontal;
                            var p = new Switch();

                            myLayout.Children.Add(p);
                            // Booleans are stored as the strings "true" and "false"; any other
                            // stored text shows as off.
                            if (SquidPreferences.Instance.GetString(pref.Value) == "true")
                                p.IsToggled = true;
                            dicPick.Add(pref.Value, p);
                            break;
                        case PreferenceType.TColor:
                            var pm = new XColorP.XColorPicker { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 100 };
                            myLayout.Children.Add(pm);
                            pm.SetColor(SquidPreferences.Instance.GetString(pref.Value));
                            pm.Invalidate();
                            dicPick.Add(pref.Value, pm);
                            break;
                        case PreferenceType.TEnterString:
                            var e = new Entry();
                            myLayout.Children.Add(e);
                            e.Text = SquidPreferences.Instance.GetString(pref.Value);
                            dicPick.Add(pref.Value, e);
                            break;
                        // Preferences of other types show only their label.
                        default:
                            break;
                    }
                    frame2.Content = myLayout;
                    stackLayout.Children.Add(frame2);
                }
            }

            var btn = new Button { Text = Translate.DeleteAllFiles, HorizontalOptions = LayoutOptions.FillAndExpand};
            // The button is disabled and dimmed before the action runs, then the modal page is
            // popped without awaiting it.
            btn.Clicked += (sender, e) =>
            {
                ((Button)sender).IsEnabled = false;
                ((Button)sender).Opacity = .3;
                Controller.ResetAllUserFiles();
                this.Navigation.PopModalAsync();
            };
            stkPref.Children.Add(btn);

            btn = new Button { Text = Translate.ResetPrefs, HorizontalOptions = LayoutOptions.FillAndExpand };
            btn.Clicked += (sender, e) =>
            {
                ((Button)sender).IsEnabled = false;
                ((Button)sender).Opacity = .3;
                Controller.ResetPreferences();
                dicPick.Clear(); // closing saves the page's choices: after a reset there are none to save
                this.Navigation.PopModalAsync();
            };
            stkPref.Children.Add(btn);

            btn = new Button { Text = Translate.CleanCache, HorizontalOptions = LayoutOptions.FillAndExpand };
            btn.Clicked += (sender, e) =>
            {
                btn.IsEnabled = false;
                btn.Opacity = .3;
                Controller.ResetCache();
                this.Navigation.PopModalAsync();
            };
            stkPref.Children.Add(btn);
        }
        /// <summary>
        /// Flips a category's visibility and picks the icon from the state before the flip: a
        /// visible section gets expand.png as it hides, and a hidden one gets hide.png as it opens.
        /// </summary>
        public void SetStackVisibility(string entry, object sender)
        {

            var stack = dicStack.FirstOrDefault(x => x.Key == entry).Value;
            var btn = (ImageButton)sender;
            if (stack.IsVisible)
            {
                btn.Source = ImageSource.FromFile("expand.png");
            }
            else
            {
                btn.Source = ImageSource.FromFile("hide.png");
            }
            stack.IsVisible = !stack.IsVisible;
        }
        /// <summary>
        /// Called through IViewWithClose; it runs Save.
        /// </summary>
        public void PreClose()
        {
            Save();
        }

        public void Save()
        {
            foreach (var v in dicPick.Keys)
            {
                var reply = SquidPreferences.Instance.GetPrefType(v);
                switch (reply)
                {
                    case PreferenceType.TString:
                        // Walks the choices with a counter to find the item at SelectedIndex, then
                        // maps that description back to its stored value.
                        int i = 0;
                        var picker = (Picker)dicPick[v];
                        foreach (var item in SquidPreferences.Instance.GetPrefsChoices(v))
                        {
                            if (i == picker.SelectedIndex)
                            {
                                SquidPreferences.Instance.SetPref(v, SquidPreferences.Instance.GetValueForDescription(v, item));
                                // A new interface language is also passed to ReloadPreferences
                                // straight away.
                                if (v == PreferenceItem.Key_Interface_Language)
                                {
                                    Controller.ReloadPreferences(SquidPreferences.Instance.GetValueForDescription(v, item));
                                }
                            }
                            i++;
                        }

                        break;
                    case PreferenceType.TBool:
                        var switchP = (Switch)dicPick[v];
                        if (switchP.IsToggled)
                            SquidPreferences.Instance.SetPref(v, "true");
                        else
                            SquidPreferences.Instance.SetPref(v, "false");
                        break;
                    case PreferenceType.TColor:
                        var pm = (XColorP.XColorPicker)dicPick[v];
                        SquidPreferences.Instance.SetPref(v, pm.GetColor());
                        break;
                    case PreferenceType.TEnterString:
                        var e = (Entry)dicPick[v];
                        SquidPreferences.Instance.SetPref(v, e.Text);
                        break;
                    default:
                        break;
                }
            }
            // The main page is updated with the new values, and only then are they written out.
            MainPage.Instance.UpdatePreferences();
            SquidPreferences.Instance.SavePrefs();
        }
    }
}
