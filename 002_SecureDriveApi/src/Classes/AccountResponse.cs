/*
 * Holds account details as plain properties: status as an enum, space counters and quota as long,
 * and a role kept in a backing field.
 */
using SecureDrive.Api.Enum;

namespace SecureDrive.Api.Classes
{
    public class AccountResponse
    {
        /// <summary>
        /// Defaults to USER until set; the setter stores any value, null included, unchanged.
        /// </summary>
        private string _role = "USER";
        public status status { get; set; }
        public long used_space { get; set; }
        public long versioning_used_space { get; set; }
        public string email { get; set; }
        public string role
        {
            get { return _role; }
            set
            {
                _role = value;
            }
        }
        public long max_quota { get; set; }
        public int id { get; set; }
        public System.DateTime expiration_date { get; set; }
        public bool using_encryption { get; set; }
    }
}
