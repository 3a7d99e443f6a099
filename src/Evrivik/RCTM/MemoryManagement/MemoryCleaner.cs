/*
 * Unloads Unity assets that nothing references any more, then forces a managed garbage collection.
 */
using UnityEngine;

namespace Evrivik.RCTM.MemoryManagement {

public class MemoryCleaner
{
	public MemoryCleaner ()
	{
	}

	// Garbage collect.
	public static void CleanMemory(  )
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

}

}
