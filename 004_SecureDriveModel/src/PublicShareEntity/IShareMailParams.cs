/*
 * Declares a recipients list of strings and a message string.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.PublicShareEntity
{
    public interface IShareMailParams
    {
        List<string> recipients { get; set; }
        string message { get; set; }
    }
}
