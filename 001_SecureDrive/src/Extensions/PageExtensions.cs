/*
 * Shows and hides a popup page over a ContentPage, in a way that depends on the platform. On iOS
 * the page's content is swapped, on the main thread, for a RelativeLayout stacking the old
 * content, a translucent dark overlay and the popup's content. The old content's Id is kept in a
 * static field so that dismissing can put it back. On Android the page is pushed modally or handed
 * to IPopUpService instead. The static fields are shared by every page, and DismissPopup
 * re-enables the back button on every call.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SecureDrive.Extensions
{
    public static class PageExtensions
    {
        /// <summary>
        /// Holds one Id at a time; each show over a page that has content overwrites it.
        /// </summary>
        private static Guid contentId;
        public static bool IsPopupVisible = false;
        public static bool IsModalPopUp = false;

        private static void showPopUp(ContentPage instance, ContentPage popup)
        {
            var layout = new RelativeLayout();
            if (instance.Content != null)
            { 
                contentId = instance.Content.Id; 
                // The old content is moved into the layout and fills the whole parent, so it stays
                // visible under the overlay.
                layout.Children.Add(
                                            instance.Content, 
                                            Constraint.RelativeToParent(
                                                    (l) =>
                                                    {
                                                        return 0;
                                                    }
                                            ),
                                            Constraint.RelativeToParent(
                                                    (l) =>
                                                    {
                                                        return 0;
                                                    }
                                            ),

                                            Constraint.RelativeToParent(
                                                    (l) =>
                                                    {
                                                        return l.Width;
                                                    }
                                            ),
                                            Constraint.RelativeToParent(
                                                    (l) =>
                                                    {
                                                        return l.Height;
                                                    }
                                            )
                            );
            }
            
            // Added after the content, so it is drawn above it; an alpha of 200 out of 255 leaves
            // the content partly visible.
            layout.Children.Add(new StackLayout { BackgroundColor = Color.FromRgba(28, 28, 28, 200) }, Constraint.Constant(0)
                                                                 , Constraint.Constant(0)
                                                                 , Constraint.RelativeToParent(p => p.Width)
                                                                 , Constraint.RelativeToParent(p => p.Height));

            // With both size requests set, the popup keeps its requested size: on a 400x800 page a
            // 300x200 popup sits at x=(400-300)/2=50 and y=(800-200)/4=150. Otherwise it fills the
            // page.
            if (popup.Content.WidthRequest > 0 && popup.Content.HeightRequest > 0)
            {
                layout.Children.Add(popup.Content, Constraint.RelativeToParent(p => (p.Width - popup.Content.WidthRequest) / 2),
                Constraint.RelativeToParent(p => (p.Height - popup.Content.HeightRequest) / 4));
            }
            else
            {
                layout.Children.Add(popup.Content, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height)
                               );
            }

            // Only popup.Content is shown; the popup page itself is never pushed.
            instance.Content = layout;
            popup.Parent = instance;

            instance.ForceLayout();
        }

        private static void dismissPopUp(ContentPage instance)
        {
            if (instance.Content is RelativeLayout)
            {
                // Looks for the child carrying the stored Id; when the page had no content at show
                // time, none matches and the content goes back to null.
                var firstItem = 
                    (instance.Content as RelativeLayout).Children.Where(p => p.Id == contentId).FirstOrDefault();
                if (firstItem != null)
                {
                    instance.Content = firstItem;
                }
                else
                    instance.Content = null;
            }
            else
            {
                // Content that is not a RelativeLayout gets no swap; instead the page is sent as a
                // DismissPopup message, and any exception is ignored.
                try { MessagingCenter.Send<Page>(instance, "DismissPopup"); }
                catch (Exception ex) { }
            }

            instance.ForceLayout();
        }

        public static void ShowPopup(this ContentPage instance, ContentPage popup)
        {
            IsPopupVisible = true;

            // The platform checks are separate ifs, so on any other platform only the visibility
            // flag changes.
            if (Device.OS == TargetPlatform.iOS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    showPopUp(instance, popup);
                });
            }

            if (Device.OS == TargetPlatform.Android)
            {
                if (popup.GetType() == typeof(LoadingPage))
                {
                    if ((popup as LoadingPage).IsFromLoginPage)
                    {
                        // Disabled only for the modal login loading page; DismissPopup turns it
                        // back on.
                        App.EnableBackButton = false;
                        instance.Navigation.PushModalAsync(popup);
                    }
                    else
                        DependencyService.Get<IPopUpService>().ShowPopUp((popup as LoadingPage).GetMessageLoading());
                }
                else
                    DependencyService.Get<IPopUpService>().ShowPopUp("", popup);
            }
        }

        public static void DismissPopup(this ContentPage instance, ContentPage popup = null)
        {
            IsPopupVisible = false;
            if (Device.OS == TargetPlatform.iOS)
            {
                // Queued as ShowPopup's layout swap is, so it runs after a show still waiting.
                Device.BeginInvokeOnMainThread(() =>
                {
                    dismissPopUp(instance);
                });
            }

            if (Device.OS == TargetPlatform.Android)
            {
                try
                {
                    // On Android only a LoadingPage argument leads to a dismiss call; null or any
                    // other page only resets the flags.
                    if (popup != null)
                    {
                        if (popup.GetType() == typeof(LoadingPage))
                        {
                            if ((popup as LoadingPage).IsFromLoginPage)
                            {
                                instance.Navigation.PopModalAsync();
                            }
                            else
                                DependencyService.Get<IPopUpService>().DismissPopUp();
                        }
                    }
                }
                catch (Exception e)
                { }
            }

            App.EnableBackButton = true;
        }
    }
}
