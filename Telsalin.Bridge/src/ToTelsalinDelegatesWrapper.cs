using System;

/// <summary>
/// ToTelsalinDelegatesWrapper is an object that allows to call some functions across appdomains.
/// </summary>
public unsafe class ToTelsalinDelegatesWrapper : MarshalByRefObject
{
    /// <summary>
	/// Returns the Thunks function pointer as a long.
    /// </summary>
    public long GetThunksAndStick()
    {
        // The pointer is returned as a long so it can be marshalled across application domains.
        return (long)AppDomainThunksImplementation.Thunks;
    }

    /// <summary>
    /// Sets the hostS_Telsalin interface pointer.
    /// </summary>
    public void SetHostSTelsalin(IntPtr idyalog)
    {
        // The pointer is passed as IntPtr across domains and cast back to the native interface
        // here.
        Module1.DataMarkupSetHostSTelsalin((sTelsalinInterfaces*)((void*)idyalog));
    }
}
