/*
 * Carries a download URL and its expires value as a long, a ProofOfIntegrity, the allowed actions,
 * file bytes, and the encryption IV and key strings.
 */
using System;


namespace SecureDrive.Model.DownloadToken
{
    public class DownloadTokenResult
    {
        public String download_url { get; set; }
        public long expires { get; set; }
        public ProofOfIntegrity proof { get; set; }

        public DownloadTokenActions actions { get; set; }

        public byte[] file { get; set; }

        public String encryption_iv { get; set; }
        public String encryption_dek { get; set; }
	}
}
