/*
 * Tree walker that gathers the non-null leaf of each defense branch it visits into Result. After
 * any capture, it hands the element on to the base walker.
 */
using System.Collections.Generic;

namespace ProcGenGame
{
    class TreeWalkerMissileFinder : TreeWalker
    {
        public List<TreeDefenseLeaf> Result { get { return mResult; } }

        /// <summary>
        /// Filled in visit order; nothing in this class clears it between walks.
        /// </summary>
        List<TreeDefenseLeaf> mResult = new List<TreeDefenseLeaf>();

        public TreeWalkerMissileFinder(TreeElement baseElement)
            : base(baseElement)
        {
        }

        public override void ProcessElement(TreeElement element)
        {
            if (element is TreeBranchDefense)
            {
                TreeBranchDefense b = (TreeBranchDefense)element;
                if (b.Leaf != null)
                    mResult.Add(b.Leaf);
            }
            base.ProcessElement(element);
        }
    }
}
