/*
 * Builds the list row for a folder: a fixed folder icon in a 48-by-48 coloured box on the left
 * and, to its right, the item's name above its modification time. The labels bind to fileName and
 * lmtimeString, and the whole row's TranslationX binds to levelTranslationFolder, so each item can
 * shift its row sideways.
 */
namespace SecureDrive
{
    using Xamarin.Forms;
    using SecureDrive.Model.FileList;

    /// <summary>
    /// Folder cell.
    /// </summary>
    public class FolderCell : ViewCell
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the image already exists when the
        /// constructor places it in the first box.
        /// </summary>
        public Image image = new Image()
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Source = "folder.png",
            WidthRequest = 30,
            HeightRequest = 30
        };
        /// <summary>
        /// Null until CreateNameLayout runs from the constructor.
        /// </summary>
        public Label nameLabel;
        public Label dataLabel;

        public FolderCell()
        {
            StackLayout Cell_StackLayout_1;
            Cell_StackLayout_1 = new StackLayout
            {
                BackgroundColor = Color.FromHex("EAE5E5"),
                WidthRequest = 48,
                HeightRequest = 48,
                Children =
                {
                    image
                }
            };

            var Cell_StackLayout_2 = CreateNameLayout();
            var Cell_Final = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 2,
                BackgroundColor = Color.FromHex("FFF"),
                Children =
                {
                    Cell_StackLayout_1,
                    Cell_StackLayout_2
                }
            };

            // Bound on the outer layout so the icon and the text move together; the binding
            // resolves against the cell's BindingContext.
            Cell_Final.SetBinding(StackLayout.TranslationXProperty, "levelTranslationFolder");

            View = Cell_Final;
        }

        StackLayout CreateNameLayout()
        {
            var nameLayoutFont = new Font();
            // Font is a value type and WithSize returns a new Font, so the result has to be
            // reassigned.
            nameLayoutFont = nameLayoutFont.WithSize(18);
            nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("7A7A7A"),
                Font = nameLayoutFont
            };
            nameLabel.SetBinding(Label.TextProperty, "fileName");

           // Each label sits in its own box 20 high; the padding puts the name 4 from the left and
           // top, and the time 4 from the left and bottom.
           var nameLayout_StackLayout_1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 20,
                Padding = new Thickness(4,4,0,0),
                Children = { nameLabel }
            };

            var dataLayoutFont = new Font();
            dataLayoutFont = dataLayoutFont.WithSize(13);
            dataLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("D6D4D4"),
                Font = dataLayoutFont
            };
            dataLabel.SetBinding(Label.TextProperty, "lmtimeString");

            var nameLayout_StackLayout_2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(4,0,0,4),
                HeightRequest = 20,
                Children = { dataLabel }
            };

            var nameLayout_Final = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    nameLayout_StackLayout_1,
                    nameLayout_StackLayout_2
                }
            };

            return nameLayout_Final;
        }
    }
}
