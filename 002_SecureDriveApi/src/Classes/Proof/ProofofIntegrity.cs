/*
 * ProofOfIntegrity groups ordered lists of ProofNode under string keys for one pathname and
 * operation, alongside an expected basis. A ProofNode may point to a ProxyNode, which repeats the
 * node's height, pathname, filehash and label fields.
 */
namespace SecureDrive.Api.Classes.Proof
{
    using System.Collections.Generic;

    public class ProofNode
    {
        public string filehash { get; set; }
        public string label { get; set; }
        public bool isplateau { get; set; }
        public string pathname { get; set; }
        public ProxyNode proxy { get; set; }
        /// <summary>
        /// A plain string; no set of allowed values is enforced here.
        /// </summary>
        public string proxy_side { get; set; }
        public int height { get; set; }
    }

    public class ProofOfIntegrity
    {
        public string pathname { get; set; }
        public string operation { get; set; }
        public IDictionary<string, List<ProofNode>> proofpaths { get; set; }
        public string expected_basis { get; set; }
    }

    public class ProxyNode
    {
        public int height { get; set; }
        public string pathname { get; set; }
        public string filehash { get; set; }
        public string label { get; set; }
    }
}
