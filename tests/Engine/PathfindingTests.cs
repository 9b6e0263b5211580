using System;
using System.Collections.Generic;
using Jalromex.AI;
using Xunit;

namespace Tests.Engine
{
	public class PathfindingTests
	{
		internal class Node
		{
			public string Name;
			public float X, Y;
			public Dictionary<Node, float> Links = new Dictionary<Node, float>();

			public Node(string name, float x, float y)
			{
				Name = name;
				X = x;
				Y = y;
			}

			public void Link(Node other, float cost)
			{
				// Links go both ways with one cost.
				Links[other] = cost;
				other.Links[this] = cost;
			}
		}

		// Like Dyson's AsteroidPathSpec: the search ends at EndNode (the end condition is always false),
		// the heuristic is the straight distance to EndNode, and the rendering hooks throw.
		// AstarManagerTests uses it too.
		internal class Spec : PathSpec<Node>
		{
			public Spec(Node start, Node end)
				: base(start, end)
			{
			}

			public override bool AstarEndCondition(Node currentNode)
			{
				return false;
			}

			public override float AstarHeuristic(Node currentNode)
			{
				float dx = EndNode.X - currentNode.X, dy = EndNode.Y - currentNode.Y;
				// Every link here costs at least its straight length (B-C costs 4 for about 3.61),
				// so the heuristic never overestimates.
				return (float)Math.Sqrt(dx * dx + dy * dy);
			}

			public override List<Node> AstarGetNodeNeighbours(Node node)
			{
				return new List<Node>(node.Links.Keys);
			}

			public override float AstarGetCostFromParent(Node fromNode, Node toNode)
			{
				// The lookup throws KeyNotFoundException for a node not linked to fromNode.
				return fromNode.Links[toNode];
			}

			public override void RenderOpenNode(Node node)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public override void RenderClosedNode(Node node, Node parent)
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		private static string Names(List<Node> path)
		{
			return string.Join(",", path.ConvertAll(n => n.Name).ToArray());
		}

		[Fact]
		public void FindsTheCheapestPathOverSeveralSlices()
		{
			// S-A looks best at first and opens C dearly (1 + 10); the way through B reaches C for 2 + 4,
			// so C must be re-opened with B as parent. A greedy search would take S,A,C,G (cost 12).
			Node s = new Node("S", 0, 0), a = new Node("A", 1, 0), b = new Node("B", 0, 2);
			Node c = new Node("C", 3, 0), g = new Node("G", 4, 0);
			s.Link(a, 1);
			a.Link(c, 10);
			s.Link(b, 2);
			b.Link(c, 4);
			c.Link(g, 1);

			AstarSolver<Node> solver = new AstarSolver<Node>();
			solver.RequestPath(new Spec(s, g));

			// Two iterations do not finish the search, and Process returns false while searching.
			Assert.False(solver.Process(2));
			Assert.Equal(AstarSolver<Node>.Status.SEARCHING, solver.CurrentStatus);

			// AstarManager hands the iterations left over to the next request.
			int iterations = 100;
			Assert.True(solver.Process(ref iterations));
			// 97 is 100 less the 3 iterations this call used.
			Assert.Equal(97, iterations);
			Assert.Equal(AstarSolver<Node>.Status.IDLE, solver.CurrentStatus);
			// This path costs 2 + 4 + 1 = 7, against 12 through A.
			Assert.Equal("S,B,C,G", Names(solver.GetFinishedPath()));
		}

		[Fact]
		public void ReportsNoPathAsNullAndCanBeUsedAgain()
		{
			Node s = new Node("S", 0, 0), a = new Node("A", 1, 0), island = new Node("I", 5, 0);
			s.Link(a, 1);

			AstarSolver<Node> solver = new AstarSolver<Node>();
			solver.RequestPath(new Spec(s, island));
			Assert.True(solver.Process(60));
			Assert.Null(solver.GetFinishedPath());

			// The same solver takes a new request after a failed one.
			solver.RequestPath(new Spec(a, s));
			Assert.True(solver.Process(60));
			Assert.Equal("A,S", Names(solver.GetFinishedPath()));
		}
	}
}
