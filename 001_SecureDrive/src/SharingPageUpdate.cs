/*
 * Shows and edits the public link share of one file. The page offers the file name, a password
 * field for files under the secure folder, a time and date for a new expiry, an update button,
 * copy-link and cancel actions, and a footer with the view count. The constructor builds the whole
 * layout, then loads the share record on a background task and shows its expiry through setInfo on
 * the main thread. Each action shows a LoadingPage popup, turns off App.EnableBackButton, calls
 * BLManager on a worker task and posts its UI changes back with Device.BeginInvokeOnMainThread.
 * The shareID field is shared by all three actions: whichever one finds it empty fetches it and
 * fills it in for the others.
 */
using System;
using System.Threading.Tasks;
using SecureDrive.BL.Interfaces;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using SecureDrive.Model;
using Xamarin.Forms;

namespace SecureDrive
{
    /// <summary>
    /// The page is built entirely in code. The file and the flag that hides the edit controls are
    /// fixed when it is constructed.
    /// </summary>
    public class SharingPageUpdate : ContentPage
    {
        Xamarin.Forms.Image logoShare;

        Label textShare;

        Label sharedLabel;

        StackLayout shareLayout;

        Label copyLinkLabel;

        Label cancelSharingLabel;

        Entry password;

        Switch viewPassword;

        Label textViewPassword;

        StackLayout viewPasswordLayout;

        Label condividiFinoAlle;

        TimePicker oraCondivisione;

        Label delgiorno;

        DatePicker giornoCondivisione;

        StackLayout sharingUntilLayout;

        StackLayout CopyLink;

        Label Views;

        /// <summary>
        /// The file whose share is shown. Its key is the full path and is sent as pathname on
        /// update, and its sharedId is what GetPublicShareFile looks up.
        /// </summary>
        Model.FileList.File file { get; set; }

        /// <summary>
        /// True when the first path segment of the file key equals App.FolderSecure. It makes the
        /// password field visible and, in OnUpdateSharing, mandatory.
        /// </summary>
        bool isTopSecret;

        /// <summary>
        /// When true, the constructor hides the password block, the expiry pickers and the update
        /// button, leaving the share info, the copy and cancel actions and the footer.
        /// </summary>
        public bool HideUpdateSection { get; private set; }

        string fileName = "";

        Button updateSharing;

        Button copyLinkSharing;

        Button cancelsSharing;

        StackLayout buttonsSharing;

        StackLayout Struttura;

        StackLayout ButtonFooter;

        StackLayout passwordLayout;

        StackLayout updateButtonLayout;

        string completePathFileName;

        /// <summary>
        /// Id of the public share, used to build the link and to update or delete the share. It
        /// stays empty until the background load or one of the handlers fills it in.
        /// </summary>
        string shareID = "";

        bool expired;

        /// <summary>
        /// Expiry in seconds since the Unix epoch, UTC, as read by setInfo. It keeps its default of
        /// zero when the load fails, and zero hides the expiry label.
        /// </summary>
        long expires_on;

        string shared_enc_dek;

        public SharingPageUpdate(SecureDrive.Model.FileList.File item, bool hideUIUpdate = false, string sharedEncDek = null)
        {
            file = item;

            shared_enc_dek = sharedEncDek;

            completePathFileName = item.key;

            this.HideUpdateSection = hideUIUpdate;

            // The key is split on '/': "a/b/report.pdf" gives fileName "report.pdf" and first
            // segment "a". A key with no '/' gives one element, so both are the whole key.
            string[] split = item.key.Split('/');

            fileName = split[split.Length - 1];

            // Only the top-level folder is compared, so any file nested at any depth below
            // App.FolderSecure counts as top secret.
            if (split[0] == App.FolderSecure)
            {
                isTopSecret = true;
            }

            logoShare = new Xamarin.Forms.Image
            {
                Source = Xamarin.Forms.ImageSource.FromFile("condividiconlink.png"),
                VerticalOptions = LayoutOptions.Center
            };

            textShare = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex("0059A1")
            };

