/*
 * Lets the user change the account password through three password entries and a save button whose
 * width follows the form. On save, checks run in a fixed order: the new password must differ from
 * the current one after trimming, be at least 8 characters long, and match the confirmation. The
 * first failing check shows an error and stops. When all pass, the old and new values go to
 * BLManager.Instance.ChangePassword, and the page waits synchronously for the result. Success sets
 * App.CurrentPage to Settings and pops the page; anything else shows a failure alert.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;

using SecureDrive.BL.Manager;
using SecureDrive.Model.Password;
using System.Linq.Expressions;

namespace SecureDrive
{
    public class ChangePasswordPage : ContentPage
    {
        Entry passwordAttualeText;
        Entry passwordNuovaText;
        Entry passwordConfermaText;

        StackLayout panelPassword;

        Button confirmButton;

        Label labelPassword;

        public ChangePasswordPage()
        {
            Title = "Modifica Password";
            // Marks this screen in the shared tracker. OnConfirm sets the tracker back to Settings
            // when the change succeeds.
            App.CurrentPage = App.CurrentPageEnum.ChangePassword;

            labelPassword = new Label()
            {
                Text = "Una volta modificata la password, i dispositivi collegati non avranno accesso al tuo SecureDrive fino a che non accederai aggiornando la password",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("404040"),
                Font = Font.BoldSystemFontOfSize(NamedSize.Large)
            };
            labelPassword.VerticalOptions = LayoutOptions.Center;

            passwordAttualeText = new Entry
            {
                Placeholder = "Password attuale",
                IsPassword = true,
            };
            passwordAttualeText.VerticalOptions = LayoutOptions.Center;


            passwordNuovaText = new Entry
            {
                Placeholder = "Nuova password",
                IsPassword = true,
            };
            passwordNuovaText.VerticalOptions = LayoutOptions.Center;

            passwordConfermaText = new Entry
            {
                Placeholder = "Ripeti nuova password",
                IsPassword = true,
            };
            passwordConfermaText.VerticalOptions = LayoutOptions.Center;

            confirmButton = new Button
            {
                Text = "SALVA",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("0059A1"),
                BorderRadius = 0,
            };
            confirmButton.Clicked += OnConfirm;

            panelPassword = new StackLayout()
            {
                Spacing = 25,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { labelPassword, passwordAttualeText, passwordNuovaText, passwordConfermaText }
            };


            AbsoluteLayout stackLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 0, 0, 5),
                Children =
                {
                    confirmButton
                }
            };

            // Only the button's position is proportional. Its width comes from the WidthRequest
            // set in OnStackSizeChanged.
            AbsoluteLayout.SetLayoutFlags(confirmButton, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            // Resizing is triggered by the bottom layout changing size, for example on rotation,
            // so the button keeps following the panel's width.
            stackLayout.SizeChanged += OnStackSizeChanged;

            ScrollView scrollView = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, Content = panelPassword };

            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 10),
                Children =
                {
                    scrollView, stackLayout
                },
            };

            Content = layout;
        }

        /// <summary>
        /// Uses the field panel's width, not the sender's, and subtracts 2. For example, a
        /// 300-unit-wide panel gives a 298-unit button.
        /// </summary>
        void OnStackSizeChanged(object sender, EventArgs args)
        {
            Double width = panelPassword.Width;

            confirmButton.WidthRequest = width - 2;

        }

        public void OnConfirm(object sender, EventArgs e)
        {


            // Both sides are trimmed, and a null field counts as empty. So "abc " matches "abc",
            // and two blank fields also match, which reports this error before the length check
            // ever runs.
            if ((passwordNuovaText.Text ?? "").Trim() == (passwordAttualeText.Text ?? "").Trim())
            {
                // Android alerts go through the IAlert dependency service; other platforms use the
                // page's DisplayAlert, whose task is not awaited.
                if (Device.OS == TargetPlatform.Android)
                {
                    DependencyService.Get<IAlert>().ShowAlert("Errore", "La nuova password deve essere diversa dalla precedente", "OK");
                    return;
                }
                else
                {
                    DisplayAlert("Errore", "La nuova password deve essere diversa dalla precedente", "OK");
                    return;
                }
            }


            // Length is checked without trimming, so spaces count. For example, eight spaces pass
            // this check, provided the current password is not blank.
            if ((passwordNuovaText.Text ?? "").Length < 8)
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    DependencyService.Get<IAlert>().ShowAlert("Errore", "La password deve essere minimo di 8 caratteri", "OK");
                    return;
                }
                else
                {
                    DisplayAlert("Errore", "La password deve essere minimo di 8 caratteri", "OK");
                    return;
                }

            }

            // This is an exact comparison with no trimming. On a mismatch only the confirmation
            // field is cleared and focused, so the user retypes just that field.
            if (passwordNuovaText.Text != passwordConfermaText.Text)
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    DependencyService.Get<IAlert>().ShowAlert("Errore", "Le due password non corrispondono. Reinserire la conferma", "OK");
                }
                else
                {
                    DisplayAlert("Errore", "Le due password non corrispondono. Reinserire la conferma", "OK");
                }

                passwordConfermaText.Text = "";
                passwordConfermaText.Focus();
                return;
            }


            // The raw, untrimmed texts are sent, even though the comparison above trimmed them.
            ChangePasswordParams p = new ChangePasswordParams();
            p.old_password = passwordAttualeText.Text;
            p.new_password = passwordNuovaText.Text;

            // .Result blocks the calling thread until the call finishes. The result is a nullable
            // bool, so both false and null fall through to the error alert.
            bool? res = BLManager.Instance.ChangePassword(p).Result;
            if (res == true)
            {
                // The tracker is reset before popping so it names Settings again.
                App.CurrentPage = App.CurrentPageEnum.Settings;
                this.Navigation.PopAsync();
            }
            else
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    DependencyService.Get<IAlert>().ShowAlert("Errore", "Non è stato possibile cambiare password", "OK");
                }
                else
                {
                    DisplayAlert("Errore", "Non è stato possibile cambiare password", "OK");
                }
            }
        }
    }
}
