/*
 * Shows native Android dialogs on behalf of shared pages, always on the activity held in
 * Alert_Android.CurrentContext; when that is null, nothing happens. If a page is given, its exact
 * runtime type selects one of three alert dialogs, and the dialog's buttons call back into that
 * page's handlers. If no page is given, a full-screen loading spinner with a caption is built and
 * shown on the main thread. The loading dialog is recorded in a static map shared by every
 * instance, which DismissPopUp later empties. The last loading dialog and its caption built by
 * this instance are kept in fields so that SetMessageLoading can change the text.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SecureDrive.Droid;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(SecureDrive.Droid.PopUpService))]
namespace SecureDrive.Droid
{
    public class PopUpService : IPopUpService
    {
        /// <summary>
        /// Static and keyed by the activity's ToString, so each activity holds at most one loading
        /// dialog. DismissPopUp on any instance reaches dialogs that other instances created.
        /// </summary>
        static Dictionary<string, Android.App.Dialog> dialogs = new Dictionary<string, Dialog>();
        /// <summary>
        /// The most recent loading dialog built by this instance. It is assigned before the
        /// main-thread show runs.
        /// </summary>
        Android.App.Dialog dialog;

        /// <summary>
        /// Caption of the most recent loading dialog, updated in place by SetMessageLoading.
        /// </summary>
        TextView textDialog;

        /// <param name="page"> Se null apre diailogo caricamento, </param>
        public void ShowPopUp(string title = "", ContentPage page = null)
        {
            if (Alert_Android.CurrentContext != null)
            {
                if (page != null)
                {
                    // Exact type comparison: a subclass of DeletePage matches none of the three
                    // branches and gets no dialog.
                    if (page.GetType() == typeof(DeletePage))
                    {
                        DeletePage typedPage = page as DeletePage;
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Alert_Android.CurrentContext);

                        alert.SetMessage(typedPage.TestoSubHeader);
                        alert.SetTitle(typedPage.TestoHeader);

                        alert.SetNegativeButton(typedPage.Annulla.Text, (sender, args) =>
                        {
                            typedPage.OnAnnulla(sender, args);
                        });
                        // The positive button runs the multi-file delete when ListFile holds at
                        // least one entry. With a null or empty list, it runs the single-item
                        // delete.
                        alert.SetPositiveButton(typedPage.Delete.Text, (sender, args) =>
                        {
                            // Messo ListFile perchè così non cancella al caricamento (su iOS è tutto spurtrottutto)
                            if(typedPage.ListFile != null && typedPage.ListFile.Count > 0)
                                typedPage.OnDeleteFiles(sender, args);
                            else
                                typedPage.OnDelete(sender, args);
                        });

                        alert.Show();
                    }

                  

                    // https://stackoverflow.com/questions/5091192/why-wont-the-android-soft-keyboard-open
                    if (page.GetType() == typeof(RenamePage))
					{
                        // Builds a rename prompt from the Rename layout, prefilled with the
                        // current name.
                        RenamePage typedPage = page as RenamePage;

                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Alert_Android.CurrentContext);
                        Android.Views.View promptView = Helpers.GetLayoutInflater(Alert_Android.CurrentContext).Inflate(Resource.Layout.Rename, null);

                        EditText editText = promptView.FindViewById<EditText>(Resource.Id.nameRename);
                        editText.Text = typedPage.NomeFileCartella.Text;
                        // Fargli selezionare tutto il nome prima del estensione
                        if(editText.Text.IndexOf(".") > 0)
                        {
                            // Selects only the name before the last dot when the first dot is past
                            // index 0. For "report.v2.pdf", IndexOf is 6 and LastIndexOf is 9, so
                            // "report.v2" is selected; ".bashrc" gets no selection.
                            editText.SetSelection(0, editText.Text.LastIndexOf("."));
                        }

                        alert.SetView(promptView);

                        // The same input manager is used to force the keyboard open here and to
                        // hide it from either button.
                        InputMethodManager imm = Alert_Android.CurrentContext.GetSystemService(Context.InputMethodService) as InputMethodManager;

                        alert.SetNegativeButton(typedPage.Annulla.Text, (sender, args) =>
                        {
                            typedPage.OnAnnulla(sender, args);
                            imm.HideSoftInputFromWindow(editText.WindowToken, 0);
                        });
                        // The edited text is always copied back to the page, but OnSalva runs only
                        // for a non-empty name; an empty name closes the dialog without saving.
                        alert.SetPositiveButton(typedPage.Salva.Text, (sender, args) =>
                        {
                            typedPage.NomeFileCartella.Text = editText.Text;
                            if (typedPage.NomeFileCartella.Text.Length > 0){
                                typedPage.OnSalva(sender, args);
                            }
                            imm.HideSoftInputFromWindow(editText.WindowToken, 0);
                        });

                        alert.SetTitle(typedPage.TestoHeader);
                        editText.RequestFocus();
                        // Focus is requested before the forced keyboard toggle, so the keyboard
                        // opens for the name field.
                        imm.ToggleSoftInput(ShowFlags.Forced, 0);

                        // With cancel disabled, only the two buttons close the prompt, and both
                        // hide the keyboard.
                        alert.SetCancelable(false);
                        alert.Show();
                    }

                   
                    // The new-folder prompt reuses the rename layout, adds the page's placeholder
                    // as a hint, sets no initial selection and leaves the dialog cancelable.
                    if (page.GetType() == typeof(NewFolderPage) )
                    {
                        NewFolderPage typedPage = page as NewFolderPage;

                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Alert_Android.CurrentContext);
                        Android.Views.View promptView = Helpers.GetLayoutInflater(Alert_Android.CurrentContext).Inflate(Resource.Layout.Rename, null);

                        EditText editText = promptView.FindViewById<EditText>(Resource.Id.nameRename);
                        editText.Text = typedPage.NomeFileCartella.Text;
                        editText.Hint = typedPage.NomeFileCartella.Placeholder;

                        alert.SetView(promptView);

                        alert.SetNegativeButton(typedPage.Annulla.Text, (sender, args) =>
                        {
                            typedPage.OnAnnulla(sender, args);
                        });
                        alert.SetPositiveButton(typedPage.Salva.Text, (sender, args) =>
                        {
                            typedPage.NomeFileCartella.Text = editText.Text;
                            // As with rename, an empty name skips OnSalva after the text has been
                            // copied back.
                            if (typedPage.NomeFileCartella.Text.Length > 0)
                                typedPage.OnSalva(sender, args);
                           
                        });

                        alert.SetTitle(typedPage.TestoHeader);
                        alert.Show();
                    }
                }
                else
                {
                    // Inizializza il dialog
                    dialog = new Android.App.Dialog(Alert_Android.CurrentContext, Resource.Style.CustomLoadingDialogTheme);
                    // Neither back nor outside touches close the loading dialog; only a Dismiss
                    // call does.
                    dialog.SetCancelable(false);
                    dialog.SetCanceledOnTouchOutside(false);

                    // Configura la finestra del dialog
                    Android.Views.Window window = dialog.Window;
                    // A full-screen, transparent window lets the spinner and the caption sit over
                    // the current screen.
                    window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

                    // Imposta il layout del dialog
                    global::Android.Widget.ProgressBar spinner = new global::Android.Widget.ProgressBar(Alert_Android.CurrentContext);
                    spinner.Indeterminate = true;
                    global::Android.Widget.RelativeLayout.LayoutParams spinnerParams = new global::Android.Widget.RelativeLayout.LayoutParams(
                        ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    // The spinner keeps its natural size and is centred in the full-screen layout.
                    spinnerParams.AddRule(LayoutRules.CenterInParent);

                    global::Android.Widget.RelativeLayout mainLayout = new global::Android.Widget.RelativeLayout(Alert_Android.CurrentContext);
                    global::Android.Widget.RelativeLayout.LayoutParams layoutParams = new global::Android.Widget.RelativeLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent);

                    // Crea e configura il TextView se necessario
                    textDialog = new TextView(Alert_Android.CurrentContext);
                    textDialog.Text = title;
                    textDialog.TextSize = 15;
                    textDialog.SetTextColor(Android.Graphics.Color.White);
                    textDialog.Gravity = GravityFlags.Center;
                    // The caption fills the layout and is centred, so 300 px of bottom padding
                    // moves its centre about 150 px above the centred spinner.
                    textDialog.SetPadding(0, 0, 0, 300); // Esempio di padding se necessario

                    // Imposta il layout del TextView
                    global::Android.Widget.RelativeLayout.LayoutParams textLayoutParams = new global::Android.Widget.RelativeLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent);
                    // The full-parent size lets the centre gravity place the caption relative to
                    // the whole screen.
                    textDialog.LayoutParameters = textLayoutParams;

                    // Aggiungi il TextView e il ProgressBar al layout
                    spinner.LayoutParameters = spinnerParams;
                    mainLayout.AddView(textDialog);
                    // Added after the caption, so the spinner is drawn on top of it.
                    mainLayout.AddView(spinner);

                    window.SetContentView(mainLayout, layoutParams);

                    // Mostra il dialog
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A finishing activity gets neither the dialog nor a map entry.
                        if (!Alert_Android.CurrentContext.IsFinishing)
                        {
                            // An earlier dialog for this context (a second load started before the
                            // first ended) is dismissed before it is replaced, or nothing would close it.
                            if (dialogs.ContainsKey(Alert_Android.CurrentContext.ToString()))
                                dialogs[Alert_Android.CurrentContext.ToString()].Dismiss();
                            // Remove does nothing for a missing key and clears an existing one,
                            // which is needed because Add throws on a duplicate key.
                            dialogs.Remove(Alert_Android.CurrentContext.ToString());
                            dialogs.Add(Alert_Android.CurrentContext.ToString(), dialog);
                            dialog.Show();
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Dismisses every tracked dialog of every context and empties the map, so no dismissed
        /// dialog or its activity is kept; errors are swallowed.
        /// </summary>
        public void DismissPopUp()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // While the current activity is finishing, the whole pass is skipped and every
                // tracked dialog stays in the map.
                if (!Alert_Android.CurrentContext.IsFinishing)
                {
                    try
                    {
                        // The map is only read inside the loop and is cleared after it, because
                        // changing a dictionary during foreach throws.
                        foreach (Dialog dialog in dialogs.Values)
                        {
                            dialog.Dismiss();
                        }
                        dialogs.Clear();
                    } 
                    catch(Exception ex)
                    {

                    }
                }
            });
        }

        /// <summary>
        /// Changes only the caption of this instance's latest loading dialog. Before any loading
        /// dialog has been built, the call does nothing.
        /// </summary>
        public void SetMessageLoading(string messageLoading)
        {
            try
            {
                if (dialog != null && textDialog != null)
                {
                    textDialog.Text = messageLoading;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
