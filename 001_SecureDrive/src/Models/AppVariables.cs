/*
 * SQLite-mapped record of the app's settings: two key strings, username, client ID, PIN, a
 * remember-me integer and an MK string.
 */
using SQLite;

namespace SecureDrive.Models
{
    public class AppVariables
    {
        /// <summary>
        /// Every new instance starts with ID 1, so records share that primary key unless ID is set.
        /// </summary>
        private int _id = 1;

        public AppVariables()
        {
        }

        [PrimaryKey]
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string PublicKey { get; set; }

        public string PrivateKey { get; set; }

        public string Username { get; set; }

        public string ClientID { get; set; }

        public string PIN { get; set; }

        public int RememberMe { get; set; }

        public string MK { get; set; }
    }
}
