/*
 * Collects every leaf hanging from a branch while the base tree walker visits the elements. The
 * results accumulate in Result and are never cleared, so reusing the finder adds to the earlier
 * list.
 */
using System.Collections.Generic;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Tao.OpenGl;

namespace Dyson {
	class TreeWalkerLeafFinder : TreeWalker {

		public List<TreeLeaf> Result {
			get { return mResult; }
		}

		private List<TreeLeaf> mResult = new List<TreeLeaf>();

		public TreeWalkerLeafFinder(TreeElement baseElement) : base(baseElement) {
		}

		public override void ProcessElement(TreeElement element) {
			if (element is TreeBranch) {
				TreeBranch branch = (TreeBranch)element;
				// Branches without a leaf and all non-branch elements add nothing.
				if (branch.Leaf != null) mResult.Add(branch.Leaf);
			}

			// The base call comes after the check, so the walk itself continues.
			base.ProcessElement(element);
		}
	}
}
