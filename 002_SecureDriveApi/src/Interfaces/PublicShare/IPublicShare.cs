/*
 * Inputs for creating, updating and mailing a public share; the update input carries the same
 * shared_enc_dek and duration as create, without the pathname.
 */
namespace SecureDrive.Api.Interfaces.PublicShare
{
    using System.Collections.Generic;

    public interface IPublicShareInput
    {
        string pathname { get; set; }
        byte[] shared_enc_dek { get; set; }
        long duration { get; set; }
    }

    public interface IShareMailInput
    {
        List<string> recipients { get; set; }
        string message { get; set; }
    }

    public interface IUpdatePublicShareInput
    {
        byte[] shared_enc_dek { get; set; }
        long duration { get; set; }
    }
}
