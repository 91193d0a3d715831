using System;
using System.Runtime.InteropServices;

/// <summary>
/// Handles: a 64-byte process-heap block whose first 8 bytes hold a GCHandle. The engine keeps
/// .NET objects only through these blocks. Saving null gives a valid handle with a null target.
/// </summary>
internal partial class Module1
{
	internal unsafe static tagGCHANDLE* DoSaveObject(object o, GCHandleType type)
	{
		tagGCHANDLE* h = AllocHandle();
		*(long*)h = (long)GCHandle.ToIntPtr(GCHandle.Alloc(o, type));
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
}
