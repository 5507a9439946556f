/*
 * Returns an upload URL together with the ProofOfIntegrity that belongs to the declared operation.
 */
using System;

using SecureDrive.Model.DownloadToken;

namespace SecureDrive.Model.DeclareOperationRequest
{
	public class DeclareOperationRequestResult
	{
		public String upload_url { get; set; }
		public SecureDrive.Model.DownloadToken.ProofOfIntegrity proof { get; set; }
	}
}
