using System;

/// <summary>
/// Represents an object that hold the function pointers to all
/// the interfaces needed to call the functions in TelsalinSPs.
/// </summary>
public class AppDomainThunks
{
    /// <summary>
    /// Returns the VM function pointers block as a 64-bit integer.
    /// </summary>
	public static long Thunks
    {
        get { return AppDomainThunksImplementation.Thunks; }
    }
	
	/// <summary>
	/// Clears the first entry of the VM function pointers block.
	/// </summary>
	public static void Invalidate() 
    {
        // Zeroing the first 64-bit entry marks the whole block as invalid for later callers; the
        // block pointer must be valid.
        unsafe
        {
            *(long*)(void*)AppDomainThunksImplementation.Thunks = 0;
        }
    }

	/// <summary>
	/// Puts a INamespaceDisposer in a queue to be disposed when the AppDomain is unloaded.
	/// </summary>
	public static void AddNamespaceToDisposeList(INamespaceDisposer ns)
	{
		// Disposal is deferred until the application domain unloads.
		AppDomainThunksImplementation.AddNamespaceToDisposeList(ns);
	}
}
