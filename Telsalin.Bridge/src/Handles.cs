using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Handles: a 64-byte process-heap block whose first 8 bytes hold a GCHandle. The engine keeps
/// .NET objects only through these blocks. Saving null gives a valid handle with a null target.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// The handles in use, for the diagnostic dump.
	/// </summary>
	static readonly HashSet<long> liveHandles = new HashSet<long>();

	internal unsafe static tagGCHANDLE* DoSaveObject(object o, GCHandleType type)
	{
		tagGCHANDLE* h = AllocHandle();
		*(long*)h = (long)GCHandle.ToIntPtr(GCHandle.Alloc(o, type));
		lock (liveHandles)
			liveHandles.Add((long)h);
		return h;
	}

	/// <summary>
	/// A weak handle, so the engine does not keep the instance alive.
	/// </summary>
	internal unsafe static tagGCHANDLE* SaveObjectWeak(object o)
	{
		return DoSaveObject(o, GCHandleType.Weak);
	}

	internal unsafe static bool IsValidHandle(tagGCHANDLE* h)
	{
		return null != h && 0 != *(long*)h;
	}

	/// <summary>
	/// Frees the GCHandle and the block; returns 0, or 1 when there was no handle.
	/// </summary>
	internal unsafe static int DestroyHandle(tagGCHANDLE* h)
	{
		if (null == h)
		{
			return 1;
		}
		if (0 != *(long*)h)
		{
			GCHandle.FromIntPtr((IntPtr)(*(long*)h)).Free();
			*(long*)h = 0;
		}
		lock (liveHandles)
			liveHandles.Remove((long)h);
		HeapFree(GetProcessHeap(), 0u, h);
		return 0;
	}

	/// <summary>
	/// A new (strong) handle to the same target.
	/// </summary>
	internal unsafe static tagGCHANDLE* DupSavedObject(tagGCHANDLE* h)
	{
		return SaveObject(GetSavedObject(h));
	}

	/// <summary>
	/// Diagnostic: a vector of the type names of the objects held by handles (at most max of them
	/// when max is positive; a null target shows as "null") into lp.
	/// </summary>
	internal unsafe static void CreateDumpObjectsPocket(void* vdyalog, void* lp, int max)
	{
		List<string> names = new List<string>();
		lock (liveHandles)
		{
			foreach (long h in liveHandles)
			{
				if (max > 0 && names.Count >= max)
					break;
				object o = GetSavedObject((tagGCHANDLE*)h);
				names.Add(null == o ? "null" : o.GetType().FullName);
			}
		}
		*(long*)lp = ObjectListToPock((sTelsalinInterfaces*)vdyalog, names);
	}
}
