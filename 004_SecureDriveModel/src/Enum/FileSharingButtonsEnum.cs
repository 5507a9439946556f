/*
 * Bit flags combined by OR, e.g. DELETE|LINKCOPY is 5; NONE is 0.
 */
using System;

namespace SecureDrive.Model.Enum
{
    [Flags]
    public enum FileSharingButtonsEnum
    {
        NONE = 0,
        DELETE = 1,
        RENEW = 2,
        LINKCOPY = 4,
        CANCEL = 8
    }
}
