/*
 * Sets the page's title and its App.CurrentPage entry from the flag: true selects Client with an
 * authorised-clients title, and false selects Session with a session-list title.
 */
using Xamarin.Forms;
using System.Net.Http;

namespace SecureDrive
{
    public class ClientListPage : ContentPage
    {
        public bool IsClient { get; private set; }

        public ClientListPage(bool isClient)
        {
            IsClient = isClient;
            if (IsClient)
            {
                App.CurrentPage = App.CurrentPageEnum.Client;
                Title = "Client autorizzati";
            }
            else
            {
                App.CurrentPage = App.CurrentPageEnum.Session;
                Title = "Elenco sessioni";
            }
        }
    }
}
