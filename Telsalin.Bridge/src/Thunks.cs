/*
 * Builds the native callback table the engine uses to call into .NET. Each delegate becomes an
 * unmanaged function pointer and is written, in parameter order, into a block taken from
 * ProcessAlloc. The engine's pThis object address goes in the slot after the last pointer. The
 * @new method routes allocations of any size to the same ProcessAlloc. The table address comes
 * back as a long, and the first and last int parameters never enter the table.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native object whose address the engine passes back to every callback as pThis.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct AppDomainThunksNative
{
}

/// <summary>
/// The callback table the engine calls .NET through (stubs/TelsalinEngine/README.md).
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// C++ operator new: zeroed process memory.
	/// </summary>
	internal static unsafe void* @new(ulong size)
	{
		// The size goes to ProcessAlloc unchanged, so operator new and BuildCallbackTable draw
		// from the same allocator.
		return ProcessAlloc(size);
	}

	/// <summary>
	/// Builds the callback table: a block of function pointers for the delegates, in tagDelegates
	/// order, followed by the pThis the engine passes back (native). first and last are the
	/// table's bounds markers, both 0. Returns the block's address; zeroing its first slot
	/// invalidates it.
	/// </summary>
	internal static unsafe long BuildCallbackTable(AppDomainThunksNative* native, int first,
		del_GetBridgeInfo GetBridgeInfo,
		del_Load Load,
		del_NameIsEvent NameIsEvent,
		del_GetTypeFlags GetTypeFlags,
		del_GetTypeBuilder GetTypeBuilder,
		del_IsMember IsMember,
		del_IsInterfaceMethod IsInterfaceMethod,
		del_Destroy Destroy,
		del_GetDesc GetDesc,
		del_GetProperty GetProperty,
		del_SetProperty SetProperty,
		del_SetEventHandlerWeak SetEventHandlerWeak,
		del_GetEventHandler GetEventHandler,
		del_GetField GetField,
		del_SetField SetField,
		del_IsType IsType,
		del_IsNamespace IsNamespace,
		del_IsTypeOrNamespace IsTypeOrNamespace,
		del_NewWorkspace NewWorkspace,
		del_NewNamespace NewNamespace,
		del_EmitFunction EmitFunction,
		del_EmitField EmitField,
		del_EmitEvent EmitEvent,
		del_RaiseEvent RaiseEvent,
		del_GetEventArgs GetEventArgs,
		del_FinalizeNamespace FinalizeNamespace,
		del_FinalizeWorkspace FinalizeWorkspace,
		del_CreateTelsalinException CreateTelsalinException,
		del_CreateException CreateException,
		del_CallBaseConstructor CallBaseConstructor,
		del_GetMethodDisplayForm GetMethodDisplayForm,
		del_ExecuteMethod ExecuteMethod,
		del_BridgeStop BridgeStop,
		del_LoadAssembly LoadAssembly,
		del_LoadAssemblies LoadAssemblies,
		del_Cast Cast,
		del_Compact Compact,
		del_ListAllMetaData ListAllMetaData,
		del_InstallMetaDataForType InstallMetaDataForType,
		del_InUse InUse,
		del_DisplayException DisplayException,
		del_GetExceptionMessage GetExceptionMessage,
		del_SameReference SameReference,
		del_GetTypeOf GetTypeOf,
		del_ReadUnicodeFile ReadUnicodeFile,
		del_DupHandle DupHandle,
		del__Sync _Sync,
		del__ToString _ToString,
		del_InSysError InSysError,
		del_Break Break,
		del_GetConstructors GetConstructors,
		del_SortRefArray SortRefArray,
		del_EmitDestroy EmitDestroy,
		del_EnumeratorCreate EnumeratorCreate,
		del_EnumeratorGetNext EnumeratorGetNext,
		del_EnumeratorGetAll EnumeratorGetAll,
		del_RunOperator RunOperator,
		del_RunmOperator RunmOperator,
		del_GetBaseImplementation GetBaseImplementation,
		del_ClearAppDomain ClearAppDomain,
		del_GetNthStackSection GetNthStackSection,
		del_delObjectToPock delObjectToPock,
		del_FindMethodMatch FindMethodMatch,
		del_FindBaseConstructorMatch FindBaseConstructorMatch,
		del_FindPropMatch FindPropMatch,
		del_delPockToType delPockToType,
		del_delPockToTypes delPockToTypes,
		del_CreateNetThread CreateNetThread,
		del_AbortNetThread AbortNetThread,
		del_SetThunks SetThunks,
		del_ExitApplication ExitApplication,
		del_RemoveAllEvents RemoveAllEvents,
		del_GetControlHandle GetControlHandle,
		del_GetMembers GetMembers,
		del_GetDefaultProperty GetDefaultProperty,
		del_SetDefaultProperty SetDefaultProperty,
		del_FindNetDefaultProp FindNetDefaultProp,
		del_GetMyType GetMyType,
		del_GetClassTree GetClassTree,
		del_GetMemberFlags GetMemberFlags,
		del_FindOverrideTargets FindOverrideTargets,
		del_CheckThreadAbort CheckThreadAbort,
		del_SetUnicodeTable SetUnicodeTable,
		del_ClassImplementsMember ClassImplementsMember,
		del_NetControlLoad NetControlLoad,
		del_NetControlGetIUnknown NetControlGetIUnknown,
		del_SetDataTableContents SetDataTableContents,
		del_GetDataTableContents GetDataTableContents,
		del_SenseSearch SenseSearch,
		del_CreateTypedDelegate CreateTypedDelegate,
		del_NewDataBoundHandler NewDataBoundHandler,
		del_DataBoundSendChanged DataBoundSendChanged,
		del_GetAppDomainHandle GetAppDomainHandle,
		del_CallDispose CallDispose,
		del_DumpObjectsToPocket DumpObjectsToPocket,
		del_ReleaseSemaphore ReleaseSemaphore,
		del_OutputDebugText OutputDebugText,
		int last)
	{
		// The array order fixes each delegate's slot index, so it must list the delegates exactly
		// in the tagDelegates order the parameters follow. Moving or dropping one entry shifts
		// every later slot, and the engine then calls the wrong method.
		Delegate[] all = { GetBridgeInfo, Load, NameIsEvent, GetTypeFlags, GetTypeBuilder, IsMember, IsInterfaceMethod, Destroy, GetDesc, GetProperty, SetProperty, SetEventHandlerWeak, GetEventHandler, GetField, SetField, IsType, IsNamespace, IsTypeOrNamespace, NewWorkspace, NewNamespace, EmitFunction, EmitField, EmitEvent, RaiseEvent, GetEventArgs, FinalizeNamespace, FinalizeWorkspace, CreateTelsalinException, CreateException, CallBaseConstructor, GetMethodDisplayForm, ExecuteMethod, BridgeStop, LoadAssembly, LoadAssemblies, Cast, Compact, ListAllMetaData, InstallMetaDataForType, InUse, DisplayException, GetExceptionMessage, SameReference, GetTypeOf, ReadUnicodeFile, DupHandle, _Sync, _ToString, InSysError, Break, GetConstructors, SortRefArray, EmitDestroy, EnumeratorCreate, EnumeratorGetNext, EnumeratorGetAll, RunOperator, RunmOperator, GetBaseImplementation, ClearAppDomain, GetNthStackSection, delObjectToPock, FindMethodMatch, FindBaseConstructorMatch, FindPropMatch, delPockToType, delPockToTypes, CreateNetThread, AbortNetThread, SetThunks, ExitApplication, RemoveAllEvents, GetControlHandle, GetMembers, GetDefaultProperty, SetDefaultProperty, FindNetDefaultProp, GetMyType, GetClassTree, GetMemberFlags, FindOverrideTargets, CheckThreadAbort, SetUnicodeTable, ClassImplementsMember, NetControlLoad, NetControlGetIUnknown, SetDataTableContents, GetDataTableContents, SenseSearch, CreateTypedDelegate, NewDataBoundHandler, DataBoundSendChanged, GetAppDomainHandle, CallDispose, DumpObjectsToPocket, ReleaseSemaphore, OutputDebugText };
		// There is one 8-byte slot per delegate plus one for pThis, and 8 bytes is the size of an
		// IntPtr in a 64-bit process. For example, 3 delegates would need 8 * 4 = 32 bytes: slots
		// 0 to 2 for function pointers and slot 3 for pThis.
		IntPtr* table = (IntPtr*)ProcessAlloc((ulong)(8 * (all.Length + 1)));
		// A null delegate leaves a zero slot instead of failing. The function pointers do not keep
		// their delegates alive, so every delegate passed here must stay referenced for as long as
		// the engine may call through the table.
		for (int i = 0; i < all.Length; i++)
			table[i] = null == all[i] ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(all[i]);
		// pThis sits right after the last function pointer, at index all.Length, so its position
		// moves whenever delegates are added or removed.
		table[all.Length] = (IntPtr)native;
		// Nothing in this method frees the block or keeps any reference to it; the returned
		// address is the only way to reach it.
		return (long)table;
	}
}
