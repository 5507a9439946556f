/*
 * A table cell showing a bold, large title label that starts as "Utilizzo" and is changed through
 * Text. On Android the label is light blue with a thin matching bar under it. On iOS it is dark
 * gray on a light gray background.
 */
using Xamarin.Forms;

namespace SecureDrive
{
    public class TitleCell : ViewCell
    {
        private Label lblText;

        public TitleCell()
        {
            var stack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };
            stack.Padding = new Thickness(0, 5, 5, 0);
            // Other platforms keep this default BoxView, with no color or size set, under the
            // label.
            BoxView sep = new BoxView();

            lblText = new Label() { Text = "Utilizzo" };
            if (Device.OS == TargetPlatform.Android)
            {
                lblText.TextColor = Color.FromHex("90D6F8");

                // The width request is far wider than any screen, so the two-unit bar stretches
                // across whatever width the layout allows.
                sep = new BoxView
                {
                    Color = Color.FromHex("90D6F8"),
                    HeightRequest = 2,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = 200000
                };
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                lblText.TextColor = Color.FromHex("404040");
            }
            lblText.Font = Font.BoldSystemFontOfSize(NamedSize.Large);           
            lblText.HorizontalOptions = LayoutOptions.FillAndExpand;
            stack.Children.Add(new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.StartAndExpand, 
                Children = { lblText, sep } });
            View = stack;
            // The background is set after View is assigned because it colors the whole outer
            // stack.
            if (Device.OS == TargetPlatform.iOS)
            {
                View.BackgroundColor = Color.FromHex("E0E0E0");
            }
        }

        /// <summary>
        /// Reads and writes go straight to the label, so setting Text updates the shown title.
        /// </summary>
        public string Text
        {
            get { return lblText.Text; }
            set { lblText.Text = value; }
        }
    }
}
