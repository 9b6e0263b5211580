#region using
using System;
using System.Collections.Generic;
#endregion

namespace Jalromex.AI
{
/// <summary>
/// Queues path requests and runs them one at a time through a single solver. A request is in
/// exactly one place: the current item, the pending list, or the completed map until it is claimed
/// or discarded.
/// </summary>
public class AstarManager<NODE> where NODE : class
{
    uint mNextId = 0;
    AstarSolver<NODE> mSolver = new AstarSolver<NODE>();

    AstarQueueElement<NODE> mCurrentItem = null;
    List<AstarQueueElement<NODE>> mPendingRequests = new List<AstarQueueElement<NODE>>();
    Dictionary<uint, AstarQueueElement<NODE>> mCompletedRequests = new Dictionary<uint, AstarQueueElement<NODE>>();

    public AstarManager()
    {}

    /// <summary>Publish a pathfinding request, with the specified parameters, and returns an identifier for that request</summary>
        /// <remarks>The solver will not try to find a path for this request until the Update() method has been called at least once.
        ///
        /// Callers can find out the current status of a request by calling CheckStatus().</remarks>
        public uint Enqueue( PathSpec<NODE> pathSpec )
    {
        // Ids wrap after uint.MaxValue, so an id is unique only while fewer than 2^32 requests are
        // outstanding.
        uint Id = NextId();
        AstarQueueElement<NODE> SearchItem = new AstarQueueElement<NODE>( Id, pathSpec );

        SearchItem.Status = PathStatus.Pending;
        mPendingRequests.Add( SearchItem );

        return Id;
    }

    /// <summary>Remove a pathfinding request from the queue, or discard the results of a completed request that has not been claimed.
        /// Calling this is option if you know a request is still in the queue and is not completed.</summary>
    public void Discard( uint id )
    {
        // if this query is currently being processed, discard it silently
        if( mCurrentItem != null && mCurrentItem.Id == id )
        {
            // Update throws if the solver is not IDLE when it dequeues the next item, so AbortPath
            // must leave the solver idle. Clearing mCurrentItem lets the next Update pull from the
            // queue.
            mSolver.AbortPath();
            mCurrentItem = null;
            return;
        }

        // first check if this request has been postprocessed - this should not normally be the case
        if( mCompletedRequests.ContainsKey( id ) )
        {
            mCompletedRequests.Remove( id );
            return;
        }

        // otherwise, see if it's stuck in the queue
        for( int I = 0; I < mPendingRequests.Count; I++ )
        {
            if( mPendingRequests[I].Id != id )
                continue;

            mPendingRequests.RemoveAt( I );
            break;
        }
    }

    /// <summary>
    /// queuePos is the index in the pending list, where 0 is next to run. It stays -1 for the
    /// current item, a completed item, or an unknown id.
    /// </summary>
    AstarQueueElement<NODE> Access( uint id, out int queuePos )
    {
        queuePos = -1;

        // check the current request first
        if( mCurrentItem != null && mCurrentItem.Id == id )
            return mCurrentItem;

        // next check if this request has been postprocessed and is waiting for the callers to retrieve the result
        if( mCompletedRequests.ContainsKey( id ) )
            return mCompletedRequests[id];

        // as a last resort, see if it's stuck in the queue. this is actually pretty slow, so hopefully it doesn't happen too often
        for( int I = 0; I < mPendingRequests.Count; I++ )
        {
            AstarQueueElement<NODE> Item = mPendingRequests[I];

            if( Item.Id != id )
                continue;

            queuePos = I;
            return Item;
        }

        return null;
    }

    /// <summary>Get's a unique identifier for the next pathfinding request</summary>
        /// <remarks>When you use AstarManager to find paths, it processes them one at a time. Each path that you request gets placed into a queue. The queue is then
        /// submitted to AstarSolver one at a time until completion. This method is used internally by AstarManager to find a unique identifier for each pathfinding
        /// request.
        ///
        /// This method returns the value of "mNextId". The next time it's called, it returns one greater than the previous value. Since we're storing it in a 32-bit
        /// unsigned integer, it wraps back to 0 after reaching its maximum value.</remarks>
        /// <returns>A unique uint value that can be used for finding a pathfinding result later</returns>
    uint NextId()
    {
        // The value is returned before the increment, e.g. uint.MaxValue is handed out and the
        // next call returns 0.
        uint RetVal = mNextId;

        if( mNextId == uint.MaxValue )
            mNextId = 0;
        else
            mNextId++;

        return RetVal;
    }

    /// <summary>Returns the list of nodes in the calculated path of a completed request, or null if the request has not completed.</summary>
        /// <remarks>If removeCompleted is true, the result is removed from the manager once it has been claimed.</remarks>
    public List<NODE> Claim( uint id, bool removeCompleted )
    {
        // Null means either not finished yet or an unknown id. Without removeCompleted the result
        // stays, and a later Claim returns it again.
        List<NODE> nodes = null;
        if( mCompletedRequests.ContainsKey( id ) )
        {
            AstarQueueElement<NODE> Element = mCompletedRequests[id];
            nodes = Element.Result;
            if( removeCompleted ) mCompletedRequests.Remove( id );
        }

        return nodes;
    }

    public PathStatus CheckStatus( uint id )
    {
        int availability;
        return CheckStatus( id, out availability );
    }

    public PathStatus CheckStatus( uint id, out int queuePos )
    {
        AstarQueueElement<NODE> Item = Access( id, out queuePos );

        if( Item != null )
            return Item.Status;

        // Unknown, discarded and claimed-and-removed ids all report NotFound.
        return PathStatus.NotFound;
    }

    /// <summary>This function updates the queries, as well as the internal solver.
        /// Call it once per engine update, as often as you please.</summary>
        /// <param name="iterations">The number of A* iterations to run in this tick.</param>
    public void Update( int iterations )
    {
        // Process takes iterations by ref and draws it down. Leftover budget moves straight on to
        // the next queued request in the same tick. The loop ends only when the budget reaches
        // zero or the queue is empty.
        while( iterations > 0 )
        {
            // if we don't have a current item, try and advance the queue & get a new one
            if( mCurrentItem == null )
            {
                // nothing to do, so return
                if( mPendingRequests.Count == 0 )
                    return;

                // Requests run first in, first out.
                mCurrentItem = mPendingRequests[0];
                mPendingRequests.RemoveAt( 0 );

                // paranoia: we should never have pulled a new item off the queue if the solver's still running
                if( mSolver.CurrentStatus != AstarSolver<NODE>.Status.IDLE )
                    throw new Exception( "AstarSolver in an inconsistent state - logic error" );
            }

            mCurrentItem.Status = PathStatus.Processing;

            // start the solver if necessary
            if( mSolver.CurrentStatus == AstarSolver<NODE>.Status.IDLE )
                mSolver.RequestPath( mCurrentItem.Spec );

            // get the solver to process for a bit
            bool finished = mSolver.Process( ref iterations );

            if( finished == true )
            {
                // if the search is complete, get the path and push it into the results map
                mCurrentItem.SetResult( mSolver.GetFinishedPath() );
                // Dictionary.Add throws on a duplicate key, so a result still unclaimed under the
                // same id would have to be gone before the counter comes round again.
                mCompletedRequests.Add( mCurrentItem.Id, mCurrentItem );
                mCurrentItem = null;
            }
        }
    }
}
}
