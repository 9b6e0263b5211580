/*
 * Checks the queued pathfinder, which spreads its searches over Update calls, on a line of four
 * linked nodes plus one node with no links. Enqueue returns an id; CheckStatus reports the status
 * and the place in the queue; Claim hands out the path. Claim with true also removes the request.
 */
using Jalromex.AI;
using Xunit;

namespace Tests.Engine
{
	using Node = PathfindingTests.Node;
	using Spec = PathfindingTests.Spec;

	public class AstarManagerTests
	{
		// a - b - c - d in a line, and e on its own
		private Node a = new Node("a", 0, 0), b = new Node("b", 1, 0), c = new Node("c", 2, 0), d = new Node("d", 3, 0), e = new Node("e", 0, 5);

		/// <summary>
		/// xUnit makes a new instance for each test, so the links are made afresh and each test
		/// starts from the same graph.
		/// </summary>
		public AstarManagerTests()
		{
			a.Link(b, 1);
			b.Link(c, 1);
			c.Link(d, 1);
		}

		[Fact]
		public void QueuedRequestsAreSolvedInTurnAcrossUpdatesAndClaimed()
		{
			AstarManager<Node> manager = new AstarManager<Node>();
			uint found = manager.Enqueue(new Spec(a, d));
			uint lost = manager.Enqueue(new Spec(a, e));
			int queuePos;
			Assert.Equal(PathStatus.Pending, manager.CheckStatus(lost, out queuePos));
			// Queue places count from 0, so the second request is at place 1 behind the first.
			Assert.Equal(1, queuePos);

			// one iteration only starts the first search
			manager.Update(1);
			Assert.Equal(PathStatus.Processing, manager.CheckStatus(found));
			Assert.Equal(PathStatus.Pending, manager.CheckStatus(lost, out queuePos));
			Assert.Equal(0, queuePos);
			// Claiming a request that is still processing returns null.
			Assert.Null(manager.Claim(found, true));

			// the rest of one tick's iterations go on to the next request
			manager.Update(100);
			Assert.Equal(PathStatus.CompletedSuccess, manager.CheckStatus(found));
			// e has no links, so the search from a to e ends in failure rather than staying
			// pending.
			Assert.Equal(PathStatus.CompletedFailure, manager.CheckStatus(lost));

			// Claim with false leaves the result in place, so the same path can be claimed again.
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

			// Update(1) has already started running; waiting had not started. Both are dropped and
			// then report NotFound, and the next Update still solves kept.
			manager.Discard(running);
			manager.Discard(waiting);
			Assert.Equal(PathStatus.NotFound, manager.CheckStatus(running));
			Assert.Equal(PathStatus.NotFound, manager.CheckStatus(waiting));

			manager.Update(100);
			Assert.Equal(new[] { b, c }, manager.Claim(kept, true));
		}
	}
}
