/*
 * Holds the same six download fields as GetPublicShareEntityResult plus isInviata and shareid;
 * Boolean is the same type as bool.
 */
using System;

namespace SecureDrive.Model.PublicShareEntity
{
    public class ShareAndSendResult
    {
        public string download_url { get; set; }
        public long lmtime { get; set; }
        public string etag { get; set; }
        public string file { get; set; }
        public long size { get; set; }
        public string shared_enc_dek { get; set; }
        public Boolean isInviata { get; set; }
        public string shareid { get; set; }

    }
}
