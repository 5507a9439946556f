using System;
using SecureDrive.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SecureDrive.RenameEntry), typeof(SecureDrive.Droid.RenameEntryRenderer))]
namespace SecureDrive.Droid
{
	/// <summary>
	/// Renders the rename Entry so it selects the name without its extension.
	/// </summary>
	public class RenameEntryRenderer : EntryRenderer
	{


		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
		{
			base.OnElementChanged(e);

			// Set only the first time, so a renderer reused for another element keeps its
			// settings.
			if (e.OldElement == null)
			{
				var control = (global::Android.Widget.EditText)Control;

				// Focus does not select all the text, so it keeps the name-only selection below
				control.SetSelectAllOnFocus(false);

                // Fargli selezionare tutto il nome prima del estensione
                if (control.Text.IndexOf(".") > 0)
                {
                    control.SetSelection(0, control.Text.LastIndexOf("."));
                }
			}
		}
	}
}
