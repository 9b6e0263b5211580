using Jalromex.World;
using Jalromex.Debugging;
using Jalromex.Maths;
using Jalromex.Core;
using System.Collections.Generic;

namespace Jalromex.AI
{
    public enum PathStatus
    {
        NotFound,
        Created,
        Pending,
        Processing,
        CompletedSuccess,
        CompletedFailure,
    }

    /// <summary>
    /// An A* search through the nodes of a PathSpec, run a given number of
    /// iterations (node expansions) at a time, so that a long search can be
    /// spread over several frames.
    /// </summary>
    public class AstarSolver<NODE> where NODE : class
    {
        public enum Status
        {
            IDLE,
            SEARCHING,
        }

        private Status mStatus = Status.IDLE;
        private PathSpec<NODE> mSpec;
        private List<AstarWorkingNode<NODE>> mOpen = new List<AstarWorkingNode<NODE>>();
        private Dictionary<NODE, AstarWorkingNode<NODE>> mOpenNodes = new Dictionary<NODE, AstarWorkingNode<NODE>>();
        private HashSet<NODE> mClosed = new HashSet<NODE>();
        private List<NODE> mPath;

        public Status CurrentStatus
        {
            get { return mStatus; }
        }

        /// <summary>
        /// Starts a search from the spec's start node; it ends at the spec's end node
        /// or at the first node that meets the spec's end condition.
        /// </summary>
        public void RequestPath(PathSpec<NODE> spec)
        {
            // Clears any earlier search and its finished path, so a result must be read before the
            // next request.
            AbortPath();
            mSpec = spec;
            // The start node has no parent and zero cost.
            Open(new AstarWorkingNode<NODE>(spec.StartNode, null, 0, spec.AstarHeuristic(spec.StartNode)));
            mStatus = Status.SEARCHING;
        }

        /// <returns>True when the search has finished</returns>
        public bool Process(int maxIterations)
        {
            return Process(ref maxIterations);
        }

        /// <summary>
        /// Runs the search for up to the given number of iterations, and takes off those it used.
        /// </summary>
        /// <returns>True when the search has finished</returns>
        public bool Process(ref int iterations)
        {
            while (mStatus == Status.SEARCHING)
            {
                if (mOpen.Count == 0)
                {
                    // Open list ran dry without reaching the end, so no path; GetFinishedPath will
                    // return null.
                    Finish(null);
                    break;
                }
                // Checked after the empty test, so a search with nothing left to open finishes
                // even with no iterations remaining.
                if (iterations <= 0)
                    return false;
                iterations--;

                // Linear scan for the lowest TotalCost. On a tie the earliest added node wins.
                AstarWorkingNode<NODE> current = mOpen[0];
                foreach (AstarWorkingNode<NODE> wn in mOpen)
                {
                    if (wn.TotalCost < current.TotalCost)
                        current = wn;
                }
                mOpen.Remove(current);
                mOpenNodes.Remove(current.Node);

                // The goal test happens when a node is taken off the open list, not when it is
                // added.
                if (current.Node == mSpec.EndNode || mSpec.AstarEndCondition(current.Node))
                {
                    Finish(current);
                    break;
                }
                mClosed.Add(current.Node);

                foreach (NODE node in mSpec.AstarGetNodeNeighbours(current.Node))
                {
                    // A closed node is never reopened, even if a cheaper route to it turns up
                    // later.
                    if (mClosed.Contains(node))
                        continue;

                    float cost = mSpec.AstarGetCostFromParent(current.Node, node);
                    AstarWorkingNode<NODE> known;
                    if (mOpenNodes.TryGetValue(node, out known))
                    {
                        // An open node is replaced only by a strictly cheaper route; an equal cost
                        // keeps the older parent.
                        if (known.CostFromStart <= current.CostFromStart + cost)
                            continue;
                        // Only the list entry is removed here; Open overwrites the dictionary
                        // entry for the same node.
                        mOpen.Remove(known);
                    }
                    Open(new AstarWorkingNode<NODE>(node, current, cost, mSpec.AstarHeuristic(node)));
                }
            }
            // Also true when idle, that is before any request or after an abort.
            return true;
        }

        /// <returns>The nodes from start to end of the last finished search, or null if it found no path</returns>
        public List<NODE> GetFinishedPath()
        {
            return mPath;
        }

        /// <summary>
        /// Drops the search in progress, if any.
        /// </summary>
        public void AbortPath()
        {
            mOpen.Clear();
            mOpenNodes.Clear();
            mClosed.Clear();
            mSpec = null;
            mPath = null;
            mStatus = Status.IDLE;
        }

        private void Open(AstarWorkingNode<NODE> wn)
        {
            mOpen.Add(wn);
            mOpenNodes[wn.Node] = wn;
        }

        private void Finish(AstarWorkingNode<NODE> goal)
        {
            // AbortPath nulls mPath, so the path must be built after this call, not before.
            AbortPath();
            if (goal != null)
            {
                mPath = new List<NODE>(goal.PathLengthToHere);
                // Walks parent links back from the goal and inserts at the front, so the list runs
                // start to end. If the start is the goal, the path holds that one node.
                for (AstarWorkingNode<NODE> wn = goal; wn != null; wn = wn.ParentWN)
                    mPath.Insert(0, wn.Node);
            }
        }
    }
}
