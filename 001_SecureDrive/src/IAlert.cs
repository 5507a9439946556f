/*
 * Platform alert contract: title, message and cancel-button text.
 */
using System;

namespace SecureDrive
{
    public interface IAlert
    {
        void ShowAlert(String Title, String Message, String Cancel);
    }
}
