/*
 * A detail page for one shared file: it shows the share's state as an icon and a text, the number
 * of views, and two actions that renew or delete the public share. Both actions, whether from a
 * button or from a tap on its label, run through OnTapped, which tells them apart by the sender.
 * Each action shows a loading popup, blocks the back button and calls the business layer on a
 * background task. It then returns to the main thread to close the popup, leave the page and send
 * a MessagingCenter message, or to show an error alert.
 */
using System;
using System.Threading.Tasks;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using SecureDrive.Model.Enum;
using SecureDrive.Model.PublicShareEntity;
using Xamarin.Forms;

namespace SecureDrive
{
    public class SharingPageDetail : ContentPage
    {

        StackLayout Struttura;
        StackLayout ButtonFooter;
        StackLayout ButtonsSharing;
        StackLayout DetailSharing;
        Button RenewSharing;
        Label RenewLabel;
        Button DeleteSharing;
        Label DeleteLabel;
        Label Views;
        Image imageSharing;
        Label statusSharing;

        /// <summary>
        /// Static, so it is shared by every instance of the page; this page only ever resets it to
        /// false, in the finally blocks of both actions.
        /// </summary>
        public static bool IsLocked = false;

        /// <summary>
        /// The file whose share is shown; SharingStatus, download_count, sharedId and key are read
        /// from it.
        /// </summary>
        private Model.FileList.File file { get; set; }

        readonly IFileCellDelegate cellDelegate;

