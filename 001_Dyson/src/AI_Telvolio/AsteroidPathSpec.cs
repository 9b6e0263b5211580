/*
 * Plugs asteroids into the generic A* search: the step cost and the heuristic both use DistanceTo,
 * and a node's neighbours come from the asteroid's Neighbours list.
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;


namespace ProcGenGame {
	class AsteroidPathSpec : PathSpec<Asteroid> {
		public AsteroidPathSpec(Asteroid start, Asteroid end) : base(start,end) {
		}

		public override bool AstarEndCondition(Asteroid currentNode) {
			return false; //Just keep searching until the open list is empty or we found a path
		}

		public override float AstarGetCostFromParent(Asteroid fromNode, Asteroid toNode) {
			return fromNode.DistanceTo(toNode);
		}

		public override List<Asteroid> AstarGetNodeNeighbours(Asteroid node) {
			return node.Neighbours;
		}

		/// <summary>
		/// Measures from the node being scored to EndNode, the goal passed to the base constructor.
		/// </summary>
		public override float AstarHeuristic(Asteroid currentNode) {
			return currentNode.DistanceTo(EndNode);
		}


		public override void RenderClosedNode(Asteroid node, Asteroid parent) {
			throw new Exception("The method or operation is not implemented.");
		}

		public override void RenderOpenNode(Asteroid node) {
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
