/*
 * Supplies the A* callbacks for searching the RootNode graph. A node counts as the goal when it
 * compares equal to EndNode. DistanceTo gives both the step cost and the heuristic, so the
 * estimate is in the same units as the real cost. Neighbours come straight from each node, and the
 * open and closed rendering hooks are passed on to the node.
 */
using System.Collections.Generic;
using Jalromex.AI;

namespace ProcGenGame {
  class RootPathSpec : PathSpec<RootNode> {
    public RootPathSpec(RootNode start, RootNode end) : base(start, end) {}

    public override bool AstarEndCondition(RootNode currentNode) {
      return currentNode == EndNode;
    }

    public override float AstarGetCostFromParent(RootNode fromNode, RootNode toNode) {
      return fromNode.DistanceTo(toNode);
    }

    public override System.Collections.Generic.List<RootNode> AstarGetNodeNeighbours(RootNode node) {
      return node.Neighbours;
    }

    public override float AstarHeuristic(RootNode currentNode) {
      return currentNode.DistanceTo(this.EndNode);
    }

    public override void RenderOpenNode(RootNode node) {
      node.RenderOpenNode();
    }

    public override void RenderClosedNode(RootNode node, RootNode parent) {
      node.RenderClosedNode();
    }
  }
}
