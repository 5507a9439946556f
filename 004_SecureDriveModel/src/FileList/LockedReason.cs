/*
 * Pairs a message with a ServerTaskType value giving the reason.
 */
using SecureDrive.Model.Enum;
using System;

namespace SecureDrive.Model.FileList
{
    public class LockedReason
    {
        public string Message { get; set; }

        public ServerTaskType Type { set; get; }

    }
}
