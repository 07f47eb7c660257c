/*
 * Builds a view where the user names and downloads the currently selected map area, sees an
 * estimated size for it, and manages earlier area downloads stored in the AreaDownloadFile table.
 * The constructor lays out a left column (coordinates, name, size, Download button) and a right
 * column listing non-deleted records, with delete controls on every row and resume controls on
 * unfinished ones. DownloadArea adds a progress row, creates a table record unless an existing one
 * is being resumed, and passes it to WorldEngine. Progress then arrives through the static
 * MoveProgress, which updates the record whose id is in the static fileId and drives the static
 * progress bar and label. Deletion asks for confirmation, marks the record isDeleted and saves the
 * table.
 */
using System;

using Xamarin.Forms;
using SquidShared;
using System.Linq;
using GLWorldView;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using GaldeMex.Shared.Data;
using System.Threading.Tasks;
using FormsPlugin.Iconize;

namespace GaldeMex
{
    public class AreaDownloadsPage : ContentView
    {
        ScrollView content;
        MagicStackLayout magicStack;
        StackLayout leftStack;
        StackLayout rightStack;

        Entry nameEntry;
        StackLayout queriesList;
        /// <summary>
        /// Shared by all instances and reassigned by each unfinished row in the constructor and by
        /// DownloadArea, so MoveProgress always animates the most recently created bar; advancement
        /// follows the same rule.
        /// </summary>
        static ProgressBar progress;
        double estimatedSize;
        static Label advancement;
        Button SaveArea;
        AreaDownloadFile download;

        /// <summary>
        /// Id of the record MoveProgress writes to. It is set by each unfinished row in the
        /// constructor (the last one wins), by a resume tap, and by DownloadArea when it creates a
        /// new record.
        /// </summary>
        static int fileId = 0;
        ImageButton imageButton;
        /// <summary>
        /// Set true when DownloadArea starts. Cleared when MoveProgress reports exactly 1, or when
        /// the user confirms deletion of a row created by DownloadArea.
        /// </summary>
        public static bool isDownloading;

        /// <summary>
        /// The static constructor runs before the first instance is built, so the table is loaded
        /// before the constructor reads ISquidTable&lt;AreaDownloadFile&gt;.All.
        /// </summary>
        static AreaDownloadsPage()
        {
            DBManager.LoadTable<AreaDownloadFile>();
        }