        public SharingPageDetail(Model.FileList.File item, IFileCellDelegate fileCelldelegate)
        {
            file = item;
            cellDelegate = fileCelldelegate;
            Title = "Dettaglio condivisione";

            //BUTTONS
            RenewSharing = new Button { Image = "rinnovacond.png", BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand};
            // The image button and the tap on its label both end up in OnTapped, which compares
            // the sender with this field.
            RenewSharing.Clicked += OnTapped;

            // On iOS the image buttons get a fixed 50 by 50 size; on other platforms they only
            // fill and expand.
            if (Device.OS == TargetPlatform.iOS)
            {
                RenewSharing.WidthRequest = 50;
                RenewSharing.HeightRequest = 50;
            }

            DeleteSharing = new Button { Image = "annullacond.png", BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand};
            DeleteSharing.Clicked += OnTapped;

            if (Device.OS == TargetPlatform.iOS)
            {
                DeleteSharing.WidthRequest = 50;
                DeleteSharing.HeightRequest = 50;
            }

            RenewLabel = new Label { Text = "Rinnova condivisione" };

            DeleteLabel = new Label { Text = "Elimina condivisione" };


            // The status text and icon are filled from file.SharingStatus below; the two stay
            // empty if none of the three statuses matches.
            statusSharing = new Label();
            imageSharing = new Image { HorizontalOptions = LayoutOptions.StartAndExpand };
            // These are three separate ifs, but SharingStatus holds one value, so at most one
            // branch runs. Only DELETED hides the renew action; delete stays visible for every
            // status.
            if (file.SharingStatus == FileSharingStatusEnum.DELETED)
            {
                statusSharing.Text = "File eliminato dal momento della condivisione";
                RenewSharing.IsVisible = false;
                RenewLabel.IsVisible = false;
                imageSharing.Source = ImageSource.FromFile("eliminato.png");
            } if (file.SharingStatus == FileSharingStatusEnum.EXPIRED) {
                statusSharing.Text = "Condivisione scaduta (o annullata)";
                imageSharing.Source = ImageSource.FromFile("cond_scaduta.png");
            } if (file.SharingStatus == FileSharingStatusEnum.MODIFIED)
            {
                statusSharing.Text = "File modificato dal momento della condivisione";
                imageSharing.Source = ImageSource.FromFile("modificato.png");
            }

            // The size is set after the branches, so it applies whatever icon was picked, or none.
            imageSharing.WidthRequest = 80;
            imageSharing.HeightRequest = 80;


            // The top block stacks the status icon, with 40 units of padding above and below it,
            // over the status text.
            DetailSharing = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    new StackLayout {
                        Padding = new Thickness(0, 40, 0, 40),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            imageSharing
                        }
                    },
                    new StackLayout {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            statusSharing
                        }
                    }
                }
            };


            // Each row pairs an image button with a label; the label's stack gets its own tap
            // recognizer, so the text is clickable too.
            ButtonsSharing = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    //Rinnova
                    new StackLayout {
                        HorizontalOptions = LayoutOptions.Start,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            RenewSharing, new StackLayout {
                                VerticalOptions = LayoutOptions.Center,
                                Orientation = StackOrientation.Vertical,
                                Children = {
                                    RenewLabel
                                },
                                GestureRecognizers =
                                {
                                    new TapGestureRecognizer {
                                        // The tap calls OnTapped directly with RenewSharing as
                                        // sender and null EventArgs; OnTapped never reads the
                                        // EventArgs.
                                        Command = new Command(() =>
                                        {
                                            OnTapped(RenewSharing, null);
                                        })
                                    }
                                }
                            }
                        }
                    },
                    //Elimina
                    new StackLayout {
                        HorizontalOptions = LayoutOptions.Start,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            DeleteSharing, new StackLayout {
                                VerticalOptions = LayoutOptions.Center,
                                Orientation = StackOrientation.Vertical,
                                Children = {
                                    DeleteLabel
                                },
                                GestureRecognizers =
                                {
                                    new TapGestureRecognizer {
                                        Command = new Command(() =>
                                        {
                                            OnTapped(DeleteSharing, null);
                                        })
                                    }
                                }
                            }
                        }
                    },
                }
            };

            // EndAndExpand pushes the action rows toward the bottom, above the footer.
            var ButtonsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    ButtonsSharing
                }
            };

            //FOOTER
            Views = new Label { Text = file.download_count.ToString() + " visualizzazioni" };

            // The views text is download_count followed by " visualizzazioni", so a count of 3
            // shows "3 visualizzazioni".
            var DetailLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = {
                    Views
                }
            };

            // The footer puts the views icon left of the count text, centred in a grey bar 35
            // units high.
            Image view = new Image { Source = "visual.png" };

            ButtonFooter = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    view, DetailLayout
                }
            };


            //new footer

            var FooterLayout = new StackLayout
            {
                HeightRequest = 35,
                BackgroundColor = Color.FromHex("E8E8E8"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    ButtonFooter
                }
            };


            //StackLayout Struttura
            Struttura = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    DetailSharing,
                    ButtonsLayout,
                    FooterLayout
                }
            };


            // The whole layout is wrapped in a ScrollView, so it can still be reached when it is
            // taller than the screen.
            ScrollView scroll = new ScrollView { Content = Struttura };

            Content = scroll;
        }

        /// <summary>
        /// Handles both actions. The branch is chosen by reference equality of sender with
        /// DeleteSharing or RenewSharing; any other sender does nothing. The method returns at
        /// once, and the work goes on in a Task.Run.
        /// </summary>
        public void OnTapped(object sender, EventArgs e)
        {

            if (sender == DeleteSharing)
            {
                var LoadDeleteSharing = new LoadingPage("Eliminazione condivisione in corso...");
                this.ShowPopup(LoadDeleteSharing);

                // The back button is blocked while the request runs and is unblocked in the
                // finally block.
                App.EnableBackButton = false;

                Task.Run(() =>
                {
                    try
                    {
                        // Looks up the public share by the file's sharedId, then deletes it by the
                        // id the lookup returns. A failed lookup or a null Data throws and ends in
                        // the catch.
                        var publicShare = BLManager.Instance.GetPublicShareFile(file.sharedId);

                        // .Result blocks the background thread until the delete finishes; a false
                        // value is turned into an exception so it reaches the same error path.
                        if (BLManager.Instance.DeletePublicShare(publicShare.Data.id).Result.Value)
                        {
                            // Closing the popup, navigating and sending the message touch the UI,
                            // so they are marshalled to the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                this.DismissPopup(LoadDeleteSharing);
                                // PopAsync is not awaited, so the message below goes out right
                                // after navigation starts.
                                this.Navigation.PopAsync();

                                // Subscribers to "CancelSharing" receive this page as sender.
                                MessagingCenter.Send(this, "CancelSharing");
                            });
                        }
                        else
                        {
                            throw new Exception("DeletePublicShare result = false");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message is assigned inside the main-thread lambda; with debug mode
                        // on, the alert shows the raw exception text, otherwise a fixed Italian
                        // message.
                        string message = string.Empty;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DismissPopup(LoadDeleteSharing);

                            if (App.IsDebugMode)
                            {
                                message = "Errore: " + ex.Message;
                            }
                            else
                            {
                                message = "Si è verificato un errore durante l'eliminazione della condivisione";
                            }

                            DisplayAlert("Eliminazione", message, "OK");

                        });
                    }
                    finally
                    {
                        // This runs on the background thread as soon as the main-thread work is
                        // queued, so the back button can be unblocked before the popup is actually
                        // dismissed.
                        App.EnableBackButton = true;
                        IsLocked = false;
                    }
                });
                // Ends the delete path; the background task keeps running after the method
                // returns.
                return;
            }

            // Renew follows the same order as delete: popup, back button blocked, lookup by
            // sharedId, then an update in place of a delete.
            if (sender == RenewSharing)
            {
                var LoadRenewSharing = new LoadingPage("Rinnovo condivisione in corso...");
                this.ShowPopup(LoadRenewSharing);

                App.EnableBackButton = false;

                Task.Run(() =>
                {
                    try
                    {
                        var publicShare = BLManager.Instance.GetPublicShareFile(file.sharedId);
                        // The update sends the fixed duration 3600, a null shared_enc_dek and the
                        // file's key as pathname.
                        var RenewShare = new UpdatePublicShareParams();

                        RenewShare.duration = 3600;
                        RenewShare.shared_enc_dek = null;
                        RenewShare.pathname = file.key;


                        // As with delete, .Result blocks and a false result is thrown so that the
                        // catch shows the alert.
                        if (BLManager.Instance.UpdatePublicShare(publicShare.Data.id, RenewShare).Result.Value)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.DismissPopup(LoadRenewSharing);

                                this.Navigation.PopAsync();

                                // Subscribers to "RenewSharing" receive this page as sender once
                                // the update has succeeded.
                                MessagingCenter.Send(this, "RenewSharing");
                            });
                        }
                        else
                        {
                            // The exception text appears in the alert only in debug mode.
                            throw new Exception("Renew Sharing result = false");
                        }

                    }
                    catch (Exception ex)
                    {
                        string message = string.Empty;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DismissPopup(LoadRenewSharing);

                            if (App.IsDebugMode)
                            {
                                message = "Errore: " + ex.Message;
                            }
                            else
                            {
                                message = "Errore durante rinnovo della condivisione";
                            }

                            DisplayAlert("Rinnova", message, "OK");
                        });
                    }
                    finally
                    {
                        // Runs whether the update succeeded or failed, and also resets the shared
                        // IsLocked flag.
                        App.EnableBackButton = true;
                        IsLocked = false;
                    }
                });
            }
        }
    }
}
