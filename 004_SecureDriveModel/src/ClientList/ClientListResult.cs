/*
 * Wraps a list of Client_List entries. Each entry adds a connected flag and nullable last_login
 * and link_date values to the client fields, so absent dates stay null.
 */
using System;
using System.Collections.Generic;

using SecureDrive.Model.Enum;

namespace SecureDrive.Model.ClientList
{
    public class ClientListResult
    {
        public List<Client_List> ClientList { get; set; }
    }

    public class Client_List
    {
        public int id { get; set; }
        public String hostname { get; set; }
        public String platform { get; set; }
        public statusClient status { get; set; }
        public Boolean connected { get; set; }
        public DateTime? last_login { get; set; }
        public DateTime? link_date { get; set; }
    }
}
