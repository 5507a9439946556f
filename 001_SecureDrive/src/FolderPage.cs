/*
 * Shows a folder picker for moving files or folders, or for uploading the byte arrays in
 * App.FilesToUpload. All three constructors go through constructor(), which builds the buttons and
 * list, sets Title and App.CurrentPage by action, and reads folderOrigin and folderMove from the
 * first item. Except in Navigate mode it then loads folders from BLManager.Instance.Files into
 * RootFiles, which LoadFolderViewItems renders as tappable FolderCells. Tapping a cell either
 * moves the destination within the folder tree (Move) or queues uploads into the tapped folder
 * (Upload), while OnSposta queues a move of every item into folderMove. The shared imBusy flag
 * makes these handlers ignore input while one of them is still running.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SecureDrive.Model.FileList;
using System.Linq;
using System.Threading.Tasks;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using System.Runtime.CompilerServices;
using System.IO;

namespace SecureDrive
{
    public class FolderPage : ContentPage
    {
        public IFileCellDelegate Delegate { get; private set; }
        /// <summary>
        /// Only the upload constructor sets this, so it stays null on pages opened for a move.
        /// </summary>
        public ILoginManager LoginManager { get; private set; }

        /// <summary>
        /// Holds the folders currently listed. GetFileList and GetFileListFolder replace it with a
        /// new list off the UI thread, and LoadFolderViewItems reads it on the main thread.
        /// </summary>
        private IList<SecureDrive.Model.FileList.File> RootFiles = new List<SecureDrive.Model.FileList.File>();

        /// <summary>
        /// OnSposta and Fc_Tapped set this to true. CloseFolderPage, the success path of Fc_Tapped
        /// and the error handlers clear it. While it is true, taps on Annulla, Sposta and the cells
        /// do nothing.
        /// </summary>
        private bool imBusy;

        private FileListResult FileListResult;
        private TypeActionFolder _typeACtion;
        private List<SecureDrive.Model.FileList.File> _listFile;
        /// <summary>
        /// Pairs of file name and content to upload. Only the ILoginManager constructor supplies
        /// them, from App.FilesToUpload.
        /// </summary>
        private List<KeyValuePair<string, byte[]>> _filesData;
        /// <summary>
        /// Starts empty. The single-file constructor appends to it and the list constructor
        /// replaces it.
        /// </summary>
        private List<SecureDrive.Model.FileList.File> filesToSave = new List<SecureDrive.Model.FileList.File>();
        /// <summary>
        /// The folder the items sit in now, with a trailing slash. Sposta is greyed out whenever
        /// the chosen destination equals it.
        /// </summary>
        private string folderOrigin = "";
        /// <summary>
        /// The destination folder. It starts empty and is set by constructor for folder items, by
        /// each tap in Move mode, or from the item's own path inside OnSposta.
        /// </summary>
        private string folderMove = "";


        private TableSection listView;
        private Label emptyList;
        private Button Annulla;
        private Button Sposta;


        #region construct

        /// <summary>
        /// Wraps a single file in filesToSave so the move logic always works on a list.
        /// </summary>
        public FolderPage(SecureDrive.Model.FileList.File file, TypeActionFolder typeAction)
        {
            filesToSave.Add(file);
            constructor(typeAction, filesToSave);
        }

        public FolderPage(List<SecureDrive.Model.FileList.File> listFile, TypeActionFolder typeAction)
        {
            filesToSave = listFile;
            constructor(typeAction, filesToSave);
        }

        /// <summary>
        /// Passes a null list, so constructor derives no origin and GetFileList lists every folder
        /// instead of filtering by a start path.
        /// </summary>
        public FolderPage(ILoginManager lm)
        {
            LoginManager = lm;

            constructor(TypeActionFolder.Upload, null, App.FilesToUpload);
        }


        /// <summary>
        /// Shared setup for every constructor. Only the upload path passes filesData, which
        /// Fc_Tapped later uploads.
        /// </summary>
        private void constructor(TypeActionFolder typeAction, List<SecureDrive.Model.FileList.File> listFile, List<KeyValuePair<string, byte[]>> filesData = null)
        {
            _typeACtion = typeAction;
            _listFile = listFile;
            _filesData = filesData;

            Annulla = new Button
            {
                WidthRequest = 147,
                Text = "Annulla",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("0059A1"),
                TextColor = Color.White,
                BorderRadius = 0
            };
            Annulla.Clicked += OnAnnulla;

            Sposta = new Button
            {
                WidthRequest = 147,
                Text = "Sposta qui",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("0059A1"),
                TextColor = Color.White,
                BorderRadius = 0
            };
            Sposta.Clicked += OnSposta;


            Delegate = new FileCellDelegate(this);
            BackgroundColor = Color.FromHex("DEDEDE");

            listView = new TableSection("");

            emptyList = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = "Non sono state create ancora cartelle",
                IsVisible = false
            };
            emptyList.FontSize =
                Device.OnPlatform<double>(
                    Device.GetNamedSize(NamedSize.Large, emptyList),
                    Device.GetNamedSize(NamedSize.Large, emptyList),
                    Device.GetNamedSize(NamedSize.Large, emptyList));

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 0, 0, 0),
                Children = {
               new TableView {
                   RowHeight = 48,
                   Root = new TableRoot { listView }
                   },
                   emptyList,
                   new StackLayout
                        {
                            WidthRequest = 300,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(0, 0, 0, 0),
                            Spacing = 6,
                            Children = { Annulla, Sposta }
                        }
                }
            };

            // Move and Navigate share the "Sposta" title and pick the CurrentPage value from
            // App.FromDetail. Upload uses its own title and page value.
            switch (typeAction)
            {
                case TypeActionFolder.Move:
                    Title = "Sposta";
                    if (App.FromDetail)
                    {
                        App.CurrentPage = App.CurrentPageEnum.SpostaFromDettagli;
                    }
                    else
                    {
                        App.CurrentPage = App.CurrentPageEnum.Sposta;
                    }
                    break;
                case TypeActionFolder.Navigate:
                    Title = "Sposta";
                    if (App.FromDetail)
                    {
                        App.CurrentPage = App.CurrentPageEnum.SpostaFromDettagli;
                    }
                    else
                    {
                        App.CurrentPage = App.CurrentPageEnum.Sposta;
                    }

                    break;
                case TypeActionFolder.Upload:
                    Title = "Carica";
                    App.CurrentPage = App.CurrentPageEnum.FolderPage;

                    break;
            }

            // Only the first item decides folderOrigin and folderMove. The other items are not
            // consulted.
            if (listFile != null && listFile.Count() > 0)
            {
                var item = listFile[0];
                if (item.IsFolder())
                {
                    // For a folder, its parent is its folderLevel minus the last segment. Example:
                    // "A/B/" splits into ["A","B",""], splitted[1] is "B", and removing the last 2
                    // characters leaves folderOrigin "A/", with folderMove "A/B/". A single-level
                    // "A/" gives folderOrigin "".
                    string[] splitted = item.folderLevel.Split('/');
                    folderOrigin = item.folderLevel.Substring(0, item.folderLevel.Length - (splitted[splitted.Length - 2] + "/").Length);
                    folderMove = item.folderLevel;
                }
                else
                {
                    // For a plain file, folderLevel already names its containing folder.
                    folderOrigin = item.folderLevel;
                }
            }

            // Navigate pages skip the initial load, so their list stays empty until something
            // fills it.
            if (typeAction != TypeActionFolder.Navigate)
            {
                GetFileList();
            }

            // If the items already sit directly in either of these two top-level folders, Sposta
            // starts disabled and shown in grey.
            if (folderOrigin == "SecureSync/" || folderOrigin == "SecureVault/")
            {
                Sposta.IsEnabled = false;
                Sposta.BackgroundColor = Color.FromHex("A7AAA9");
                Sposta.TextColor = Color.FromHex("DDDFE1");
            }

        }


        public void OnAnnulla(object sender, EventArgs e)
        {

            if (!imBusy)
            {
                CloseFolderPage();
            }

        }

        /// <summary>
        /// For each item, builds the destination as folderMove plus the item's name, adding a
        /// trailing "/" for folders. It queues one MoveElement per item and then asks the
        /// background service to run the queue.
        /// </summary>
        public async void OnSposta(object sender, EventArgs e)
        {
            bool processQueue = true;

            if (!imBusy)
            {
                imBusy = true;

                // The move and the queue call run off the UI thread. imBusy stays true until
                // CloseFolderPage or an error resets it, which blocks repeated taps on both buttons.
                await Task.Run(() =>
                {
                    try
                    {
                        // Upload mode has no list: nothing is moved and the page closes.
                        foreach (var item in _listFile ?? new List<SecureDrive.Model.FileList.File>())
                        {
                            // Runs when no destination was chosen yet. It falls back to the first
                            // path segment, so folderLevel "Docs/Work/" gives folderMove "Docs".
                            if (folderMove == "" && item.folderLevel.IndexOf("/") > 0)
                            {
                                folderMove = item.folderLevel.Substring(0, item.folderLevel.IndexOf("/"));
                            }
                            string folderDest = Path.Combine(folderMove, item.fileName);
                            if (item.IsFolder())
                            {
                                // A folder whose computed destination equals its key plus its name
                                // is already in place. The loop stops and ProcessQueue is skipped.
                                if (folderDest == item.key + item.fileName)
                                {
                                    processQueue = false;
                                    break;
                                }
                                folderDest += "/";
                            }

                            // Stops in the same way when the destination equals the current key.
                            // Moves queued for earlier items stay in the operation list, but the
                            // queue is not processed here. The page still closes.
                            if (item.key == folderDest)
                            {
                                processQueue = false;
                                break;
                            }


                            // The item's etag is passed along with the source and destination
                            // keys.
                            BLManager.Instance.OperationList.MoveElement(item.key, folderDest, item.etag);
                        }

                        if (processQueue)
                        {
                            DependencyService.Get<IBackgroundService>().ProcessQueue();
                        }

                        // Closing navigates, so it is posted to the main thread. imBusy stays true
                        // until CloseFolderPage clears it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CloseFolderPage();
                        });
                    }
                    catch (Exception ex)
                    {
                        // On failure the page stays open and imBusy is cleared so the user can try
                        // again. The exception text is shown only in debug mode.
                        string message = string.Empty;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            imBusy = false;
                            if (App.IsDebugMode)
                                message = "Errore: " + ex.Message;
                            else
                                message = "Si è verificato un errore durante il recupero delle folder";
                            DisplayAlert("Folder", message, "OK");
                        });
                    }
                });
            }


        }

        /// <summary>
        /// Attached to every FolderCell by LoadFolderViewItems. The cell's BindingContext is the
        /// folder that was tapped.
        /// </summary>
        async void Fc_Tapped(object sender, EventArgs e)
        {

            bool processQueue = true;
            if (!imBusy)
            {
                imBusy = true;

                SecureDrive.Model.FileList.File selectedItem = (sender as FolderCell)?.BindingContext as SecureDrive.Model.FileList.File;

                await Task.Run(() =>
                {
                    try
                    {
                        if (_typeACtion == TypeActionFolder.Move)
                        {
                            // Take(1) means only the first item drives navigation, however many
                            // are being moved.
                            foreach (var item in _listFile.Take(1))
                            {

                                string currentFolder = "";
                                // A tap on a new folder makes it the destination. Tapping the
                                // current destination again goes up one level: folderFile "A/B"
                                // gives currentFolder and folderMove "A". A name with no inner "/"
                                // stays as it is.
                                if (folderMove != selectedItem.folderFile)
                                {
                                    folderMove = selectedItem.folderFile;
                                    currentFolder = selectedItem.folderFile;
                                }
                                else
                                {
                                    if (selectedItem.folderFile.IndexOf("/") > 0)
                                    {
                                        currentFolder = selectedItem.folderFile.Substring(0, selectedItem.folderFile.LastIndexOf("/"));
                                    }
                                    else
                                    {
                                        currentFolder = selectedItem.folderFile;
                                    }
                                    folderMove = currentFolder;
                                }

                                // On Android a Navigate page is constructed but never pushed. On
                                // other platforms it is pushed from the main thread. In both cases
                                // this page's own list is reloaded just below.
                                if (Device.OS == TargetPlatform.Android)
                                {
                                    new FolderPage(item, TypeActionFolder.Navigate);
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() => Navigation.PushAsync(new FolderPage(item, TypeActionFolder.Navigate)));
                                }

                                // Reloads this page's list for the chosen folder, with a trailing
                                // slash added to match folder paths.
                                GetFileListFolder($"{currentFolder}/");


                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Disables Sposta when the destination is the items' current
                                    // folder. Example: folderOrigin "A/" and folderMove "A" match.
                                    if (folderOrigin == $"{folderMove}/")
                                    {
                                        Sposta.IsEnabled = false;
                                        Sposta.BackgroundColor = Color.FromHex("A7AAA9");
                                        Sposta.TextColor = Color.FromHex("DDDFE1");
                                    }
                                    else
                                    {
                                        Sposta.IsEnabled = true;
                                        Sposta.BackgroundColor = Color.FromHex("0059A1");
                                        Sposta.TextColor = Color.FromHex("FFFFFF");
                                    }
                                });
                            }
                        }

                        // Queues one upload per file, naming each by combining the tapped folder's
                        // key with the file name.
                        if (_typeACtion == TypeActionFolder.Upload && _filesData != null)
                        {
                            foreach (KeyValuePair<string, byte[]> file in _filesData)
                            {
                                var fileName = Path.Combine(selectedItem.key, file.Key);
                                BLManager.Instance.OperationList.UploadFile(fileName, file.Value);
                            }
                        }

                        // processQueue never becomes false in this handler, so the queue is
                        // processed on every successful tap.
                        if (processQueue)
                        {
                            DependencyService.Get<IBackgroundService>().ProcessQueue();
                        }

                        // Unlike OnSposta, a tap leaves the page open and only releases imBusy.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            imBusy = false;
                        });

                    }
                    catch (Exception ex)
                    {
                        string message = string.Empty;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            imBusy = false;
                            if (App.IsDebugMode)
                                message = "Errore: " + ex.Message;
                            else
                                message = "Si è verificato un errore durante il recupero delle folder";
                            DisplayAlert("Folder", message, "OK");
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Always returns to the root page and marks the file page as current with FromDetail cleared,
        /// whatever action opened this page.
        /// </summary>
        private void CloseFolderPage()
        {

            // PopToRootAsync is not awaited, so the flags below are reset while the pop animation
            // may still be running. DetailPage is unlocked here as well.
            imBusy = false;
            Navigation.PopToRootAsync();
            App.FromDetail = false;
            DetailPage.IsLocked = false;
            App.CurrentPage = App.CurrentPageEnum.FilePage;
        }

        #endregion

        #region Get Files

        /// <summary>
        /// Loads the folders shown at first open while a loading popup is visible. An error
        /// dismisses the popup and shows an alert.
        /// </summary>
        void GetFileList()
        {
            // Stays empty in upload mode. In move mode it becomes the first segment of the first
            // item's key.
            string startPath = string.Empty;
            LoadingPage lp = new LoadingPage("Caricamento folder in corso...");
            this.ShowPopup(lp);

            Task.Run(() =>
            {
                try
                {
                    lock (RootFiles)
                    {
                        FileListResult = BLManager.Instance.Files;

                        if (this._listFile != null)
                        {
                            // Example: key "Docs/Work/a.txt" gives startPath "Docs". Folders are
                            // kept when their key starts with it and their folderFile has fewer
                            // than three segments, so "Docs/Work" is kept and "Docs/Work/Old" is
                            // dropped. The result is ordered by key.
                            startPath = this._listFile.FirstOrDefault().key.Split('/').FirstOrDefault();
                            RootFiles = FileListResult.files_list
                                    .Where(file => file.IsFolder() && file.key.StartsWith(startPath) && file.folderFile != null && file.folderFile.Split('/').Length < 3)
                                    .OrderBy(file => file.key)
                                    .ToList();
                        }
                        else
                        {
                            // Upload mode lists every folder, ordered by key.
                            RootFiles = FileListResult.files_list
                                    .Where(file => file.IsFolder())
                                    .OrderBy(file => file.key)
                                    .ToList();
                        }
                    }

                    // The popup is dismissed and the empty-state label updated on the main thread
                    // before the cells are rebuilt.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(lp);
                        if (RootFiles.Count() == 0)
                        {
                            emptyList.IsVisible = true;
                        }
                        else
                        {
                            emptyList.IsVisible = false;
                        }

                        LoadFolderViewItems();
                    });
                }
                catch (Exception ex)
                {
                    string message = string.Empty;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(lp);
                        if (App.IsDebugMode)
                            message = "Errore: " + ex.Message;
                        else
                            message = "Si è verificato un errore durante il recupero delle folder";
                        DisplayAlert("Get File List", message, "OK");
                    });
                }
            });
        }

        /// <summary>
        /// Works like GetFileList but shows no popup, and in move mode it lists what FilterFolder
        /// returns for the given path.
        /// </summary>
        void GetFileListFolder(string folder)
        {
            Task.Run(() =>
            {
                try
                {
                    lock (RootFiles)
                    {
                        FileListResult = BLManager.Instance.Files;
                        if (this._listFile != null)
                        {
                            RootFiles = FileListResult.FilterFolder(folder);
                        }
                        else
                        {
                            RootFiles = FileListResult.files_list
                                .Where(file => file.IsFolder())
                                .OrderBy(file => file.key)
                                .ToList();
                        }
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        if (RootFiles.Count() == 0)
                        {
                            emptyList.IsVisible = true;
                        }
                        else
                        {
                            emptyList.IsVisible = false;
                        }

                        LoadFolderViewItems();
                    });
                }
                catch (Exception ex)
                {
                    string message = string.Empty;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (App.IsDebugMode)
                            message = "Errore: " + ex.Message;
                        else
                            message = "Si è verificato un errore durante il recupero delle folder";
                        DisplayAlert("Get File List", message, "OK");
                    });
                }
            });
        }

        /// <summary>
        /// Rebuilds the table section from RootFiles, one FolderCell per folder wired to Fc_Tapped.
        /// It is called only from main-thread callbacks because it changes the view.
        /// </summary>
        void LoadFolderViewItems()
        {
            listView.Clear();

            foreach (var file in RootFiles)
            {
                FolderCell fc = new FolderCell { BindingContext = file };
                fc.Tapped += Fc_Tapped;
                listView.Add(fc);
            }
        }

        #endregion
    }
}
