/*
 * Shows a popup card for renaming one file or folder, with the field prefilled by its current
 * name. Typing enables or disables the Rinomina button. Pressing it builds the target path,
 * rejects a name already in the manager's current file list and checks the network, then queues
 * the rename and processes the queue on a worker thread. The popup is closed on the main thread,
 * and the imBusy flag is shared by both buttons so cancel and repeated saves are ignored while a
 * rename is under way.
 */
using System;
using Xamarin.Forms;
using System.IO;
using SecureDrive.Extensions;

#pragma warning disable 1591

namespace SecureDrive
{
	public class RenamePage : ContentPage
	{
		public string path { get; private set;}

		public SecureDrive.Model.FileList.File file{get; private set;}

		private StackLayout StrutturaPagina;

		public Button Annulla;
		public Button Salva;

		public RenameEntry NomeFileCartella;

		public string TestoHeader {get; private set;}

		/// <summary>
		/// Set while OnSalva runs; each early exit and both worker-thread outcomes clear it again.
		/// </summary>
		private bool imBusy = false;

		public RenamePage(SecureDrive.Model.FileList.File item)
		{
			this.path = item.key;
			this.file = item;

			Padding = new Thickness (20, 0, 20, 0);

			BackgroundColor = Color.FromRgba(28, 28, 28, 70);

			string TestoLavagna = string.Empty;


			TestoHeader = "Rinomina file";

			if (item.IsFolder ())
			{
				TestoHeader = "Rinomina Cartella";

				TestoLavagna = item.fileName;
			}
			else
			{
				// A file shows only the last '/' segment of its key, so "docs/a.txt" prefills
				// "a.txt"; a folder shows its fileName instead.
				var files = path.Split ('/');
				TestoLavagna = files [files.Length - 1];
			}


			NomeFileCartella = new RenameEntry
			{
				Placeholder = "Nome nuova cartella",
				Text = TestoLavagna,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				WidthRequest = 230,
				TranslationX = 10

			};
			NomeFileCartella.TextChanged += OnTextChanged;

			Annulla = new Button 
			{ 
				WidthRequest = 125,
				Text = "Annulla", 
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.White,
				BorderColor = Color.FromHex("E7E7E7"),
				BorderWidth = 1,
				BorderRadius = 0
			};

			Annulla.Clicked += OnAnnulla;

			// Starts disabled, so Rinomina can be pressed only after OnTextChanged has seen the
			// text change to something non-empty.
			Salva = new Button 
			{ 
				WidthRequest = 125,
				Text = "Rinomina", 
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.White,
				BorderColor = Color.FromHex("E7E7E7"),
				BorderWidth = 1,
				BorderRadius = 0,
				IsEnabled = false
			};
			Salva.Clicked += OnSalva;


			StrutturaPagina = new StackLayout 
			{ 
				WidthRequest = 250,
				HeightRequest = 150,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				Children =
					{
						new Label
						{
							Text = TestoHeader,

							BackgroundColor = Color.Transparent,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							Font = Font.SystemFontOfSize(25),
							WidthRequest = 230,
							TranslationX = 10,
							TranslationY = 5



						},
						new Xamarin.Forms.Label {HeightRequest = 10,},
						NomeFileCartella,
						new Xamarin.Forms.Label {HeightRequest = 10,},
						new StackLayout 
						{
							WidthRequest = 250,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							Orientation = StackOrientation.Horizontal,
							Padding = new Thickness(0),
							Spacing = 0,

							Children = 
								{
									Annulla,
									Salva,

								}

						}
					}


			};



			NomeFileCartella.Focus ();

			StrutturaPagina.SizeChanged += OnStackSizeChanged;

			Content = StrutturaPagina;
		}


		void OnStackSizeChanged (object sender, EventArgs args)
		{
			// Keeps the entry 20 units narrower than the card, matching its 10-unit horizontal
			// offset.
			NomeFileCartella.WidthRequest = StrutturaPagina.Width-20;
		}


		public void OnAnnulla(object sender, EventArgs e)
		{
			if (!imBusy)
				this.DismissPopup (this);
		}


