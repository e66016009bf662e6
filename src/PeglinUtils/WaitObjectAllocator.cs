using UnityEngine;

namespace PeglinUtils
{
	/// <summary>
	/// Yield object pool for the sake of disguising GC (garbage collection).
	/// </summary>
	public static  class WaitObjectAllocator
	{
		/// <summary>
		/// It's equal to `yield return new WaitForEndOfFrame()`.
		/// </summary>
		public static readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
	}
}
