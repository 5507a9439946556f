/*
 * Holds the integer client_id, the same type UnlinkClient accepts.
 */
namespace SecureDrive.Api.Classes
{
    public class LinkingClientReponse
    {
        public int client_id { get; set; }
    }
}
