using System;
using System.Collections.Generic;

namespace Jalromex.Core
{
	/// A list whose removals can be queued while it is being walked, then done together by ProcessDeferred
	public class DeferredList<T> : List<T>
	{
		public void RemoveDeferred(T item)
		{
			mPendingRemovals.Add(item);
		}

		public void ProcessDeferred()
		{
			foreach (T item in mPendingRemovals)
			{
				Remove(item);
			}
			mPendingRemovals.Clear();
		}

		private List<T> mPendingRemovals = new List<T>();
	}
}
