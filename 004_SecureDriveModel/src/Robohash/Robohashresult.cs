/*
 * Holds image bytes in one property; the array reference is stored as given.
 */
using SecureDrive.Model.Enum;

namespace SecureDrive.Model.Robohash
{
    public class Robohashresult
    {
        public byte[] image { get; set; }
    }
}