            // OnPlatform takes the iOS, Android and Windows Phone values in that order, so this
            // label is Micro on iOS, Small on Android and Medium on Windows Phone. The same
            // pattern sizes the other labels.
            textShare.FontSize = Device.OnPlatform(Device.GetNamedSize(NamedSize.Micro, textShare),
                Device.GetNamedSize(NamedSize.Small, textShare), Device.GetNamedSize(NamedSize.Medium, textShare));

            Title = "Modifica condivisione";

            textShare.Text = fileName;

            shareLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(7, 0, 0, 0),
                Children = {
                    logoShare,
                    textShare
                }
            };

            password = new Entry
            {
                Placeholder = "Configura la password di accesso",
                IsPassword = true,
                VerticalOptions = LayoutOptions.Center,
                Text = string.Empty
            };

            viewPassword = new Switch
            {
                VerticalOptions = LayoutOptions.Center
            };

            // The switch only changes how the entry displays its text, through switcher_Toggled.
            // It never alters the text itself.
            viewPassword.Toggled += switcher_Toggled;

            textViewPassword = new Label { Text = "Mostra password" };

            passwordLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    password
                }
            };

            viewPasswordLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 0, 0, 0),
                Children =
                {
                    passwordLayout,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            viewPassword,
                            textViewPassword
                        }
                    }
                }
            };

            // The entry and the block holding it plus the show-password switch share the same
            // visibility rule. The rule is applied again after errors in the handlers.
            password.IsVisible = isTopSecret && !HideUpdateSection;

            viewPasswordLayout.IsVisible = isTopSecret && !HideUpdateSection;

            condividiFinoAlle = new Label();

            condividiFinoAlle.FontSize = Device.OnPlatform(Device.GetNamedSize(NamedSize.Micro, condividiFinoAlle),
                Device.GetNamedSize(NamedSize.Small, condividiFinoAlle), Device.GetNamedSize(NamedSize.Medium, condividiFinoAlle));

            condividiFinoAlle.Text = "Condividi fino alle ";

            condividiFinoAlle.VerticalOptions = LayoutOptions.Center;

            oraCondivisione = new TimePicker
            { VerticalOptions = LayoutOptions.Center };

            // The hour is taken from one hour ahead and the minutes and seconds from now. At
            // 14:20:05 the picker shows 15:20:05, while at 23:40 the hour wraps and the picker
            // shows 00:40.
            oraCondivisione.Time = new TimeSpan(DateTime.Now.AddHours(1).Hour, DateTime.Now.Minute, DateTime.Now.Second);

            delgiorno = new Label();

            delgiorno.FontSize = Device.OnPlatform(Device.GetNamedSize(NamedSize.Micro, delgiorno),
                Device.GetNamedSize(NamedSize.Small, delgiorno), Device.GetNamedSize(NamedSize.Medium, delgiorno));
            delgiorno.Text = " del ";
            delgiorno.VerticalOptions = LayoutOptions.Center;

            // The date picker cannot go before today, and starts on the day one hour ahead, so the
            // default time after 23:00 falls tomorrow. Times earlier today are caught by the
            // one-minute check instead.
            giornoCondivisione = new DatePicker
            {
                MinimumDate = DateTime.Today,
                Format = "dd/MM/yyyy",
                Date = DateTime.Now.AddHours(1).Date
            };

            // The whole "share until" row is hidden with the update section, because only
            // OnUpdateSharing reads these pickers.
            sharingUntilLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(10, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                IsVisible = !HideUpdateSection,
                Children = {
                    condividiFinoAlle,
                    oraCondivisione,
                    delgiorno,
                    giornoCondivisione
                }
            };

            updateSharing = new Button
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex("0059A1"),
                TextColor = Color.White,
                BorderRadius = 0
                
        };
            updateSharing.Text = " Aggiorna ";
            updateSharing.Clicked += OnUpdateSharing;

            updateButtonLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                IsVisible = !HideUpdateSection,
                Padding = new Thickness(0, 0, 10, 0),
                Children = { updateSharing }
            };

            copyLinkSharing = new Button();
            copyLinkSharing.Image = "copylink.png";
            copyLinkSharing.BackgroundColor = Color.Transparent;
            copyLinkSharing.HorizontalOptions = LayoutOptions.Start;

            copyLinkSharing.Clicked += OnCopyLinkSharing;

            // The image buttons get a fixed 50 by 50 size on iOS only. Other platforms size them
            // from their image.
            if (Device.OS == TargetPlatform.iOS)
            {
                copyLinkSharing.WidthRequest = 50;
                copyLinkSharing.HeightRequest = 50;
            }

            copyLinkLabel = new Label();
            copyLinkLabel.Text = "Copia link condivisione";
            copyLinkLabel.HorizontalOptions = LayoutOptions.Start;
            copyLinkLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

            CopyLink = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    copyLinkSharing,
                    copyLinkLabel
                }
            };

            /* Set copyLink label Event */
            copyLinkLabel.GestureRecognizers.Add(
                 new TapGestureRecognizer
                 {
                     Command = new Xamarin.Forms.Command(() =>
                     {
                         // Tapping the label runs the same handler as the button, passing the
                         // button as sender and null event args. Neither handler reads them.
                         OnCopyLinkSharing(copyLinkSharing, null);
                     })
                 }
             );

            cancelsSharing = new Button();
            cancelsSharing.Image = "annullacond.png";
            cancelsSharing.BackgroundColor = Color.Transparent;
            cancelsSharing.HorizontalOptions = LayoutOptions.Start;

            cancelsSharing.Clicked += OnCancelsSharing;

            if (Device.OS == TargetPlatform.iOS)
            {
                cancelsSharing.WidthRequest = 50;
                cancelsSharing.HeightRequest = 50;
            }

            cancelSharingLabel = new Label();
            cancelSharingLabel.Text = "Annulla condivisione";
            cancelSharingLabel.HorizontalOptions = LayoutOptions.Start;
            cancelSharingLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

            var cancelSharingLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    cancelsSharing,
                    cancelSharingLabel
                }
            };

            /* Set cancelSharing label Event */
            cancelSharingLabel.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Xamarin.Forms.Command(() =>
                    {
                        // As with the copy label, a tap on the text runs the button's handler, so
                        // both start the same cancel flow.
                        OnCancelsSharing(cancelsSharing, null);
                    })
                }
            );

            buttonsSharing = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    CopyLink,
                    cancelSharingLayout
                }

            };

            StackLayout stackButtonLayout = new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal,  Children = { buttonsSharing } };

            // The count comes from the file object passed in and is not updated by the background
            // load of the share.
            Views = new Label
            {
                Text = file.download_count + " visualizzazioni"
            };

            StackLayout warningPublicShareLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = {
                    Views
                }
            };

            var imgWarningPublicShare = new Xamarin.Forms.Image { Source = "visual.png" };

            var warningLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    imgWarningPublicShare,
                    warningPublicShareLayout
                }
            };

            ButtonFooter = new StackLayout
            {
                HeightRequest = 35,
                BackgroundColor = Color.FromHex("E8E8E8"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    warningLayout
                }
            };

            sharedLabel = new Label
            {
                TranslationX = 10
            };

            sharedLabel.FontSize = Device.OnPlatform(Device.GetNamedSize(NamedSize.Micro, sharedLabel),
                Device.GetNamedSize(NamedSize.Small, sharedLabel), Device.GetNamedSize(NamedSize.Medium, sharedLabel));

            // Children stack top to bottom in this order. sharedLabel stays empty until setInfo or
            // a successful update sets its text.
            Struttura = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { shareLayout, viewPasswordLayout, sharedLabel, sharingUntilLayout, updateButtonLayout, stackButtonLayout, ButtonFooter }
            };

            var sc = new ScrollView
            {
                Content = Struttura
            };

            // The share record is loaded off the UI thread. The fields written here are read later
            // by setInfo and by the three action handlers.
            Task.Run(() =>
            {
                try
                {
                    var result = BLManager.Instance.GetPublicShareFile(file.sharedId);

                    // When the result reports failure, no exception is raised. The fields keep
                    // their defaults: expires_on stays 0 and shareID stays empty, so the handlers
                    // fetch the id again.
                    if (result.Result.Value)
                    {
                        expired = result.Data.expired;

                        expires_on = result.Data.expires_on;

                        shareID = result.Data.id;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // setInfo changes labels, so it is queued on the main thread even when the
                        // load failed, and then it hides sharedLabel.
                        setInfo();
                    });
                }
                catch (Exception ex)
                {
                    string message = string.Empty;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // In debug mode the exception text is shown. Otherwise a fixed message is
                        // shown under the title "Rinnova".
                        if (App.IsDebugMode)
                        {
                            message = "Errore: " + ex.Message;
                        }
                        else
                        {
                            message = "Errore durante caricamento sharing";
                        }

                        this.DisplayAlert("Rinnova", message, "OK");
                    });
                }
            });

            this.Content = sc;
        }


        void switcher_Toggled(object sender, ToggledEventArgs e)
        {
            // With the switch on, IsPassword becomes false and the typed text is visible. Turning
            // it off masks the text again.
            password.IsPassword = !e.Value;
        }


        public void OnUpdateSharing(object sender, EventArgs e)
        {
            // This check applies only to top-secret files. A password made only of spaces counts
            // as missing, because the text is trimmed before its length is tested.
            if (isTopSecret && (password.Text.Trim().Length == 0))
            {
                this.DisplayAlert("Errore", "Password non inserita", "OK");
                return;
            }


            // The expiry is built from the picker's day plus the picker's time, in local time, and
            // must be at least one minute ahead. At 14:20:00, a choice of today 14:20:30 is
            // rejected, while 14:21:00 passes.
            if (new DateTime(giornoCondivisione.Date.Year, giornoCondivisione.Date.Month, giornoCondivisione.Date.Day, oraCondivisione.Time.Hours, oraCondivisione.Time.Minutes, oraCondivisione.Time.Seconds) < DateTime.Now.AddMinutes(1))
            {
                this.DisplayAlert("Errore", "La condivisione deve durare almeno 1 minuto", "OK");

                return;
            }

            // The checks run in order: password, then expiry, then network. The popup and
            // back-button lock below are only reached when all three pass.
            if (!DependencyService.Get<IConnectionManager>().DetectNetwork())
            {
                this.DisplayAlert("Errore", "Connessione non disponibile", "OK");
                return;
            }

            LoadingPage LoadDownload = new LoadingPage("Estensione dello sharing in corso ...");

            this.ShowPopup(LoadDownload);

            // The back button stays off while the worker runs. The finally block turns it on again
            // on every path.
            App.EnableBackButton = false;

            Task.Run(() =>
            {
                try
                {
                    // The span is now minus the expiry, so it is negative for a future time. At
                    // 14:20:00 with an expiry of 15:20:00, the span is -3600 s and durata becomes
                    // 3600.
                    TimeSpan span = DateTime.Now.Subtract(new DateTime(giornoCondivisione.Date.Year, giornoCondivisione.Date.Month, giornoCondivisione.Date.Day, oraCondivisione.Time.Hours, oraCondivisione.Time.Minutes, oraCondivisione.Time.Seconds));

                    // Convert.ToInt64 rounds the fractional seconds to the nearest whole number
                    // instead of truncating.
                    long durata = Convert.ToInt64(span.TotalSeconds * -1);

                    // The password is sent as typed. For a file that is not top secret, this is
                    // normally the empty string the entry starts with.
                    var updatePublicShareParams = new Model.PublicShareEntity.UpdatePublicShareParams
                    {
                        duration = durata,
                        pathname = file.key,
                        sharing_password = password.Text
                    };

                    // As in OnCopyLinkSharing, the share id is fetched here when the initial load
                    // has not filled it in yet or failed.
                    if (String.IsNullOrWhiteSpace(this.shareID))
                    {
                        var resultPublicShare = BLManager.Instance.GetPublicShareFile(file.sharedId);

                        if (!resultPublicShare.Result.Value)
                        {
                            throw new Exception("GetShareID error");
                        }

                        this.shareID = resultPublicShare.Data.id;
                    }

                    // The update is sent as a duration counted from the moment durata was
                    // computed, not as an absolute time.
                    var resultUpdateSharing = BLManager.Instance.UpdatePublicShare(this.shareID, updatePublicShareParams);

                    // A result that reports failure shows the service's own message and does not
                    // go through the catch block, so the password visibility is not reset on this
                    // path.
                    if (!resultUpdateSharing.Result.Value)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DismissPopup(LoadDownload);
                            this.DisplayAlert("Sharing", resultUpdateSharing.Message, "OK");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DismissPopup(LoadDownload);
                            // On success the label is rebuilt from the picker values instead of
                            // reloading the share. TimeSpan's hh pattern gives hours 00 to 23, so
                            // 15:20 shows as "15:20".
                            sharedLabel.Text = "Il file è condiviso fino alle ore " + oraCondivisione.Time.ToString(@"hh\:mm") + " del " + giornoCondivisione.Date.ToString("dd/MM/yyyy");
                            sharedLabel.LineBreakMode = LineBreakMode.WordWrap;
                        });
                    }
                }
                catch (Exception ex)
                {
                    string message = string.Empty;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(LoadDownload);

                        if (App.IsDebugMode)
                        {
                            message = "Errore: " + ex.Message;
                        }
                        else
                        {
                            message = "Errore nell'aggiornamento della condivisione, riprova più tardi \n" + ex.Message;
                        }

                        this.DisplayAlert("Sharing", message, "OK");

                        App.EnableBackButton = true;

                        // The visibility of the password entry is set again by the same rule used
                        // in the constructor.
                        password.IsVisible = isTopSecret && !HideUpdateSection;
                    });
                }
                finally
                {
                    // This finally block runs on the worker thread right after the main-thread
                    // callbacks are queued, so it can run before they do. It also clears
                    // SharingPageDetail.IsLocked.
                    App.EnableBackButton = true;
                    SharingPageDetail.IsLocked = false;
                }
            });

        }


        public void OnCopyLinkSharing(object sender, EventArgs e)
        {
            // Unlike update and cancel, copying makes no network check. A missing id is fetched
            // below, and a failure of that call ends in the catch block.
            LoadingPage LoadDownload = new LoadingPage("Recupero e copia link in corso...");
            this.ShowPopup(LoadDownload);

            App.EnableBackButton = false;

            Task.Run(() =>
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(this.shareID))
                    {
                        IBLResult<SecureDrive.Model.PublicShareEntity.PublicShareFile> resultPublicShare = BLManager.Instance.GetPublicShareFile(file.sharedId);

                        if (resultPublicShare.Result.Value)
                        {
                            this.shareID = resultPublicShare.Data.id;
                        }
                        else
                        {
                            throw new Exception("GetShareID error");
                        }
                    }

                    // The link is the service base URL plus a fixed public path and the share id.
                    // An id "abc" gives BaseURL + "app/#/public/abc".
                    string shareLink = BLManager.Instance.BaseURL + "app/#/public/" + this.shareID;

                    // Copying goes through the platform's IClipboard service. Its boolean result
                    // picks the success or retry alert, and neither path throws.
                    if (DependencyService.Get<IClipboard>().CopyToClipboard(shareLink))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DisplayAlert("Copia Link", "Link copiato correttamente.", "OK");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DisplayAlert("Copia Link", "C'è stato un problema nella copia del link. Riprovare.", "OK");
                        });
                    }

                    // The popup is dismissed in a separate callback, queued after the alert
                    // callback from the branch above.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(LoadDownload);
                    });
                }
                catch (Exception ex)
                {
                    string message = string.Empty;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(LoadDownload);

                        if (App.IsDebugMode)
                        {
                            message = "Errore: " + ex.Message;
                        }
                        else
                        {
                            message = "Errore nel recupero del link, riprova più tardi \n" + ex.Message;
                        }

                        this.DisplayAlert("Sharing", message, "OK");

                        App.EnableBackButton = true;

                        password.IsVisible = isTopSecret && !HideUpdateSection;
                    });
                }
                finally
                {
                    App.EnableBackButton = true;
                    SharingPageDetail.IsLocked = false;
                }
            });
        }

        public void OnCancelsSharing(object sender, EventArgs e)
        {
            // Cancelling requires a connection. Without one, the method returns before any popup
            // is shown or the back button is disabled.
            if (!DependencyService.Get<IConnectionManager>().DetectNetwork())
            {
                this.DisplayAlert("Errore", "Connessione non disponibile", "OK");

                return;
            }

            LoadingPage LoadDownload = new LoadingPage("Cancellazione condivisione in corso ...");

            this.ShowPopup(LoadDownload);

            App.EnableBackButton = false;

            Task.Run(() =>
            {
                try
                {
                    // As in OnCopyLinkSharing, the share id is fetched here when the initial load
                    // has not filled it in yet or failed.
                    if (String.IsNullOrWhiteSpace(this.shareID))
                    {
                        var resultPublicShare = BLManager.Instance.GetPublicShareFile(file.sharedId);

                        if (!resultPublicShare.Result.Value)
                        {
                            throw new Exception("GetShareID error");
                        }

                        this.shareID = resultPublicShare.Data.id;
                    }

                    // The delete uses the share id, not the file path, so the id must be resolved
                    // first.
                    IBLResult resultDeletePublicShare = BLManager.Instance.DeletePublicShare(this.shareID);

                    // This blocks the worker thread for 400 ms after the delete returns, before
                    // its result is checked and the page is popped.
                    Task.Delay(400).Wait();

                    if (resultDeletePublicShare.Result.Value)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DismissPopup(LoadDownload);

                            // PopAsync is not awaited, so the popup dismissal, the pop and the
                            // message all run in this one callback.
                            this.Navigation.PopAsync();

                            // Sent on the main thread, after the pop, as SharingPageDetail does.
                            MessagingCenter.Send<SharingPageUpdate>(this, "CancelSharing");
                        });
                    }
                    else
                    {
                        // A delete that reports failure is turned into an exception, so it shares
                        // the catch block's alert and popup dismissal.
                        throw new Exception("DeletePublicShare result = false");
                    }
                }
                catch (Exception ex)
                {
                    string message = string.Empty;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(LoadDownload);

                        if (App.IsDebugMode)
                        {
                            message = "Errore: " + ex.Message;
                        }
                        else
                        {
                            message = "Si è verificato un errore durante la cancellazione della condivisione";
                        }

                        this.DisplayAlert("Disabilita condivisione", message, "OK");

                        App.EnableBackButton = true;
                    });
                }
                finally
                {
                    App.EnableBackButton = true;
                    SharingPageDetail.IsLocked = false;
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            // A string-typed RefreshSharing message is sent each time the page disappears,
            // including after a successful cancel pops it.
            MessagingCenter.Send<string>("SharingPageUpdate", "RefreshSharing");
        }


        private void setInfo()
        {
            sharedLabel.VerticalOptions = LayoutOptions.Center;

            // Zero means no expiry is known, either because the load failed or because the service
            // returned 0, and the label is hidden.
            if (expires_on != 0)
            {
                DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                // expires_on is read as Unix seconds in UTC. A value of 86400 gives 2 January 1970
                // 00:00 UTC, which is then converted to device local time.
                dtDateTime = dtDateTime.AddSeconds(expires_on);
                DateTime dateTimeLocal = dtDateTime.ToLocalTime();

                // The text uses the same format as a successful update, with a 24-hour time and a
                // day/month/year date.
                sharedLabel.Text = "Il file è condiviso fino alle ore " + dateTimeLocal.TimeOfDay.ToString(@"hh\:mm") + " del " + dateTimeLocal.Date.ToString("dd/MM/yyyy");
                sharedLabel.IsVisible = true;
            }
            else
            {
                sharedLabel.IsVisible = false;
            }
        }
    }
}
