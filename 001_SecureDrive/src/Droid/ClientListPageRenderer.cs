/*
 * Renders ClientListPage on Android by adding an inflated ClientListLayout view over the page. On
 * element change it publishes the page in the static Page field, which ClientListFragment uses for
 * its loading popup. It also copies IsClient into MainActivity.isClientList to choose which list
 * the fragment loads, and turns on up navigation in the action bar. Detaching removes
 * MainActivity.clientFragment.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using SecureDrive.Droid;
using SecureDrive.Extensions;
using SecureDrive.Model.ClientList;
using SecureDrive.Model.ConnectedClients;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SecureDrive.ClientListPage), typeof(ClientListPageRenderer))]
namespace SecureDrive.Droid
{
    public class ClientListPageRenderer : PageRenderer
    {
        Android.Views.View clientView;
        public static ClientListPage Page;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            base.OnElementChanged(e);

            Page = e.NewElement as ClientListPage;

            MainActivity activity = Context as MainActivity;

            ActionBar ab = activity.ActionBar;
            ab.SetDisplayShowHomeEnabled(true);
            ab.SetDisplayShowTitleEnabled(true);
            ab.SetDisplayHomeAsUpEnabled(true);
            ab.SetHomeButtonEnabled(true);

            MainActivity.Instance.isClientList = Page.IsClient;

            // The view is inflated only once per renderer and reused on later element changes.
            if (clientView == null)
            {
                clientView = activity.LayoutInflater.Inflate(Resource.Layout.ClientListLayout, this, false);
            }

            AddView(clientView);

            
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // Exactly specs force the child to the renderer's size: with l=0 and r=1080 the width
            // spec is exactly 1080.
            int msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            // Measure our main android layout
            clientView.Measure(msw, msh);
            //Use actual size of the page to compute what the layout gives us
            //Clients view will fit into our bounds
            clientView.Layout(0, 0, r - l, b - t);
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Commit only schedules the removal; it is not carried out before this method returns.
            MainActivity.Instance.FragmentManager.BeginTransaction().Remove(MainActivity.Instance.clientFragment).Commit();
        }

    }
}
