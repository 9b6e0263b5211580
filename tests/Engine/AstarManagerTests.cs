using System.Collections.Generic;
using Jalromex.AI;
using Xunit;

namespace Tests.Engine
{
	public class AstarManagerTests
	{
		private class Node
		{
			public string Name;
			public List<Node> Links = new List<Node>();

			public Node(string name)
			{
				Name = name;
			}
		}

		// Unit steps, no heuristic: the search ends at EndNode
		private class Spec : PathSpec<Node>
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
				return 0;
			}

			public override List<Node> AstarGetNodeNeighbours(Node node)
			{
				return node.Links;
			}

			public override float AstarGetCostFromParent(Node fromNode, Node toNode)
			{
				return 1;
			}

			public override void RenderOpenNode(Node node)
			{
			}

			public override void RenderClosedNode(Node node, Node parent)
			{
			}
		}

		// a - b - c - d in a line, and e on its own
		private Node a = new Node("a"), b = new Node("b"), c = new Node("c"), d = new Node("d"), e = new Node("e");

		public AstarManagerTests()
		{
			a.Links.Add(b);
			b.Links.Add(a);
			b.Links.Add(c);
			c.Links.Add(b);
			c.Links.Add(d);
			d.Links.Add(c);
		}

		[Fact]
		public void QueuedRequestsAreSolvedInTurnAcrossUpdatesAndClaimed()
		{
			AstarManager<Node> manager = new AstarManager<Node>();
			uint found = manager.Enqueue(new Spec(a, d));
			uint lost = manager.Enqueue(new Spec(a, e));
			int queuePos;
			Assert.Equal(PathStatus.Pending, manager.CheckStatus(lost, out queuePos));
			Assert.Equal(1, queuePos);

			// one iteration only starts the first search
			manager.Update(1);
			Assert.Equal(PathStatus.Processing, manager.CheckStatus(found));
			Assert.Equal(PathStatus.Pending, manager.CheckStatus(lost, out queuePos));
			Assert.Equal(0, queuePos);
			Assert.Null(manager.Claim(found, true));

			// the rest of one tick's iterations go on to the next request
			manager.Update(100);
			Assert.Equal(PathStatus.CompletedSuccess, manager.CheckStatus(found));
			Assert.Equal(PathStatus.CompletedFailure, manager.CheckStatus(lost));

			Assert.Equal(new[] { a, b, c, d }, manager.Claim(found, false));
			Assert.Equal(new[] { a, b, c, d }, manager.Claim(found, true));
			Assert.Equal(PathStatus.NotFound, manager.CheckStatus(found));
			Assert.Null(manager.Claim(lost, true));
		}

		[Fact]
		public void DiscardedRequestsLeaveTheQueueAndTheSolverGoesOn()
		{
			AstarManager<Node> manager = new AstarManager<Node>();
			uint running = manager.Enqueue(new Spec(a, d));
			uint waiting = manager.Enqueue(new Spec(d, a));
			uint kept = manager.Enqueue(new Spec(b, c));
			manager.Update(1);

			manager.Discard(running);
			manager.Discard(waiting);
			Assert.Equal(PathStatus.NotFound, manager.CheckStatus(running));
			Assert.Equal(PathStatus.NotFound, manager.CheckStatus(waiting));

			manager.Update(100);
			Assert.Equal(new[] { b, c }, manager.Claim(kept, true));
		}
	}
}
