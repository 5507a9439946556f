/*
 * Binds connected clients to list rows that show each client's hostname and platform, reusing
 * recycled row views together with their tag holders.
 */
using Android.Views;
using Android.Widget;
using Android.App;
using System.Collections.Generic;
using Android.Content;
using Java.Lang;
using SecureDrive.Model.ConnectedClients;

namespace SecureDrive.Droid
{
    public class SessionListAdapter : BaseAdapter<ConnectedClient>
    {
        private readonly Context _context;

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so Count and the rows follow later
        /// changes to it.
        /// </summary>
        public SessionListAdapter(Context context, List<ConnectedClient> session_List)
        {
            _context = context;
            Session_List = session_List;
        }

        /// <summary>
        /// The id is the row position, so an item's id changes when items before it are added or
        /// removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override ConnectedClient this[int position]
        {
            get
            {
                return Session_List[position];
            }
        }

        List<ConnectedClient> Session_List = new List<ConnectedClient>();

        public override int Count
        {
            get
            {
                return Session_List.Count;
            }
        }



        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ConnectedClient s = Session_List[position];
            View view = convertView;
            ConnectedListHolder holder;

            // A row is inflated only when none is recycled, and its menu icon is hidden at that
            // point; recycled rows keep the hidden icon.
            if (view == null)
            {
                view = _context.GetLayoutInflater().Inflate(Resource.Layout.ClientRow, null);
                view.FindViewById<ImageView>(Resource.Id.IconMenuClient).Visibility = ViewStates.Invisible;
                holder = new ConnectedListHolder();
                view.Tag = holder;
            }
            else
            {
                holder = (ConnectedListHolder)view.Tag;
            }
            // Points the holder at the current client, since a recycled row may have shown a
            // different one.
            holder.Session = s;
            view.FindViewById<TextView>(Resource.Id.NameClient).Text = s.hostname;
            view.FindViewById<TextView>(Resource.Id.Platform).Text = s.platform;
            return view;
        }


    }
}
