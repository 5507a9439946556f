/*
 * Binds a list of linked clients to an Android list, one row per client showing hostname and
 * platform. Each row's menu icon opens a popup whose unlink item calls the server off the UI
 * thread. On success it removes that client from the list and redraws it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using SecureDrive.BL.Manager;
using SecureDrive.Model.ClientList;

namespace SecureDrive.Droid
{
    /// <summary>
    /// Adapter over the linked clients, the twin of SessionListAdapter; the row's menu icon offers
    /// unlinking the client, which then leaves the list.
    /// </summary>
    public class ClientListAdapter : BaseAdapter<Client_List>
    {
        private readonly Context _context;
        /// <summary>
        /// This is the caller's own list, not a copy, so Unlink's removal also changes the list the
        /// caller holds.
        /// </summary>
        List<Client_List> Clients;

        public ClientListAdapter(Context context, List<Client_List> client_List)
        {
            _context = context;
            Clients = client_List;
        }

        public override long GetItemId(int position)
        {
            // Row ids are just positions, so they shift when a client is removed.
            return position;
        }

        public override Client_List this[int position]
        {
            get
            {
                return Clients[position];
            }
        }

        public override int Count
        {
            get
            {
                return Clients.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Client_List c = Clients[position];
            // A new row is inflated on every call, so the click handler below is attached once, to
            // a fresh view.
            View view = _context.GetLayoutInflater().Inflate(Resource.Layout.ClientRow, null);
            view.FindViewById<TextView>(Resource.Id.NameClient).Text = c.hostname;
            view.FindViewById<TextView>(Resource.Id.Platform).Text = c.platform;
            // The handler captures c, so the menu acts on the client of the row it was created
            // for.
            view.FindViewById<ImageView>(Resource.Id.IconMenuClient).Click += (sender, e) =>
            {
                PopupMenu menu = new PopupMenu(_context, (View)sender);
                menu.Inflate(Resource.Menu.clientMenu);
                menu.MenuItemClick += (s, a) =>
                {
                    if (a.Item.ItemId == Resource.Id.scollega)
                    {
                        Unlink(c);
                    }
                };
                menu.Show();
            };
            return view;
        }

        /// <summary>
        /// The call blocks, so it runs off the UI thread; the row is removed after the await.
        /// </summary>
        async void Unlink(Client_List client)
        {
            bool unlinked = false;
            await Task.Run(() =>
            {
                unlinked = BLManager.Instance.UnlinkClient(client.id).Result == true;
            });
            // On failure the row stays and no message is shown.
            if (unlinked)
            {
                // The await resumes on the UI thread it started from, so the list is changed and
                // redrawn there.
                Clients.Remove(client);
                NotifyDataSetChanged();
            }
        }
    }
}
