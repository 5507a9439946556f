/*
 * Models a skip list of hashed labels whose nodes link downward through Bottom and sideways
 * through Right. GetBasis recomputes labels recursively from Root, writing each non-proxy node's
 * label as a side effect, while proxy nodes contribute the label they already hold. ReplaceHash
 * changes file hashes in place without touching labels, so GetBasis must run again before its
 * effect shows. Clone deep-copies the node graph and rebuilds Leaf. Merge grafts another list's
 * search path onto this one at the deepest node the two paths share.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace SecureDrive.Model.Proof
{
	public class SkipList
	{
		public SkipList()
		{
			Leaf = new List<SkipListNode>();
		}
        
		public SkipListNode Root { get; set; }
		/// <summary>
		/// Nodes counted as leaves; Clone fills the copy's Leaf by matching height and pathname
		/// against this list.
		/// </summary>
		public List<SkipListNode> Leaf { get; set; }

		public string GetBasis(HashString HashMethod)
		{
			return Compute_Label(Root, HashMethod).ToLower();
		}

		/// <summary>
		/// Children are labelled before their parent. A height-0 node gets
		/// H(pathname+filehash+right.label), or H(filehash) when it has no right neighbour. A
		/// higher node gets H(bottom.label+right.label), or, with no right neighbour, its bottom's
		/// label copied unhashed.
		/// </summary>
		public string Compute_Label(SkipListNode self, HashString HashMethod)
		{
            string computation_desc = "";
            string previous_label = self.label;
            
			// A proxy's stored label passes up unchanged, so it must already be set by whoever
			// built the list.
			if (!self.isproxy)
			{
				if (self.height == 0)
				{
					if (self.Right != null)
					{
                        string right_label = Compute_Label(self.Right, HashMethod);
						
                        //Compute hash( pathname + filehash + self.right.label )
						self.label = h(HashMethod, self.pathname, self.filehash, right_label);
                        
                        //this is for debugging
                        computation_desc = String.Format("H(pathname={0}, filehash={1}, right.label={2}) - previus={3}", self.pathname.Replace("\0","\\0"), self.filehash, right_label, previous_label);
					}
					else
					{
						self.label = h(HashMethod, new string[] { self.filehash });

                        //this is for debugging
                        computation_desc = String.Format("H(filehash={0}) - previus={1}", self.filehash, previous_label);
					}
				}
				else
				{
					if (self.Right != null)
					{
                        string right_label = Compute_Label(self.Right, HashMethod);
                        // A non-proxy node above height 0 needs a Bottom, since it is recursed
                        // into here and below.
                        string lower_label = Compute_Label(self.Bottom, HashMethod);

                        self.label = h(HashMethod, lower_label, right_label);

                        //this is for debugging
                        computation_desc = String.Format("H(lower.label{0}, right.label={1} - previus={2}", lower_label, right_label, previous_label);
					}
					else
					{
                        // Copying without hashing lets a column of nodes with no right neighbours
                        // carry one lower label to the top.
                        self.label = Compute_Label(self.Bottom, HashMethod);

                        //this is for debugging
                        computation_desc = String.Format("H(lower.label={0}) - previus={1}", self.label, previous_label);
					}
				}

                string x1 = String.Format("(SkipListNode)Computed label of node ({0},{1}) = {2} as {3}", self.pathname.Replace("\0", "\\0"), self.height, self.label, computation_desc, previous_label);

			}

			return self.label;
		}

		/// <summary>
		/// Joins the arguments with no separator, hashes the result through the supplied delegate
		/// and lower-cases it; for example "a", "b", "c" hash the single string "abc".
		/// </summary>
		private string h(HashString method, params string[] args) //input can be many strings to be concatencate in a buffer and then hash
		{
            string x = "";
            
            for (int i = 0; i < args.Length; i++)
			{
                if (args[i] == "\0")
                {
                    x += System.Text.Encoding.UTF8.GetString(new byte[] { 0 }, 0, 1);
                }
                else
                {
                    x += args[i];
                }
			}

            //this is for debugging
            string x1 = string.Format("input= {0}", x.Replace("\0", "\\0"));

			return method(x).ToLower();
		}

		/// <summary>
		/// Copies every field and both links recursively, Bottom before Right. A copy joins the
		/// target list's Leaf when this list's Leaf holds a node of equal height and pathname,
		/// matched by value, not by reference.
		/// </summary>
		private SkipListNode CloneNode(SkipListNode node, SkipList list)
		{
			SkipListNode newnode = new SkipListNode();

			newnode.filehash = node.filehash;
			newnode.pathname = node.pathname;
			newnode.height = node.height;
			newnode.label = node.label;
			newnode.isplateau = node.isplateau;
			newnode.isproxy = node.isproxy;

			if (node.Bottom != null)
				newnode.Bottom = CloneNode(node.Bottom, list);

			if (node.Right != null)
				newnode.Right = CloneNode(node.Right, list);

			if (Leaf.Exists(x => x.height == node.height && x.pathname == node.pathname))
			{
				list.Leaf.Add(newnode);
			}

			return newnode;
		}

		/// <summary>
		/// Steps along the search path: down when Bottom exists and is not a proxy, otherwise right
		/// under the same test, otherwise null at the path's end.
		/// </summary>
		private SkipListNode NextNodeInPath(SkipListNode node)
		{
			if (node.Bottom != null && (!node.Bottom.isproxy))
				return node.Bottom;

			if (node.Right != null && (!node.Right.isproxy))
				return node.Right;

			return null;
		}

		/// <summary>
		/// Walks that path from node, not counting node itself, until a node of the given height
		/// appears, and returns null if the path ends first; from a height-3 node asking for height
		/// 1, it passes through height 2.
		/// </summary>
		private SkipListNode NextNodeInPathOfHeight(SkipListNode node, int height)
		{
			SkipListNode next = NextNodeInPath(node);

			if (next == null)
				return null;

			if (NextNodeInPath(node).height == height)
				return NextNodeInPath(node);

			return NextNodeInPathOfHeight(next, height);
		}


		/// <summary>
		/// Sets filehash on every node with the matching pathname, so a whole column changes at
		/// once; labels stay stale until Compute_Label runs.
		/// </summary>
		private void ReplaceNodeHash(SkipListNode node, string pathname, string filehash) 
		{
			// Post Order Traversal
			if (node.Bottom != null)
				ReplaceNodeHash(node.Bottom, pathname, filehash);

			if (node.Right != null)
				ReplaceNodeHash(node.Right, pathname, filehash);

			if (node.pathname == pathname)
				node.filehash = filehash;
		}

		public SkipList Clone()
		{
			SkipList list = new SkipList();

			list.Root = CloneNode(this.Root, list);

			return list;
		}

		public void ReplaceHash(string pathname, string filehash)
		{
			ReplaceNodeHash(Root, pathname, filehash);
		}

		/// <summary>
		/// Both roots must share pathname and height, since common is assigned only inside the
		/// first loop and is read right after it.
		/// </summary>
		public void Merge(SkipList list)
		{
			SkipListNode common = null;
			SkipListNode node1 = this.Root;
			SkipListNode node2 = list.Root;

			//find common root (also know as inner-root)

			while (node1 != null)
			{
				if (node1.pathname == node2.pathname && node1.height == node2.height)
				{
					common = node1;
					node1 = NextNodeInPath(node1);
					node2 = NextNodeInPath(node2);
				}
				else
					break;
			}

			// At the point of divergence, the slot that this list's path did not take receives the
			// other list's next node.
			if (common.Bottom == NextNodeInPath(common))
				common.Right = node2;
			else
				common.Bottom = node2;

			// Along the rest of this path, any node lacking a non-proxy right neighbour borrows
			// the node of equal height found further along the other list's path from node2.
			while (node1 != null)
			{
				SkipListNode node1Next = NextNodeInPath(node1);
				
				if (node1.Right == null || node1.Right.isproxy)
				{
					SkipListNode node2Next = NextNodeInPathOfHeight(node2, node1.height); // finds the next one with same height

					if (node2Next != null)
						node1.Right = node2Next;					
				}

				node1 = node1Next;
			}
		}
	}

	/// <summary>
	/// Height 0 is the bottom level, where Compute_Label hashes pathname and filehash; isproxy
	/// marks a node whose label is kept as stored and which the path walks skip.
	/// </summary>
	public class SkipListNode
	{
		public string filehash { get; set; }
		public string label { get; set; }
		public bool isplateau { get; set; }
		public string pathname { get; set; }
		public bool isproxy { get; set; }
		public int height { get; set; }
		public SkipListNode Bottom { get; set; }
		public SkipListNode Right { get; set; }
	}
}
