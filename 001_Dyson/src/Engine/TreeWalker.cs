/*
 * Visits a tree of elements depth first, processing each element's children before marking it
 * visited. It skips any child already visited, so an element reachable twice is handled once. Walk
 * clears the visited list and starts from the base element. TreeWalkerMissileFinder overrides the
 * per-element step to collect the leaves held by defence branches.
 */
using System.Collections.Generic;

namespace Dyson
{
    // You can subclass this to do things like find all the tree's missile defenders
    class TreeWalker
    {
        protected TreeElement mBaseElement;
        protected List<TreeElement> mVisitedElements = new List<TreeElement>();

        public TreeWalker(TreeElement baseElement)
        {
            mBaseElement = baseElement;
        }

        public void Walk()
        {
            mVisitedElements.Clear();
            ProcessElement(mBaseElement);
        }

        public virtual void ProcessElement(TreeElement element)
        {
            foreach (TreeElement child in element.Children)
            {
                if (!mVisitedElements.Contains(child))
                {
                    ProcessElement(child);
                }
            }

            mVisitedElements.Add(element);
        }
    }

    class TreeWalkerMissileFinder : TreeWalker
    {
        private List<TreeDefenseLeaf> mResult = new List<TreeDefenseLeaf>();
        public List<TreeDefenseLeaf> Result { get { return mResult; } }
        
        public TreeWalkerMissileFinder(TreeElement baseElement) : base(baseElement)
        {
        }

        public override void ProcessElement(TreeElement element)
        {
            if (element is TreeBranchDefense)
            {
                TreeBranchDefense tbd = (TreeBranchDefense)element;
                // Result is never cleared, so each Walk appends the leaves again.
                if (tbd.Leaf != null)
                {
                    mResult.Add(tbd.Leaf);
                }
            }

            base.ProcessElement(element);
        }
    }
}
