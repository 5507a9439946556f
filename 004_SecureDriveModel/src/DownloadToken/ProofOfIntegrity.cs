/*
 * Holds an integrity proof for one pathname and operation, with proof paths keyed by string, and
 * turns each path into a linked SkipList of SkipListNode objects. CreateSkipLists must run after
 * proofpaths is set. It walks each path in order, so the first node becomes the list's leaf and
 * the last becomes its root. The results go into SkipListDictionary, which is created with ordinal
 * key ordering when missing.
 */
using System;
using System.Collections.Generic;
using SecureDrive.Model.Proof;

namespace SecureDrive.Model.DownloadToken
{
	public class ProofOfIntegrity
	{
		public String pathname { get; set; }
		public String operation { get; set; }
		public Dictionary<String, List<ProofNode>> proofpaths { get; set; }

		public String expected_basis { get; set; }

        public SortedDictionary<String, SkipList> SkipListDictionary { get; set; }

        public void CreateSkipLists()
        {
            // An existing dictionary is kept rather than replaced, so calling again with the same
            // keys makes Add throw ArgumentException.
            if (SkipListDictionary == null)
            {
                SkipListDictionary = new SortedDictionary<String, SkipList>(StringComparer.Ordinal);
            }

            // A null proofpaths throws here before any list is built.
            foreach (String Key in proofpaths.Keys)
            {
                SkipListNode Leaf = null;
                SkipListNode Node = null;

                foreach (ProofNode proofNode in proofpaths[Key])
                {
                    SkipListNode NewNode = new SkipListNode();
                    NewNode.filehash = proofNode.filehash;
                    NewNode.pathname = proofNode.pathname;
                    NewNode.height = proofNode.height;
                    NewNode.label = proofNode.label;
                    NewNode.isplateau = proofNode.isplateau;

                    // The proxy copies hash, pathname, height and label but not the plateau flag,
                    // and it is marked with isproxy.
                    if (proofNode.proxy != null)
                    {
                        SkipListNode NewProxy = new SkipListNode();
                        NewProxy.filehash = proofNode.proxy.filehash;
                        NewProxy.pathname = proofNode.proxy.pathname;
                        NewProxy.height = proofNode.proxy.height;
                        NewProxy.label = proofNode.proxy.label;
                        NewProxy.isproxy = true;

                        // Only the exact string "r" puts the proxy on the right. Any other value,
                        // including null, puts it below.
                        if (proofNode.proxy_side == "r")
                        {
                            NewNode.Right = NewProxy;
                        }
                        else
                        {
                            NewNode.Bottom = NewProxy;
                        }
                    }
                    // Each node links back to the one before it: through Right when that node is a
                    // plateau, otherwise through Bottom. Example: for the path [A, B(plateau), C],
                    // B.Bottom is A, C.Right is B, the leaf is A and the root is C.
                    if (Node != null)
                    {
                        if (Node.isplateau)
                        {
                            NewNode.Right = Node;
                        }
                        else
                        {
                            NewNode.Bottom = Node;
                        }

                    }
                    Node = NewNode;
                    if (Leaf == null)
                    {
                        Leaf = NewNode;
                    }
                }
                // For an empty path, Root stays null and null is added as the leaf.
                SkipList NewSkiplist = new SkipList();
                NewSkiplist.Root = Node;
                NewSkiplist.Leaf.Add(Leaf);
                SkipListDictionary.Add(Key, NewSkiplist);
                Node = null;
            }
        }

    }
}
