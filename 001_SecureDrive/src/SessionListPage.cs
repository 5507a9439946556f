/*
 * Builds a read-only list of sessions from three hard-coded Session records. Each row shows the
 * session name above a line of device icon, device name, location icon and location. Rows get
 * their values through bindings named by string, so each name passed to SetBinding has to match a
 * Session property. The list is created disabled, and its items are set once in the constructor.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SecureDrive.App;
namespace SecureDrive
{
	/// <summary>
	/// The labels hold fixed header text with no bindings: the session label in the row, the
	/// device and position labels in the inner stack.
	/// </summary>
	public class SessioneCell : ViewCell
	{
		/// <summary>
		/// The session label takes the left of the row with StartAndExpand, while the device and
		/// position labels stack vertically to its right.
		/// </summary>
		public SessioneCell()
		{
			var sessioneLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
			sessioneLabel.Text = "Sessione";


			var dispositivoLabel = new Label { HorizontalOptions = LayoutOptions.Start };
			dispositivoLabel.Text = "Dispositivo";

			var posizioneLabel = new Label { HorizontalOptions = LayoutOptions.Start };
			posizioneLabel.Text = "Posizione";

			var cellLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Horizontal,

				Children =
				{

					sessioneLabel,
				  new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.StartAndExpand,
										  Children = {dispositivoLabel, posizioneLabel} }
				}

			};
			View = cellLayout;
		}
	}

	public class SessionListPage : ContentPage
	{

		public SessionListPage()
		{
			// Each page builds its own list of the same three records; ListaSessioniClass takes no
			// input.
			var data = Session.ListaSessioniClass();

			var listView = new ListView
			{
				ItemsSource = data,
				IsEnabled = false,
				ItemTemplate = new DataTemplate(() =>
				{
					var sessioneLabel = new Label();
					sessioneLabel.SetBinding(Label.TextProperty, "Sessione");
					sessioneLabel.Font = Font.SystemFontOfSize(NamedSize.Large);

					var deviceIconImage = new Image { HorizontalOptions = LayoutOptions.Start };
					// Binds the image source to the file name stored in IconaDispositivo, e.g.
					// "iphone.png" for the first row.
					deviceIconImage.SetBinding(Image.SourceProperty, "IconaDispositivo");

					var dispositivoLabel = new Label();
					dispositivoLabel.SetBinding(Label.TextProperty, "Dispositivo");
					dispositivoLabel.Font = Font.BoldSystemFontOfSize(NamedSize.Medium);

					var positionIconImage = new Image { HorizontalOptions = LayoutOptions.Start };
					positionIconImage.SetBinding(Image.SourceProperty, "IconaPosizione");

					var posizioneLabel = new Label();
					posizioneLabel.SetBinding(Label.TextProperty, "Posizione");
					posizioneLabel.Font = Font.BoldSystemFontOfSize(NamedSize.Medium);

					return new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(15, 0, 0, 15),
							Orientation = StackOrientation.Vertical,
							Spacing = 15,
							Children =
							{
							  sessioneLabel,
							  new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, Spacing = 0,
								  Children = { deviceIconImage, dispositivoLabel,positionIconImage, posizioneLabel } }
							}
						}

					};
				})
			};

			Content = new StackLayout
			{
				BackgroundColor = Color.FromHex("E7E7E7"),
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = {
					  listView
					}
			};
		}

		/// <summary>
		/// Values are set only through the constructor; private setters keep each record fixed
		/// after creation.
		/// </summary>
		class Session
		{
			public Session(String Sessione, String Dispositivo, String Posizione, String IconaDispositivo, String IconaPosizione)
			{
				this.Sessione = Sessione;
				this.Dispositivo = Dispositivo;
				this.Posizione = Posizione;
				this.IconaDispositivo = IconaDispositivo;
				this.IconaPosizione = IconaPosizione;
			}

			public String Sessione { get; private set; }
			public String Dispositivo { get; private set; }
			public String Posizione { get; private set; }
			public String IconaDispositivo { get; private set; }
			public String IconaPosizione { get; private set; }

			/// <summary>
			/// Returns three fixed sessions that share the location "Roma,RM" and icon "local.png"
			/// and differ in device.
			/// </summary>
			public static List<Session> ListaSessioniClass()
			{
				return new List<Session> {
					new Session("Sessione Attuale","SecureDrive per Android","Roma,RM","iphone.png","local.png"),
					new Session("Safari su MaxOSX","MaxOSX","Roma,RM","mac.png","local.png"),
					new Session("SecureDrive Client","Windows","Roma,RM","windows_pc.png","local.png")
				};
			}
		}
	}
}
