/*
 * Shows either the client list or the connected-session list in one ListView, chosen by
 * MainActivity.isClientList, which ClientListPageRenderer sets from its page. Each resume
 * registers the fragment in content_frame as MainActivity.clientFragment and reloads the list. The
 * reload raises a loading popup on ClientListPageRenderer.Page and resets both adapters. The
 * BLManager call and adapter creation then run on a worker thread. After the await, the adapter is
 * attached and the popup removed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using SecureDrive.BL.Manager;
using SecureDrive.Droid;
using SecureDrive.Extensions;
using SecureDrive.Model.ClientList;
using SecureDrive.Model.ConnectedClients;

namespace SecureDrive.Droid
{
    public class ClientListFragment : Android.App.Fragment
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ClientFragment, container, false);
        }

        public override void OnResume()
        {
            base.OnResume();
            // The cast throws if the fragment in content_frame is not a ClientListFragment.
            var clientFragment = (ClientListFragment)MainActivity.Instance.FragmentManager.FindFragmentById(Resource.Id.content_frame);
            MainActivity.Instance.clientFragment = clientFragment;
            GetClientList();
        }

        async void GetClientList()
        {
            var loadingPage = new LoadingPage("Caricamento in corso...");
            ClientListPageRenderer.Page.ShowPopup(loadingPage);

            List<Client_List> clientList = null;
            List<ConnectedClient> sessionList = null;
            ListView clientSessionList = null;
            // A failed call leaves no adapter: the list stays empty.
            MainActivity.Instance.ClientListAdapter = null;
            MainActivity.Instance.SessionListAdapter = null;


            // GetClientList is started from OnResume on the UI thread, so the code after this
            // await resumes there and can touch the ListView.
            await Task.Run(() => {

                clientSessionList = MainActivity.Instance.clientFragment.View.FindViewById<ListView>(Resource.Id.clientSessionList);

                if (MainActivity.Instance.isClientList)
                {
                    var operationResult = BLManager.Instance.GetClientList(false);
                    // Result is a nullable bool; only true builds an adapter, while null and false
                    // keep it null.
                    if (operationResult.Result.HasValue)
                    {
                        if (operationResult.Result.Value)
                        {
                            clientList = operationResult.Data.ClientList;
                            MainActivity.Instance.ClientListAdapter = new ClientListAdapter(MainActivity.Instance, clientList);
                        }
                    }
                } else
                {
                    var operationResult = BLManager.Instance.GetConnectedClient();

                    if (operationResult.Result.HasValue)
                    {
                        if (operationResult.Result.Value)
                        {
                            sessionList = operationResult.Data.connected_clients;
                            MainActivity.Instance.SessionListAdapter = new SessionListAdapter(MainActivity.Instance, sessionList);
                        }
                    }
                }

            });

            if (MainActivity.Instance.isClientList)
            {
                // The null-conditional call skips the notify when no adapter was built.
                MainActivity.Instance.ClientListAdapter?.NotifyDataSetChanged();
                clientSessionList.Adapter = MainActivity.Instance.ClientListAdapter;
            } else
            {
                MainActivity.Instance.SessionListAdapter?.NotifyDataSetChanged();
                clientSessionList.Adapter = MainActivity.Instance.SessionListAdapter;
            }


            // Passing the same LoadingPage lets DismissPopup take the same Android path that
            // ShowPopup took for it.
            ClientListPageRenderer.Page.DismissPopup(loadingPage);
        }
    }
}
