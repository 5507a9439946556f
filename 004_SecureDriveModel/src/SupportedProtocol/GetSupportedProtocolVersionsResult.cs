/*
 * Holds the supported protocol versions as a list of strings.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.SupportedProtocol
{
    public class GetSupportedProtocolVersionsResult
    {
        public List<string> SupportedProtocolVersionsList { get; set; }
    }
}
