/*
 * Shows a small modal dialog with a name box and Annulla/Salva buttons over a dimmed background.
 * Salva checks the name and refuses a folder that the cached file list already holds. It also
 * refuses to run offline. Otherwise it queues a create-folder operation and starts the background
 * queue on a worker thread before closing. While a save runs, the imBusy flag makes both buttons
 * ignore taps.
 */
using System;
using Xamarin.Forms;
using SecureDrive.Extensions;

#pragma warning disable 1591

namespace SecureDrive
{
	/// <summary>
	/// "Crea nuova cartella" popup: the folder is created under folderLevel. On Android
	/// PopUpService draws it as a native dialog from the public members.
	/// </summary>
	public class NewFolderPage : ContentPage
	{
		/// <summary>
		/// Prefix of the new folder's key. The typed name and a trailing "/" are appended to it as
		/// they are.
		/// </summary>
		public string folderLevel { get; private set;}

		private StackLayout StrutturaPagina;

		public Button Annulla;
		public Button Salva;

		public RenameEntry NomeFileCartella;

		public string TestoHeader {get; private set;}

		/// <summary>
		/// Set for the whole of OnSalva. It stops a double tap from starting a second save, and it
		/// stops Annulla from closing the popup while the queue work runs.
		/// </summary>
		private bool imBusy = false;

		public NewFolderPage(string folderLevel, string testoHeader, string testoSubHeader)
		{
			this.folderLevel = folderLevel;
			TestoHeader = testoHeader;

			Padding = new Thickness (20, 0, 20, 0);

			// Alpha 70 of 255 makes the backdrop about 27% opaque, so the page beneath stays
			// visible.
			BackgroundColor = Color.FromRgba(28, 28, 28, 70);

			NomeFileCartella = new RenameEntry
			{
				Placeholder = "Nome nuova cartella",
				Text = string.Empty,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				WidthRequest = 230,
				TranslationX = 10
			};

			Annulla = new Button { WidthRequest = 125, Text = "Annulla", HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.White, BorderColor = Color.FromHex("E7E7E7"), BorderWidth = 1, BorderRadius = 0 };
			Annulla.Clicked += OnAnnulla;

			Salva = new Button { WidthRequest = 125, Text = "Salva", HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.White, BorderColor = Color.FromHex("E7E7E7"), BorderWidth = 1, BorderRadius = 0 };
			Salva.Clicked += OnSalva;

			StrutturaPagina = new StackLayout { WidthRequest = 250, HeightRequest = 150, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Vertical, BackgroundColor = Color.White, Children =
				{
					new Label { Text = TestoHeader, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.CenterAndExpand, Font = Font.SystemFontOfSize(25), WidthRequest = 230, TranslationX = 10, TranslationY = 5 },
					new Label { Text = testoSubHeader, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.StartAndExpand, Font = Font.SystemFontOfSize(15), WidthRequest = 230, TranslationX = 10, TranslationY = 5 },
					new Label { HeightRequest = 10 },
					NomeFileCartella,
					new Label { HeightRequest = 10 },
					new StackLayout { WidthRequest = 250, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal, Padding = new Thickness(0), Spacing = 0, Children = { Annulla, Salva } }
				}};

			NomeFileCartella.Focus ();

			Content = StrutturaPagina;
		}

		public void OnAnnulla(object sender, EventArgs e)
		{
			if (!imBusy)
				this.DismissPopup (this);
		}

		/// <summary>
		/// Same checks as RenamePage.OnSalva (empty name, existing name, network); the folder key is
		/// folderLevel + name + "/", queued with CreateFolder and then processed.
		/// </summary>
		public async void OnSalva(object sender, EventArgs e)
		{
			if (!imBusy)
			{
				imBusy = true;

				// An empty name returns without a message. A name made only of spaces passes this
				// check.
				if (string.IsNullOrEmpty (NomeFileCartella.Text))
				{
					imBusy = false;
					return;
				}

				// With folderLevel "docs/" and the name "foto", the key is "docs/foto/".
				string pathNuovaCartella = folderLevel + NomeFileCartella.Text + "/";

				var currentFiles = SecureDrive.BL.Manager.BLManager.Instance.CurrentFiles;

				// The check runs against the files already loaded in memory. When no list is
				// cached, the check is skipped.
				if ((currentFiles != null) && (currentFiles.Exists (pathNuovaCartella)))
				{
					imBusy = false;
					DependencyService.Get<IAlert> ().ShowAlert ("Crea Cartella", "La cartella è già esistente", "OK");
					return;
				}

				if (!DependencyService.Get<SecureDrive.IConnectionManager> ().DetectNetwork ())
				{
					DependencyService.Get<IAlert> ().ShowAlert ("Errore", "Connessione non disponibile", "OK");
					imBusy = false;
					return;
				}

				// The queue calls run on a worker thread, and the await holds the rest of OnSalva
				// until they finish.
				await System.Threading.Tasks.Task.Run(() =>
				{
					try
					{
						SecureDrive.BL.Manager.BLManager.Instance.OperationList.CreateFolder(pathNuovaCartella);
						// The operation is put in the queue first and the queue is processed
						// after, so the new folder is part of that run.
						DependencyService.Get<SecureDrive.IBackgroundService>().ProcessQueue();

						// imBusy is cleared and the popup closed on the main thread, where UI
						// changes belong.
						Device.BeginInvokeOnMainThread (() =>
							{
								imBusy = false;
								this.DismissPopup (this);
							});
					}
					catch (Exception ex)
					{
						string message = string.Empty;

						Device.BeginInvokeOnMainThread (() =>
							{
								// On failure the popup stays open with the typed name, so the user
								// can retry or cancel.
								imBusy = false;

								if (App.IsDebugMode)
									message = "Errore: " + ex.Message;
								else
									message = "Si è verificato un errore durante la creazione della cartella";

								DependencyService.Get<IAlert> ().ShowAlert ("Crea Cartella", message, "OK");
							});
					}
				});
			}
		}
	}
}
