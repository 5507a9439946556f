/*
 * Client describes one client with nullable login and link times, and ClientList wraps a list of
 * them.
 */
using System;
using System.Collections.Generic;


namespace SecureDrive.Api.Classes.ClientList
{
    using Newtonsoft.Json;

	//Model
	public class Client
    {
        public int id { get; set; }
        public string hostname { get; set; }
        public string platform { get; set; }
        public string status { get; set; }
        public bool connected { get; set; }
        /// <summary>
        /// Nullable, so a client with no recorded login or link date holds null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? last_login { get; set; }
        public DateTime? link_date { get; set; }
    }

    public class ClientList
    {
        public IList<Client> clientList { get; set; }
    }

	//end Model
}