		public async void OnSalva(object sender, EventArgs e)
		{
			if (!imBusy)
			{
				imBusy = true;

				string pathNuovaLavagna = string.Empty;

				// An empty name is rejected without feedback, after releasing the busy flag.
				if (NomeFileCartella.Text == string.Empty)
				{
					imBusy = false;
					return;
				}

				// A file's new path is its folderFile joined with the typed name; a folder's is
				// built from the part of folderFile before its last '/'.
				if (file.IsFolder ())
				{
					int lastSep = file.folderFile.LastIndexOf ('/');

					// With folderFile "docs/old" and the name "new", lastSep is 4 and the result
					// is "docs/new/" where '/' is the path separator; with no '/' the parent part
					// is empty and the result is "new/".
					pathNuovaLavagna = Path.Combine (file.folderFile.Substring (0, lastSep < 0 ? 0 : lastSep), NomeFileCartella.Text) + "/";
				}
				else
					pathNuovaLavagna = Path.Combine (file.folderFile, NomeFileCartella.Text);

				var currentFiles = SecureDrive.BL.Manager.BLManager.Instance.CurrentFiles;

				// controlla se il nome della lavagna esiste
				if (file.IsFolder ())
				{
					// A null file list skips the duplicate check instead of blocking the rename.
					if ((currentFiles != null) && (currentFiles.Exists (pathNuovaLavagna)))
					{
						imBusy = false;
						DependencyService.Get<IAlert> ().ShowAlert ("Rinomina Cartella", "La cartella è già esistente", "OK");
						return;
					}
				}
				else
				{
					if ((currentFiles != null) && (currentFiles.Exists (pathNuovaLavagna)))
					{
						imBusy = false;
						DependencyService.Get<IAlert> ().ShowAlert ("Rinomina File", "Il file è già esistente con questo nome", "OK");
						return;		
					}
				}


				// The entry stays disabled for the rest of the rename and is re-enabled only on
				// the network-failure and error paths.
				NomeFileCartella.IsEnabled = false;

				if (!DependencyService.Get<SecureDrive.IConnectionManager> ().DetectNetwork ())
				{
					DependencyService.Get<IAlert> ().ShowAlert ("Errore", "Connessione non disponibile", "OK");
					NomeFileCartella.IsEnabled = true;
					imBusy = false;
					return;
				}

				// RenameElement and ProcessQueue run on a pool thread; every control and
				// navigation change is marshalled back through BeginInvokeOnMainThread.
				await System.Threading.Tasks.Task.Run(() =>
				{
					try
					{

						SecureDrive.BL.Manager.BLManager.Instance.OperationList.RenameElement(file.key, pathNuovaLavagna, file.etag);
						DependencyService.Get<SecureDrive.IBackgroundService>().ProcessQueue();

						Device.BeginInvokeOnMainThread (() => 
							{
								Salva.IsEnabled = false;
								imBusy = false;
								this.DismissPopup (this); 

								// If App.FromDetail is set, the CloseDetail message is sent for a
								// listener to act on; the flag is reset in either case.
								if (App.FromDetail)
								{
									MessagingCenter.Send<string> ("RenamePage", "CloseDetail");
								}

								App.FromDetail = false;
							});
					}
					catch (Exception ex)
					{
						string message = string.Empty;

						Device.BeginInvokeOnMainThread (() => 
							{
								Salva.IsEnabled = true;
								NomeFileCartella.IsEnabled = true;
								imBusy = false;

								// The exception text is shown only in debug mode; otherwise a
								// generic message appears.
								if (App.IsDebugMode)
									message = "Errore: " + ex.Message;
								else
									message = "Si è verificato un errore durante la rinominazione";

								DependencyService.Get<IAlert> ().ShowAlert ("Rinomina", message, "OK"); 
							});
					}
				});



			}
		}

		void OnTextChanged (object sender, EventArgs e)
		{
			// abilita/disabilta il pulsante Salva a seconda del valore del campo Nome
			if (NomeFileCartella.Text.Length == 0)
			{
				// An emptied field turns pink with a required-field placeholder and disables
				// Rinomina.
				Salva.IsEnabled = false;
				NomeFileCartella.BackgroundColor = Color.FromHex("ffdddd");
				NomeFileCartella.Placeholder = "Campo obbligatorio";
			}
			else
			{
				Salva.IsEnabled = true;
				NomeFileCartella.BackgroundColor = Color.Transparent;
				NomeFileCartella.Placeholder = "Nome nuova cartella";
			}
		}

	}
}
