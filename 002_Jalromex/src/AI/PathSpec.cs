using System.Collections.Generic;

namespace Jalromex.AI
{
	/// <summary>
	/// Wraps one search node with its parent link and running costs. A path is read back by
	/// following ParentWN until it is null.
	/// </summary>
	public class AstarWorkingNode<NODE> where NODE: class
	{
		public NODE Node									{ get { return mNode; } }
		public AstarWorkingNode<NODE> ParentWN				{ get { return mParentWN; } }
		public float CostFromParent							{ get { return mCostFromParent; } }
		public float EstCostToGoal							{ get { return mEstCostToGoal; } }
		public float CostFromStart							{ get { return mCostFromStart; } }
		public int PathLengthToHere							{ get { return mPathLengthToHere; } }
		/// <summary>
		/// This is the A* sum of cost so far and estimated remaining cost, e.g. 5 + 7 = 12.
		/// </summary>
		public float TotalCost								{ get { return CostFromStart + EstCostToGoal; } }
		
		public AstarWorkingNode(NODE node, AstarWorkingNode<NODE> parentWN, 
							float costFromParent, float estimatedCostToGoal)
		{
			mNode = node;
			mParentWN = parentWN;
			mCostFromParent = costFromParent;
			mEstCostToGoal = estimatedCostToGoal;

            // Cost and length build on the parent, so the parent must be fully built first.
            // Example: parent CostFromStart 3, PathLengthToHere 4, costFromParent 2 gives 5 and 5.
            if (mParentWN != null)
            {
                mPathLengthToHere = mParentWN.PathLengthToHere + 1;
                mCostFromStart = mParentWN.CostFromStart + mCostFromParent;
            }
            else
            {
                // A root counts as a one-node path at zero cost. Its costFromParent is stored but
                // never added.
                mPathLengthToHere = 1;
                mCostFromStart = 0;
            }
		}

		private NODE mNode;
		private AstarWorkingNode<NODE> mParentWN; // The parent node of this node
		private float mCostFromParent;			// Accumulated A* costs
		private float mEstCostToGoal;			// Accumulated A* costs
		private float mCostFromStart;			// Accumulated A* costs
		private int mPathLengthToHere;			// Path length in terms of nodes
	}
	
	/// <summary>
	/// A generically typed PathSpec that can be used with
	/// generically typed planners to generate paths in different
	/// spaces
	/// </summary>
	/// <typeparam name="NODE"></typeparam>
	public abstract class PathSpec<NODE> where NODE: class
	{
		public NODE StartNode							{ get { return mStartNode; } }
		public NODE EndNode								{ get { return mEndNode; } }

		/// <summary>
		/// Start and end stay null until a derived class sets them some other way.
		/// </summary>
		public PathSpec()
		{
			mStartNode = null;
			mEndNode = null;
		}

		public PathSpec(NODE start, NODE end)
		{
			mStartNode = start;
			mEndNode = end;
		}

		/// <summary>
		/// Check if the path-finding end-condition has been met.
		/// </summary>
		/// <param name="currentNode"></param>
		/// <returns></returns>
		public abstract bool AstarEndCondition(NODE currentNode);

		/// <summary>
		/// Returns an evaluation of the state of the current node, 
		/// using backtrack length and heuristic functions.
		/// </summary>
		/// <param name="currentNode"></param>
		/// <returns></returns>
		public abstract float AstarHeuristic(NODE currentNode);

		/// <summary>
		/// Returns a list of nodes adjacent to the given node
		/// </summary>
		public abstract List<NODE> AstarGetNodeNeighbours(NODE node);

		/// <summary>
		/// Returns the cost of moving from one node to the next
		/// </summary>
		public abstract float AstarGetCostFromParent(NODE fromNode, NODE toNode);

		/// <summary>
		/// Called when a node is opened for inspection. Rendering hooks.
		/// </summary>
		/// <param name="node"></param>
		public abstract void RenderOpenNode(NODE node);

		/// <summary>
		/// Called when a node becomes closed. Rendering hooks
		/// </summary>
		/// <param name="node"></param>
		/// <param name="parent"></param>
		public abstract void RenderClosedNode(NODE node, NODE parent);

		NODE mStartNode;
		NODE mEndNode;
	}
}
