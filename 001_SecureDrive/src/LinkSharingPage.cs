/*
 * Builds a page that creates a public share link for one drive file and can also mail it. The
 * constructor lays out the controls. It uses the file key to decide whether the file is top
 * secret, and only then does the page show the password fields. The button runs
 * OnAbilitaCondivisione, which checks the password, expiry, recipients and network on the UI
 * thread. It then builds the share and mail parameters on a background task and calls BLManager,
 * sending every UI update back through Device.BeginInvokeOnMainThread. On success it stores the
 * share id on the file, pops the page and posts an OpenSharingPage message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using SecureDrive.Model;
using System.Text.RegularExpressions;
using SecureDrive.Model.FileList;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using SecureDrive.Controls;
using SecureDrive.Model.PublicShareEntity;
using System.Security.Cryptography;

namespace SecureDrive
{
    /// <summary>
    /// Page pushed for a single file; it holds the file it was built with and writes the new share
    /// id back to it.
    /// </summary>
    public class LinkSharingPage : ContentPage
    {
        #region private properties

        Image logoShare;
        Label condividi;
        Entry password;
        Switch mostraPassword;
        Label testoMostraPassword;

        Label condividiFinoAlle;
        TimePicker oraCondivisione;
        Label delgiorno;
        DatePicker giornoCondivisione;

        Label indirizziEmalLabel;
        Entry indirizziEmail;
        Editor messaggio;

        Button abilitaCondivisione;

        StackLayout layoutCondividi;
        StackLayout layoutCondividiFino;
        StackLayout layoutMostraPassword;
        StackLayout layoutStruttura;

        /// <summary>
        /// The caller's file object, kept so the share id can be stored on it and the same instance
        /// sent with the OpenSharingPage message.
        /// </summary>
        SecureDrive.Model.FileList.File _file;

        /// <summary>
        /// These statics are shared by every instance and overwritten by each constructor, so they
        /// always reflect the page built last.
        /// </summary>
        public static String completePathFileName = "";
        public static String FileName = "";

        /// <summary>
        /// True when the first segment of the file key equals App.FolderSecure; it makes a password
        /// mandatory.
        /// </summary>
        public static bool isTopSecret = false;


        #endregion


        #region public properties
        

        #endregion

        #region constructors

        public LinkSharingPage(SecureDrive.Model.FileList.File file)
        {
            _file = file;
            completePathFileName = file.key;
            // FileName is the text after the last '/', or the whole key when it has no '/'. For
            // example, "A/docs/report.pdf" gives "report.pdf" with first segment "A".
            String[] tokencompletePath = completePathFileName.Split('/');
            FileName = tokencompletePath[tokencompletePath.Length - 1];

            condividi = new Label();
            isTopSecret = false;
            if (tokencompletePath[0] == App.FolderSecure)
                isTopSecret = true;


            Title = "Condividi File";


            logoShare = new Image();
            logoShare.Source = ImageSource.FromFile("condividiconlink.png");
            logoShare.VerticalOptions = LayoutOptions.Center;

            // The initializer runs before the assignment, so GetNamedSize here receives the Label
            // created just above, not this new one.
            condividi = new Label
            {
                FontSize = Device.OnPlatform(
                        Device.GetNamedSize(NamedSize.Micro, condividi),
                        12,
                        Device.GetNamedSize(NamedSize.Medium, condividi)),
            };


            this.layoutCondividi = new StackLayout
            {
                Padding = new Thickness(10, 10, 25, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = {
                            logoShare,
                            condividi
                          },

                Orientation = StackOrientation.Horizontal
            };


            password = new Entry
            {
                Placeholder = "Configura la password di accesso",
                IsPassword = true,
                VerticalOptions = LayoutOptions.Center,
            };
            password.Text = string.Empty;


            mostraPassword = new Switch();
            mostraPassword.VerticalOptions = LayoutOptions.Center;
            mostraPassword.Toggled += switcher_Toggled;


            testoMostraPassword = new Label
            {
                Text = "Mostra password",
            };
            testoMostraPassword.FontSize = Device.OnPlatform(
                    Device.GetNamedSize(NamedSize.Micro, testoMostraPassword),
                    Device.GetNamedSize(NamedSize.Small, testoMostraPassword),
                    Device.GetNamedSize(NamedSize.Medium, testoMostraPassword));

            layoutMostraPassword = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = {
                                                mostraPassword,
                                                testoMostraPassword
                                               },

                Orientation = StackOrientation.Horizontal

            };

            // Without a top-secret file the password row stays hidden and no password is sent,
            // because pswd remains null.
            password.IsVisible = isTopSecret;
            layoutMostraPassword.IsVisible = isTopSecret;


            #region data e ora di condivisione del file


            condividiFinoAlle = new Label
            {
                Text = "Condividi fino alle ",
                VerticalOptions = LayoutOptions.Center,
            };
            condividiFinoAlle.FontSize = Device.OnPlatform(
                    Device.GetNamedSize(NamedSize.Micro, condividiFinoAlle),
                    Device.GetNamedSize(NamedSize.Micro, condividiFinoAlle),
                    Device.GetNamedSize(NamedSize.Medium, condividiFinoAlle));


            // The default end time is one hour ahead. Only the hour is advanced, so at 23:30
            // AddHours(1).Hour is 0 and the picker shows 00:30; the date picker below then
            // defaults to the day one hour ahead, tomorrow.
            oraCondivisione = new TimePicker { VerticalOptions = LayoutOptions.Center, Time = new TimeSpan(DateTime.Now.AddHours(1).Hour, DateTime.Now.Minute, DateTime.Now.Second) };

            delgiorno = new Label
            {
                Text = " del ",
                VerticalOptions = LayoutOptions.Center,
            };
            delgiorno.FontSize = Device.OnPlatform(
                    Device.GetNamedSize(NamedSize.Micro, delgiorno),
                    Device.GetNamedSize(NamedSize.Micro, delgiorno),
                    Device.GetNamedSize(NamedSize.Medium, delgiorno));

            // MinimumDate stops days before today from being picked, but a past time on today's
            // date can still be chosen; the click handler refuses that.
            giornoCondivisione = new DatePicker { MinimumDate = DateTime.Today, Format = "dd/MM/yyyy", Date = DateTime.Now.AddHours(1).Date };

            this.layoutCondividiFino = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = {
                                                condividiFinoAlle,
                                                oraCondivisione,
                                                delgiorno,
                                                giornoCondivisione
                                               },

                Orientation = StackOrientation.Horizontal,
            };
            #endregion

            indirizziEmalLabel = new Label
            {
                Text = " Condividi con: ",
                VerticalOptions = LayoutOptions.Center,
            };
            indirizziEmalLabel.FontSize = Device.OnPlatform(
                    Device.GetNamedSize(NamedSize.Micro, indirizziEmalLabel),
                    Device.GetNamedSize(NamedSize.Micro, indirizziEmalLabel),
                    Device.GetNamedSize(NamedSize.Medium, indirizziEmalLabel));

            indirizziEmail = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The placeholder names the same separator that IsValidMails and the send step split
            // on: commas on Android, spaces on iOS.
            if (Device.OS == TargetPlatform.Android)
            {
                indirizziEmail.Placeholder = "Email separate da virgole";
            }
            if (Device.OS == TargetPlatform.iOS)
            {
                indirizziEmail.Placeholder = "Uno o più indirizzi separati da spazio";
            }
            indirizziEmail.Text = string.Empty;
            indirizziEmail.Keyboard = Keyboard.Email;

            messaggio = new Editor
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 160,
                Text = string.Empty
            };

            // On iOS the editor is shorter and moves the layout while focused; see
            // messaggio_Focused and messaggio_Completed.
            if (Device.OS == TargetPlatform.iOS)
            {
                messaggio.HeightRequest = 120;
                messaggio.Focused += messaggio_Focused;
                messaggio.Completed += messaggio_Completed;
            }


            var indirizziEmailContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = 
                StackOrientation.Vertical
            };

            if (Device.OS == TargetPlatform.iOS)
            {
                var label = new Label() { Text = "Scrivi il tuo messaggio" };
                label.FontSize = Device.OnPlatform(
                        Device.GetNamedSize(NamedSize.Micro, label),
                        Device.GetNamedSize(NamedSize.Micro, label),
                        Device.GetNamedSize(NamedSize.Medium, label));
                indirizziEmailContainer.Children.Add(label);
            }

            indirizziEmailContainer.Children.Add(messaggio);
            

            abilitaCondivisione = new Button { HorizontalOptions = LayoutOptions.FillAndExpand};
            abilitaCondivisione.BackgroundColor = Color.FromHex("0059A1");
            abilitaCondivisione.TextColor = Color.White;
            abilitaCondivisione.BorderRadius = 0;

            abilitaCondivisione.Text = "Abilita condivisione";
            abilitaCondivisione.Clicked += OnAbilitaCondivisione;

            var abilitaCondivisioneContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { abilitaCondivisione }
            };

            #region Creazione layout pagina + aggiunta componenti

            // The password row and the email fields sit in one vertical stack, so hiding the
            // password rows removes them from the flow.
            var mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { layoutCondividi, password, layoutMostraPassword, layoutCondividiFino, indirizziEmalLabel, indirizziEmail, indirizziEmailContainer }
            };
            this.layoutStruttura = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children = { mainLayout, abilitaCondivisioneContainer },
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
            };
            #endregion

            BackgroundColor = Color.FromHex("F7F7F7");
            //Aggiunge layout della pagina a Content
            Content = layoutStruttura;

            // The background task only posts work back to the main thread, where the file name
            // label gets its size, text and middle truncation, which keeps both ends of a long
            // name. The catch shows an alert and re-enables the back button.
            Task.Run(() =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        condividi.FontSize = Device.OnPlatform(
                                Device.GetNamedSize(NamedSize.Micro, condividi),
                                Device.GetNamedSize(NamedSize.Medium, condividi),
                                Device.GetNamedSize(NamedSize.Medium, condividi));
                        condividi.VerticalOptions = LayoutOptions.Center;
                        condividi.Text = FileName;
                        condividi.LineBreakMode = LineBreakMode.MiddleTruncation;
                    });

                }
                catch (Exception e)
                {
                    var Message = string.Empty;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (App.IsDebugMode)
                            Message = "Errore: " + e.Message;
                        else
                            Message = "Si è verificato un errore durante il recupero informazioni di sharing";
                        DisplayAlert("Sharing", Message, "OK");
                        App.EnableBackButton = true;
                    });

                }

            });



        }

        #endregion

        #region protected methods

        /// <summary>
        /// Lifts the whole page 140 units while the iOS editor has focus; messaggio_Completed sets
        /// it back to 0.
        /// </summary>
        void messaggio_Focused(object sender, FocusEventArgs e)
        {
            layoutStruttura.TranslationY = -140;
        }
        void messaggio_Completed(object sender, EventArgs e)
        {
            layoutStruttura.TranslationY = 0;
        }

        /// <summary>
        /// The switch shows the password when on: e.Value true makes IsPassword false.
        /// </summary>
        void switcher_Toggled(object sender, ToggledEventArgs e)
        {            
            password.IsPassword = !e.Value;
          
        }

        /// <summary>
        /// Returns true for an empty or whitespace-only field, so sharing without recipients is
        /// allowed. Otherwise every token must match the pattern, and the first bad token shows an
        /// alert and returns false.
        /// </summary>
        private bool IsValidMails()
        {
            if (String.IsNullOrWhiteSpace(indirizziEmail.Text))
                return true;
            
            // The pattern is anchored at both ends and takes one address, so a token with extra
            // text is refused; each token is checked on its own after splitting.
            Regex rgx = new Regex(@"^\s*[a-zA-Z0-9\._%-]+@[a-zA-Z0-9\.-]+\.[a-zA-Z]{2,4}\s*$", RegexOptions.IgnoreCase);
            string[] splitMails = null;

            // The separator must match the placeholder; a comma list typed on iOS stays one token
            // and fails the pattern.
            if (Device.OS == TargetPlatform.iOS)
            {
                splitMails = indirizziEmail.Text.Split(' ');
            }
            else if (Device.OS == TargetPlatform.Android)
            {
                splitMails = indirizziEmail.Text.Split(',');
            }

            foreach (var mail in splitMails)
            {
                // Empty tokens from doubled separators are skipped. Spaces around a token are
                // allowed by the \s* at both ends of the pattern.
                if (mail == String.Empty)
                    continue;

                if (!rgx.Match(mail).Success)
                {
                    /* messagio di alert in caso di email non corretta */
                    if (splitMails.Length == 1)
                    {
                        DisplayAlert("Errore", "Indirizzo email inserito non valido", "OK");
                    }
                    else
                    {
                        DisplayAlert("Errore", "Indirizzi email inseriti non validi", "OK");
                    }
                    return false;
                }
            }
            return true;
        }
        #endregion


        #region public methods

        /// <summary>
        /// Checks run in this order, and each failure shows an alert and stops: password for
        /// top-secret files, expiry at least one minute ahead, a message with no recipients,
        /// address format, then network. Only after all of them pass does the slow share request
        /// start.
        /// </summary>
        public void OnAbilitaCondivisione(object sender, EventArgs e)
        {

            String pswd = null;

            if (isTopSecret == true)
            {
                // The password is trimmed before both the empty check and sending, so spaces alone
                // count as no password.
                if (password.Text.Trim().Length == 0)
                {
                    DisplayAlert("Errore", "Password non inserita", "OK");
                    return;
                }
                else
                {
                    pswd = password.Text.Trim();
                }
            }


            
            // Joins the picked date with the picked time. For example, at 14:00:30 a choice of
            // 14:01:00 today is earlier than 14:01:30 and is refused.
            if (new DateTime(giornoCondivisione.Date.Year, giornoCondivisione.Date.Month, giornoCondivisione.Date.Day, oraCondivisione.Time.Hours, oraCondivisione.Time.Minutes, oraCondivisione.Time.Seconds) < DateTime.Now.AddMinutes(1))
            {
                DisplayAlert("Errore", "La condivisione deve durare almeno 1 minuto", "OK");
                return;
            }

            // Recipients without a message are accepted, and so are both empty; only a message
            // with no addresses is refused.
            if (indirizziEmail.Text.Trim().Length == 0 && messaggio.Text.Trim().Length != 0)
            {
                DisplayAlert("Errore", "Nessun indirizzo email inserito", "OK");
                return;
            }

          

            if (IsValidMails() == false)
                return;

            // Resolves the platform's IConnectionManager implementation; a missing network stops
            // before the loading popup appears.
            var cm = DependencyService.Get<IConnectionManager>();
            var isConnected = cm.DetectNetwork();
            if (isConnected == false)
            {
                DisplayAlert("Errore", "Connessione non disponibile", "OK");
                return;
            }

           



            #region crea la condivisione

            // The popup is dismissed on the main thread on every result path: failure result,
            // success and exception.
            var LoadSharing = new LoadingPage("Generazione link di sharing in corso ...");
            this.ShowPopup(LoadSharing);

            // The back button stays disabled while the request runs; the finally block turns it
            // back on from the task's thread.
            App.EnableBackButton = false;

            Task.Run(() =>
            {
                try
                {
                    DateTime adesso = DateTime.Now;
                    // now minus end is negative for a future end, so it is negated. For example,
                    // now 14:00:00 and end 15:00:00 give -3600 s, so durata is 3600. Because now
                    // is read again here, durata is slightly shorter than the time checked
                    // earlier.
                    TimeSpan difference = adesso.Subtract(new DateTime(giornoCondivisione.Date.Year, giornoCondivisione.Date.Month, giornoCondivisione.Date.Day, oraCondivisione.Time.Hours, oraCondivisione.Time.Minutes, oraCondivisione.Time.Seconds));
                    // The duration in seconds; Convert rounds the fractional seconds.
                    var durata = Convert.ToInt64(difference.TotalSeconds * -1);
                   

                    var sharingparams = new CreatePublicShareParams();
                    sharingparams.pathname = completePathFileName;
                    sharingparams.duration = durata;
                    sharingparams.sharing_password = pswd;

                    var mailparams = new ShareMailParams();

                    string[] indirizziMail = null; 

                    // The same platform separators as IsValidMails are used, after trimming the
                    // whole field.
                    if (Device.OS == TargetPlatform.iOS)
                    {
                        indirizziMail = indirizziEmail.Text.Trim().Split(' ');
                    }
                    else if (Device.OS == TargetPlatform.Android)
                    {
                        indirizziMail = indirizziEmail.Text.Trim().Split(',');
                    }

                 




                    
                    // Keeps only non-empty addresses, without the spaces around them; an empty
                    // field gives an empty recipient list, not one blank entry.
                    var destinatari = new List<string>();
                    foreach (var s in indirizziMail)
                    {
                        if(s.Trim()!=String.Empty)
                            destinatari.Add(s.Trim());
                    }

                    mailparams.recipients = destinatari;
                    mailparams.message = messaggio.Text;

                    // Runs synchronously on the background task; its Result.Value, Message and
                    // Data.shareid drive the branches below.
                    var resultSharing = BLManager.Instance.CreateAndShareFile(sharingparams, mailparams);
                    // On a failed result the server's message is shown as is and the page stays
                    // open for another try.
                    if (resultSharing.Result.Value == false)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DismissPopup(LoadSharing);
                            DisplayAlert("Sharing", resultSharing.Message, "OK");
                        });
                        return;
                    }
                    // Set on the task thread before the UI callback, so the file sent with the
                    // message already carries the share id.
                    _file.sharedId = resultSharing.Data.shareid;


                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(LoadSharing);

                        // Pops without animation and then notifies subscribers of
                        // "OpenSharingPage" on File, passing the file as sender.
                        Navigation.PopAsync(false);
                        //Invia un messaggio per aprire la SharingPage con il filtro abilitato
                        MessagingCenter.Send<SecureDrive.Model.FileList.File>(_file, "OpenSharingPage");



                    });

                }
                catch (Exception ex)
                {
                    var Message = string.Empty;
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        this.DismissPopup(LoadSharing);

                        // Debug builds show the exception text; other builds show a fixed message.
                        if (App.IsDebugMode)
                            Message = "Errore: " + ex.Message;
                        else
                            Message = "Si è verificato un errore durante abbilitazione della condivisione";

                        DisplayAlert("Condivisione", Message, "OK");
                    });


                }
                finally
                {
                    App.EnableBackButton = true;
                }


            });

            #endregion
        }
        #endregion
    }
}
