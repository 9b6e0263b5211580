#region using
using System;
using System.Collections.Generic;
#endregion

namespace Jalromex.AI
{
/// <summary>One path request waiting in, or finished by, the AstarManager queue</summary>
public class AstarQueueElement<NODE> where NODE : class
{
    uint mId;
    PathSpec<NODE> mSpec;
    PathStatus mStatus = PathStatus.Created;
    List<NODE> mResult = null;

    public AstarQueueElement( uint id, PathSpec<NODE> spec )
    {
        mId = id;
        mSpec = spec;
    }

    public uint Id { get { return mId; } }
    public PathSpec<NODE> Spec { get { return mSpec; } }
    public PathStatus Status { get { return mStatus; } set { mStatus = value; } }
    public List<NODE> Result { get { return mResult; } }

    /// <summary>Stores the solver's path (null when it found none) and marks the request completed</summary>
    public void SetResult( List<NODE> path )
    {
        mResult = path;
        mStatus = path != null ? PathStatus.CompletedSuccess : PathStatus.CompletedFailure;
    }
}
}