        /// <summary>
        /// isGeneratedArea is only passed on to ShowAreaEditor when the user chooses to edit the
        /// area.
        /// </summary>
        public AreaDownloadsPage(bool isGeneratedArea)
        {
            content = new ScrollView();
            magicStack = new MagicStackLayout
            {
                Spacing = 20
            };
            #region LeftStack
            leftStack = new StackLayout()
            {
                Padding = 5,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rightStack = new StackLayout()
            {
                Padding = 5,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            nameEntry = new Entry()
            {
                Placeholder = Translate.Entertherequestname,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            queriesList = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };


            SquidTitle coordinateTitle = new SquidTitle
            {
                Text = Translate.AreaParameters,
            };
            SquidTitle querylistTitle = new SquidTitle
            {
                Text = Translate.PreviouslyDownloadedAreas,
            };

            SquidFrame coordinateFrame = new SquidFrame();
            StackLayout coordinateStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Image coordinateImage = new Image
            {
                Source = "mapsmall.png",
                VerticalOptions = LayoutOptions.Center
            };
            Label coordinate = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            imageButton = new ImageButton()
            {
                WidthRequest = 50,
                HeightRequest = 50,
                Source = "selectarea.png"
            };

            // Corners default to those of Controller.CurrentQuery. When the main page has a box
            // editor overlay (boxOver non-null), the overlay's corners replace them.
            string coordinatesNW, coordinatesSE;
            coordinatesNW = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(Controller.CurrentQuery.LatitudeNW, Controller.CurrentQuery.LongitudeNW);
            coordinatesSE = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(Controller.CurrentQuery.LatitudeSE, Controller.CurrentQuery.LongitudeSE);

            if (MainPage.Instance.boxOver != null)
            {
                coordinatesNW = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(BoxEditorOverlay.LatitudeNW, BoxEditorOverlay.LongitudeNW);
                coordinatesSE = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(BoxEditorOverlay.LatitudeSE, BoxEditorOverlay.LongitudeSE);
            }
            coordinate.Text = String.Format("{0}\n{1}", coordinatesNW, coordinatesSE);
            coordinateStack.Children.Add(coordinateImage);
            coordinateStack.Children.Add(coordinate);
            coordinateStack.Children.Add(imageButton);

            // Reopens the area editor, then pops the top modal page, returning the user to the
            // map.
            imageButton.Clicked += (s, e) =>
            {
                MainPage.Instance.ShowAreaEditor(isGeneratedArea);
                Navigation.PopModalAsync();
            };

            coordinateFrame.Content = coordinateStack;
            leftStack.Children.Add(coordinateTitle);
            leftStack.Children.Add(coordinateFrame);


            SquidFrame entryFrame = new SquidFrame();
            var entryStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            var image = new Image()
            {
                Source = "namesmall.png"
            };
            entryStack.Children.Add(image);
            entryStack.Children.Add(nameEntry);
            entryFrame.Content = entryStack;
            leftStack.Children.Add(entryFrame);

            SquidFrame spaceFrame = new SquidFrame();
            // MapSize is taken as kilobytes and divided by 1024 at most twice. For example,
            // 3,500,000 becomes 3417.97 MB, then 3.34 GB, shown as "3.3GB"; a value of exactly
            // 1024 stays "1024kB". estimatedSize keeps the converted number, and that number
            // becomes a new record's size, so size is stored in the display unit, not in kB.
            estimatedSize = WorldEngine.Instance.MapSize;
            string letter = "kB";
            if (estimatedSize > 1024)
            {
                letter = "MB";
                estimatedSize /= 1024;
            }
            if (estimatedSize > 1024)
            {
                letter = "GB";
                estimatedSize /= 1024;
            }

            var spaceLabel = new Label
            {
                Text = Translate.Estimate + " : " + Math.Round(estimatedSize, 1).ToString() + letter
            };

            spaceFrame.Content = spaceLabel;
            leftStack.Children.Add(spaceFrame);

            SaveArea = new Button()
            {
                Text = Translate.Download,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            leftStack.Children.Add(SaveArea);

            #endregion

            #region RightStack
            rightStack.Children.Add(querylistTitle);

            rightStack.Children.Add(queriesList);

            #endregion



            magicStack.Children.Add(leftStack);
            magicStack.Children.Add(rightStack);
            content.Content = magicStack;

            // Clearing download makes DownloadArea create a new record instead of reusing one set
            // by a resume tap.
            SaveArea.Clicked += async (object s, EventArgs e) =>
            {
                download = null;
                DownloadArea();
            };

            // Any exception from GetDownloadedAreas is ignored; the list below is still built from
            // the table.
            try {
                WorldEngine.Instance.GetDownloadedAreas();
            }
            catch(Exception)
            {
            }

            // Only records not flagged isDeleted are listed. A percentage of exactly 1 counts as
            // finished; anything else gets resume and progress controls.
            foreach (AreaDownloadFile file in ISquidTable<AreaDownloadFile>.All.Where(x=>!x.isDeleted))
            {
                if (file.percentage == 1)
                {
                    SquidFrame loading = new SquidFrame();
                    StackLayout loadingStack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal
                    };
                    Image loadingX = new Image
                    {
                        Source = "delete.png"
                    };
                    Label loadingName = new Label
                    {
                        Text = file.name
                    };

                    loadingStack.Children.Add(loadingX);
                    loadingStack.Children.Add(loadingName);

                    loading.Content = loadingStack;
                    queriesList.Children.Add(loading);
                    var gestureDelete = new TapGestureRecognizer();

                    gestureDelete.Tapped += async (s, e) =>
                    {
                        // The table is saved before the confirmation dialog; DeleteFromMemory
                        // saves it again after marking the record.
                        var id = file.id.ToString();
                        DBManager.SaveTable<AreaDownloadFile>();
                        if (await DeleteFromMemory(id)){
                            queriesList.Children.Remove(loading);
                            WorldEngine.Instance.DeleteCache();
                        }
                    };

                    loadingX.GestureRecognizers.Add(gestureDelete);
                }
                else
                {
                    SquidFrame loading = new SquidFrame();
                    StackLayout loadingStack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal
                    };

                    Image loadingX = new Image
                    {
                        Source = "delete.png"
                    };

                    Label loadingName = new Label
                    {
                        Text = file.name
                    };

                    loadingStack.Children.Add(loadingX);
                    IconLabel loadingResume = new IconLabel
                    {
                        Text = "fa-refresh",
                        TextColor = Constants.kMainColorDarkColor,
                        FontSize = 18,
                    };
                    loadingStack.Children.Add(loadingName);
                    loadingStack.Children.Add(loadingResume);

                    // Each unfinished row overwrites the static progress and advancement fields
                    // and fileId. After the loop they refer to the last unfinished record listed.
                    progress = new ProgressBar
                    {
                        Progress = file.percentage,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    loadingStack.Children.Add(progress);
                    advancement = new Label
                    {
                        Text = Math.Round(file.percentage * 100).ToString() + "%",
                        WidthRequest = 50,
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    loadingStack.Children.Add(advancement);
                    loading.Content = loadingStack;
                    queriesList.Children.Add(loading);

                    fileId = file.id;

                    var gestureDelete = new TapGestureRecognizer();

                    gestureDelete.Tapped += async (s, e) =>
                    {
                        var id = file.id.ToString();
                        if (await DeleteFromMemory(id))
                        {
                            queriesList.Children.Remove(loading);
                            DBManager.SaveTable<AreaDownloadFile>();

                            WorldEngine.Instance.DeleteCache();
                        }
                    };

                    loadingX.GestureRecognizers.Add(gestureDelete);

                    var gestureResume = new TapGestureRecognizer();

                    // Resume removes this row, puts the record's name in the entry and sets
                    // download to the existing record. DownloadArea then reuses its id and builds
                    // a fresh progress row.
                    gestureResume.Tapped += async (s, e) =>
                    {
                        queriesList.Children.Remove(loading);
                        nameEntry.Text = loadingName.Text;
                        download = file;
                        fileId = file.id;
                        DownloadArea();
                    };

                    loadingResume.GestureRecognizers.Add(gestureResume);
                }
            }
            this.Content = content;
        }

        async void ResumeDownload()
        {
        }

        async Task DownloadArea()
        {
            // The area editor button stays disabled until a deletion from a row built here
            // re-enables it.
            isDownloading = true;
            imageButton.IsEnabled = false;
            var loading = new SquidFrame();
            StackLayout loadingStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Image loadingX = new Image
            {
                Source = "delete.png"
            };
            // An empty name is replaced with the translated default and written back into the
            // entry, so both the label and a new record use it.
            if (string.IsNullOrEmpty(nameEntry.Text))
            {
                nameEntry.Text = Translate.Default;
            }
            var loadingName = new Label
            {
                Text = nameEntry.Text,
                VerticalOptions = LayoutOptions.Center
            };
            // New bar and label replace the static references, so later MoveProgress calls update
            // this row.
            progress = new ProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            advancement = new Label
            {
                WidthRequest = 50,
                HorizontalTextAlignment = TextAlignment.End
            };
            loadingStack.Children.Add(loadingX);
            loadingStack.Children.Add(loadingName);
            loadingStack.Children.Add(progress);
            loadingStack.Children.Add(advancement);
            loading.Content = loadingStack;
            queriesList.Children.Add(loading);

            // A record is created only when nothing is being resumed. It gets a fresh id,
            // percentage 0, the display-unit size estimate and the tiles WorldEngine reports for
            // the area. It is added to the in-memory table here and written to storage by the next
            // SaveTable call, for example in MoveProgress.
            if (download == null)
            {
                fileId = ISquidTable<AreaDownloadFile>.CreateID();
                download = new AreaDownloadFile()
                {
                    id = fileId,
                    name = nameEntry.Text,
                    percentage = 0,
                    size = estimatedSize,
                    firstTiles = WorldEngine.Instance.GetTilesInArea()
                };
                ISquidTable<AreaDownloadFile>.All.Add(download);
            }

            var id = download.id.ToString();
            var gestureDelete = new TapGestureRecognizer();
            // The confirmation runs on the main thread. On yes, the row is removed and
            // WorldEngine's progress is stopped. After a three-second wait, the area data is
            // deleted and the record is flagged and saved. Exceptions there are swallowed, but the
            // download flag and both buttons are reset either way.
            gestureDelete.Tapped += async (s, e) =>
            {
                var wantToDelete = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    wantToDelete = await MainPage.Instance.DisplayAlert(Translate.DeleteAreaPopUpTitle,
                                Translate.DeleteAreaPopUpQuestion,
                                Translate.YES, Translate.NO);
                    if (wantToDelete)
                    {
                        queriesList.Children.Remove(loading);
                        WorldEngine.Instance.StopProgress();
                        await Task.Delay(3000);
                        try
                        {
                            WorldEngine.Instance.DeleteArea(id);
                            // First throws when no record matches the id; the surrounding catch
                            // absorbs that.
                            ISquidTable<AreaDownloadFile>.All.Where(x => x.id.ToString() == id).First().isDeleted = true;
                            DBManager.SaveTable<AreaDownloadFile>();
                        }
                        catch
                        {

                        }
                        AreaDownloadsPage.isDownloading = false;
                        imageButton.IsEnabled = true;
                        SaveArea.IsEnabled = true;
                    }
                });
            };

            loadingX.GestureRecognizers.Add(gestureDelete);

            WorldEngine.Instance.DownloadArea(download);
            // The Download button is re-enabled only by a confirmed delete in a row built here.
            // MoveProgress reaching 1 does not re-enable it.
            SaveArea.IsEnabled = false;
        }

        /// <summary>
        /// Returns the user's answer to the confirmation dialog. When the answer is yes, the record
        /// is flagged isDeleted and the table saved, whether or not DeleteArea throws.
        /// </summary>
        async Task<bool> DeleteFromMemory(string id)
        {
            var wantToDelete = await MainPage.Instance.DisplayAlert(Translate.DeleteAreaPopUpTitle,
                Translate.DeleteAreaPopUpQuestion,
                Translate.YES, Translate.NO);
            if (wantToDelete)
            {
                try
                {
                    WorldEngine.Instance.DeleteArea(id);
                    ISquidTable<AreaDownloadFile>.All.Where(x => x.id.ToString() == id).First().isDeleted = true;
                }
                catch (Exception)
                {
                    // Marks the record even if WorldEngine could not delete the area, so it
                    // disappears from the list the next time the page is built.
                    ISquidTable<AreaDownloadFile>.All.Where(x => x.id.ToString() == id).First().isDeleted = true;
                }
                DBManager.SaveTable<AreaDownloadFile>();

            }
            return wantToDelete;
        }

        /// <summary>
        /// Expects value between 0 and 1 and runs its work on the main thread. It stores value as
        /// the percentage of the record with id fileId and saves the table. Only value exactly 1f
        /// hides the bar and label and clears isDownloading. Otherwise the label shows the rounded
        /// percentage, for example 0.4567 gives 45.67, rounded to "46%", and the bar animates to
        /// value over 250 ms.
        /// </summary>
        public static async void MoveProgress(float value)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // First throws if no record has id fileId, for example when nothing has set fileId
                // to an existing record.
                ISquidTable<AreaDownloadFile>.All.Where(x => x.id == fileId).First().percentage = value;
                DBManager.SaveTable<AreaDownloadFile>();
                if (value == 1f)
                {
                    progress.IsVisible = false;
                    advancement.IsVisible = false;
                    isDownloading = false;
                }
                else
                {
                    // Math.Round uses banker's rounding here, so 0.125 gives 12.5, shown as "12%".
                    advancement.Text = Math.Round(value * 100).ToString() + "%";
                    await progress.ProgressTo(value, 250, Easing.Linear);
                }
            });
        }
    }
}
