/*
 * Builds a confirmation popup for deleting either one path or a list of files, then runs the
 * deletion off the UI thread. Both public constructors share the private `constructor` helper that
 * builds the layout, and each attaches a different handler to the Delete button. Each handler is
 * guarded by `imBusy` and checks the network first. It then queues deletions through
 * `BLManager.Instance.OperationList`, asks the background service to `ProcessQueue`, and finally
 * returns to the main thread to clear the flag and dismiss the popup, or to show an alert on
 * failure.
 */
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SecureDrive
{
    public class DeletePage : ContentPage
    {
        /// <summary>
        /// Outer white box holding every control; its `SizeChanged` event drives the width of
        /// `NomeFileCartella`.
        /// </summary>
        StackLayout StrutturaPagina;
        public Button Annulla;
        public Button Delete;
        Label NomeFileCartella;
        public string Path { get; private set; }
        public List<SecureDrive.Model.FileList.File> ListFile { get; private set; }
        public string TestoHeader { get; private set; }
        public string TestoSubHeader { get; private set; }
        /// <summary>
        /// Set when a delete starts and cleared when it ends, fails or finds no network; while set,
        /// `OnAnnulla`, `OnDelete` and `OnDeleteFiles` ignore taps.
        /// </summary>
        bool imBusy;
        
        /// <summary>
        /// Must run before the `Delete.Clicked` subscriptions in the public constructors, because
        /// it is what creates `Delete`.
        /// </summary>
        void constructor(string fullpath, string testoHeader, string testoSubHeader)
        {
            Path = fullpath;
            TestoHeader = testoHeader;
            TestoSubHeader = testoSubHeader;
            this.Padding = new Thickness(20, 0, 20, 0);
            BackgroundColor = Color.FromRgba(28, 28, 28, 70);
            // The label shows only the text after the last '/', e.g. "docs/a/report.pdf" gives
            // "report.pdf". With the "" passed by the list constructor, or with a path ending in
            // '/', the label is empty.
            var splitList = fullpath.Split(new Char[] { '/' });
            NomeFileCartella = new Label
            { Text = splitList[splitList.Length - 1], BackgroundColor = Color.Transparent, Font = Font.SystemFontOfSize(15), HorizontalOptions = LayoutOptions.StartAndExpand, WidthRequest = 230, TranslationX = 10 };

            Annulla = new Button { WidthRequest = 125, Text = "Annulla", HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.White, BorderColor = Color.FromHex("E7E7E7"), BorderWidth = 1, BorderRadius = 0 };
            // `Annulla` is wired here for both modes, while `Delete` is left unwired so each
            // public constructor can choose its handler.
            Annulla.Clicked += OnAnnulla;


            Delete = new Button { WidthRequest = 125, Text = "Elimina", HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.White, BorderColor = Color.FromHex("E7E7E7"), BorderWidth = 1, BorderRadius = 0 };


            StrutturaPagina = new StackLayout { WidthRequest = 250, HeightRequest = 185, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Vertical, BackgroundColor = Color.White, Children =
            {
                    new Label { Text=testoHeader, BackgroundColor = Color.Transparent, HorizontalOptions=LayoutOptions.CenterAndExpand, Font=Font.SystemFontOfSize(25), WidthRequest = 230,TranslationX=10, TranslationY=5},
                    new Label { Text=testoSubHeader, BackgroundColor = Color.Transparent, HorizontalOptions=LayoutOptions.StartAndExpand, Font=Font.SystemFontOfSize(15), WidthRequest = 230,TranslationX=10, TranslationY=5},
                    new Label { HeightRequest = 10 },
                    NomeFileCartella,
                    new Label { HeightRequest = 10 },
                    new StackLayout{WidthRequest = 250, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal, Padding=new Thickness(0,0,0,0), Spacing = 0, Children={Annulla, Delete}},
                }};

            // Keeps the file-name label 20 narrower than the box, e.g. a 250-wide box gives a
            // 230-wide label.
            StrutturaPagina.SizeChanged += OnStackSizeChanged;
            Content = StrutturaPagina; 
        }
        
        /// <summary>
        /// Single-path mode: `Delete` triggers `OnDelete`, which uses `Path`. `Path` is also set
        /// again inside `constructor`.
        /// </summary>
        public DeletePage(string fullpath, string testoHeader, string testoSubHeader)
        {
            Path = fullpath;
            constructor(fullpath, testoHeader, testoSubHeader);
            Delete.Clicked += OnDelete;
        }
        /// <summary>
        /// List mode: `Delete` triggers `OnDeleteFiles`, which uses `ListFile`, and `Path` stays
        /// "".
        /// </summary>
        public DeletePage(List<SecureDrive.Model.FileList.File> listFile, string testoHeader, string testoSubHeader)
        {
            ListFile = listFile;
            constructor("", testoHeader, testoSubHeader);
            Delete.Clicked += OnDeleteFiles;
        }
        
        void OnStackSizeChanged(object sender, EventArgs args)
        {
            var width = StrutturaPagina.Width;
            NomeFileCartella.WidthRequest = width - 20;
        }

        public void OnAnnulla(object sender, EventArgs e)
        {
            if (!imBusy)
            {
                this.DismissPopup(this);
            }
        }

        public async void OnDelete(object sender, EventArgs e)
        {
            if (!imBusy)
            {
                imBusy = true;
                var connmgr = DependencyService.Get<IConnectionManager>();
                // Checked on the UI thread before anything is queued; `imBusy` is reset so the
                // user can tap again once connected.
                if (!connmgr.DetectNetwork())
                {
                    DependencyService.Get<IAlert>().ShowAlert("Errore", "Connessione non disponibile", "OK");
                    imBusy = false;
                    return;
                }
                // The deletion runs on a worker thread, and every UI change goes back through
                // `Device.BeginInvokeOnMainThread`.
                await Task.Run(() =>
                {
                    try
                    {
                        // The element is queued first, and then the background service is asked to
                        // process the queue.
                        BLManager.Instance.OperationList.DeleteElement(Path);

                        DependencyService.Get<IBackgroundService>().ProcessQueue();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            imBusy = false;
                            this.DismissPopup(this);
                            // When `App.FromDetail` is true, a "CloseDetail" message is sent with
                            // the sender string "DeletePage". The flag is reset after every
                            // successful delete.
                            if (App.FromDetail)
                            {
                                MessagingCenter.Send<string>("DeletePage", "CloseDetail");
                            }
                            App.FromDetail = false;

                        });
                    }
                    catch (Exception ex)
                    {
                        // On failure the popup stays open and `imBusy` is cleared, so the user can
                        // retry or tap `Annulla`.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            imBusy = false;
                            string message = string.Empty;

                            // Debug mode shows the exception's own message; otherwise a fixed text
                            // is shown.
                            if (App.IsDebugMode)
                            {
                                message = "Errore: " + ex.Message;
                            }
                            else
                            {
                                message = "Si è verificato un errore durante la cancellazione";
                            }

                            DependencyService.Get<IAlert>().ShowAlert("Delete", message, "OK");
                        });
                    }
                });
            }
        }
		/// <summary>
		/// Same flow as `OnDelete`, but over `ListFile` and without the `App.FromDetail` handling.
		/// </summary>
		public async void OnDeleteFiles(object sender, EventArgs e)
		{
            if (!imBusy)
            {
                imBusy = true;
                var connmgr = DependencyService.Get<IConnectionManager>();
                if (!connmgr.DetectNetwork())
                {
                    DependencyService.Get<IAlert>().ShowAlert("Errore", "Connessione non disponibile", "OK");
                    imBusy = false;
                    return;
                }
                await Task.Run(() =>
                {
                    try
                    {
                        // Each item's `key` is queued in list order. If one call throws, the loop
                        // stops: earlier items stay queued, `ProcessQueue` is not called, and the
                        // catch shows the alert. An empty list queues nothing but still processes
                        // the queue and dismisses the popup, while a null list throws inside the
                        // try and reaches the alert.
                        foreach ( var item in ListFile)
                        {
                            BLManager.Instance.OperationList.DeleteElement(item.key);
                        }

                        

                        DependencyService.Get<IBackgroundService>().ProcessQueue();

                        // Unlike `OnDelete`, no "CloseDetail" message is sent on success.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            imBusy = false;
                            this.DismissPopup(this);
                            
                        });
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            imBusy = false;
                            string message = string.Empty;

                            if (App.IsDebugMode)
                            {
                                message = "Errore: " + ex.Message;
                            }
                            else
                            {
                                message = "Si è verificato un errore durante la cancellazione";
                            }

                            DependencyService.Get<IAlert>().ShowAlert("Delete", message, "OK");
                        });
                    }
                });
            }
            
        }


        
    }
}
