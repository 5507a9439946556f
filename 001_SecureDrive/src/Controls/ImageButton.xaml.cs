/*
 * Two independent views. ImageButton carries only a Clicked event, which fires when a caller
 * invokes SendClicked. ImageButtonView lays out an image followed by a label in a padded
 * horizontal row inside a Frame, and keeps no state of its own: Text and Source read and write the
 * inner label and image directly.
 */
using System;
using Xamarin.Forms;

namespace SecureDrive.Controls
{
    public class ImageButton : View
    {
        public event EventHandler Clicked;

        public void SendClicked()
        {
            // The local copy means a handler removed on another thread between the check and the
            // call cannot cause a null call; with no subscribers nothing fires.
            EventHandler handler = Clicked;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public class ImageButtonView : ContentView
    {
        //Text
        Label testoBottone;
        Image immagineBottone;

        public ImageButtonView()
        {
            //Testo
            testoBottone = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            testoBottone.LineBreakMode = LineBreakMode.MiddleTruncation;

            immagineBottone = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Content = new Frame {
                Content = new StackLayout {
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        immagineBottone,
                        testoBottone,
                    }
                }
            };
        }

        //Implementa Proprietà
        //Stringa di testo passata
        public string Text
        {
            get { return testoBottone.Text; }
            set { testoBottone.Text = value; }
        }

        //Immagine passata
        public ImageSource Source
        {
            get { return immagineBottone.Source; }
            set { immagineBottone.Source = value; }
        }
    }

}
