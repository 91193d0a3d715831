/*
 * Declares the managed signatures and memory shapes used to call across a native boundary. The
 * delegate types describe function pointers whose arguments are raw pointers to native blocks.
 * sTelsalinInterfaces bundles the pointers to interface tables and the shared flags that many
 * delegates receive. Fixed-size opaque structs represent native records that managed code only
 * passes by address, and tagDelegates gathers one delegate field per callback. Nothing here has a
 * body, so the contract this code keeps is purely parameter order, pointer types, field order and
 * byte sizes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// pThis comes first and the interface block second, a leading pair that recurs across many
/// signatures below, so a native function bound to one of them must take its arguments in exactly
/// this order.
/// </summary>
internal unsafe delegate int del__Sync(void* pThis, sTelsalinInterfaces* sdyalog, void* s);

/// <summary>
/// tagGCHANDLE is 64 bytes, so arithmetic on these handle pointers steps in 64-byte units: handle +
/// 2 addresses 128 bytes past handle.
/// </summary>
internal unsafe delegate int del__ToString(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

/// <summary>
/// Unlike most signatures here it takes neither pThis nor the interface block, so it matches a
/// plain parameterless native function returning an int.
/// </summary>
internal delegate int del_CloseAppDomain();

/// <summary>
/// eventName is a char*, a pointer to 16-bit UTF-16 units, while argList is a byte*, so the two
/// strings differ in unit width and cannot be swapped.
/// </summary>
internal unsafe delegate int del_Component(void* pThis, void* form, tagGCHANDLE* hControl, void* evtHandler, tagGCHANDLE* dhDelegate, tagGCHANDLE* netParent, IUnknown* unkObj, char* eventName, byte* argList);

internal unsafe delegate int del_ConstAddRawLocalPocket(void* pThis, LOCALP* lp, uint _unnamed2);

/// <summary>
/// The last parameter is a pointer to a handle pointer, which lets the callee write a handle
/// address back into the caller's variable.
/// </summary>
internal unsafe delegate int del_ConstArrayCellToRef(void* pThis, LOCALP* localp, tagGCHANDLE* tutils_ref, tagGCHANDLE** __unnamed003);

internal unsafe delegate int del_ConstAssignInt(void* pThis, LOCALP* lp, int int1);

internal unsafe delegate int del_ConstAssignLocalLocal(void* pThis, LOCALP* lp1, LOCALP* lp2);

internal unsafe delegate int del_ConstAssignPocketInt(void* pThis, LOCALP* pocket, int __unnamed002);

internal unsafe delegate int del_ConstAssignRefArray(void* pThis, LOCALP* localp, tagGCHANDLE** tutils_ref);

internal unsafe delegate int del_ConstAssignRefLocalStructure(void* pThis, tagGCHANDLE* ref1, LOCALP* localp);

internal unsafe delegate int del_ConstAssignRefStructArray(void* pThis, tagGCHANDLE* ref1, LOCALP* localp);

internal unsafe delegate int del_ConstAssignRefStructure(void* pThis, tagGCHANDLE* ref1, LOCALP* localp);

/// <summary>
/// i8 is a 64-bit long, so the full signed 64-bit range crosses without truncation, unlike the
/// 32-bit int1 of del_ConstAssignInt.
/// </summary>
internal unsafe delegate int del_ConstAssignS8(void* pThis, LOCALP* lp, long i8);

internal unsafe delegate int del_ConstAssignU1Array(void* pThis, LOCALP* arg, tagGCHANDLE* __unnamed003);

internal unsafe delegate int del_ConstCopyStructure(void* pThis, LOCALP* __unnamed001, LOCALP* __unnamed002);

internal unsafe delegate int del_ConstDeleteLocalPocket(void* pThis, LOCALP* __unnamed001);

internal unsafe delegate int del_ConstGetIndexProperty(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* __unnamed002, LOCALP* __unnamed003, LOCALP* __unnamed004);

internal unsafe delegate int del_ConstGetRank(void* pThis, LOCALP* arg1, LOCALP* rank);

/// <summary>
/// Returns a LOCALP pointer directly instead of an int, so the caller takes the result from the
/// return value rather than from an output parameter.
/// </summary>
internal unsafe delegate LOCALP* del_ConstGetStructureArgFromLocalStructure(void* pThis, LOCALP* lp, int sall);

internal unsafe delegate int del_ConstGetTypeOf(void* pThis, LOCALP* __unnamed001, LOCALP* __unnamed002);

internal unsafe delegate int del_ConstInstallNetValue(void* pThis, tagGCHANDLE* handle, LOCALP* pocket);

internal unsafe delegate int del_ConstIsRefArray(void* pThis, LOCALP* localp);

internal unsafe delegate int del_ConstLoadFromPocket(void* pThis, LOCALP* argUtils, sStructMemberInfo* psi);

internal unsafe delegate int del_ConstMakeGeneric(void* pThis, LOCALP* __unnamed001, LOCALP* __unnamed002, LOCALP * __unnamed003);

/// <summary>
/// n is a 64-bit unsigned count, so sizes beyond the 32-bit range fit; del_ConstMemCopyX adds the
/// interface block in front of the same lp, mem, n triple.
/// </summary>
internal unsafe delegate int del_ConstMemCopy(void* pThis, LOCALP* lp, byte* mem, ulong n);

internal unsafe delegate int del_ConstMemCopyX(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, byte* mem, ulong n);

internal unsafe delegate int del_ConstPocketToType(void* pThis, LOCALP* __unnamed001, LOCALP* tutils, int ec);

internal unsafe delegate int del_ConstpLocalToEnum(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

internal unsafe delegate tagGCHANDLE* del_CreatePHTaskException(void* pThis, LOCALP* __unnamed001, PH_TASK* __unnamed002, sStructMemberInfo* __unnamed003);

internal unsafe delegate int del_CrtToGeneral(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE** handle, tagGCHANDLE* type);

internal unsafe delegate int del_ErrorFound(void* pThis, sTelsalinInterfaces* sdyalog, int __unnamed002, int __unnamed003);

/// <summary>
/// Returns an int pointer and writes the number of entries through numtargets, so the two must be
/// used together, since the returned pointer carries no length of its own.
/// </summary>
internal unsafe delegate int* del_FindRegisterTargets(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ti, tagGCHANDLE* hMember, int* numtargets);

internal unsafe delegate int del_FormGetProperty(void* pThis, void* __unnamed001, uint __unnamed002, LOCALP* __unnamed003, LOCALP* __unnamed004);

internal unsafe delegate int del_FreeNetThread(void* pThis);

internal unsafe delegate int del_Get(void* pThis, sTelsalinInterfaces* sdyalog, PopupModeInfo* info, int isnew);

internal unsafe delegate tagGCHANDLE* del_GetBridge_IDispatch_Interface(void* pThis, sTelsalinInterfaces* sdyalog);

internal unsafe delegate int del_GetDataTableContents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags);

internal unsafe delegate int del_GetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

/// <summary>
/// cp and len describe a caller-owned UTF-16 buffer and its length, and full is an int rather than
/// a bool, so it crosses as a 32-bit value.
/// </summary>
internal unsafe delegate int del_GetDesc(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* cp, int len, int full);

internal unsafe delegate int del_GetEventArgs(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args, tagGCHANDLE** iargs, tagGCHANDLE** imethod);

internal unsafe delegate int del_GetEventHandler(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int idx, tagGCHANDLE* events, char* name);

/// <summary>
/// elsize is a uint and mlen an int, both four bytes wide, so swapping them would still bind
/// without error yet pass the wrong values.
/// </summary>
internal unsafe delegate int del_GetExceptionMessage(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* cp, uint elsize, int mlen);

internal unsafe delegate int del_GetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args);

/// <summary>
/// len is a 64-bit ulong while the result is a uint, the same uint return shape that
/// del_GetTypeFlags uses.
/// </summary>
internal unsafe delegate uint del_GetMemberFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, ulong len);

internal unsafe delegate int del_GetMembers(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp, int classes, int NonPublic, char* cp);

internal unsafe delegate int del_GetMethodDisplayForm(void* pThis, sTelsalinInterfaces* sdyalog, GetMethodDisplayFormArgs* args);

internal unsafe delegate tagGCHANDLE* del_GetMyType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ptype, tagGCHANDLE* ac, char* name);

internal unsafe delegate int del_GetNthStackSection(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, int n);

internal unsafe delegate int del_GetProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args);

internal unsafe delegate tagGCHANDLE* del_GetTypeBuilder(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

internal unsafe delegate uint del_GetTypeFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

internal unsafe delegate tagGCHANDLE* del_GetTypeOf(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name);

internal unsafe delegate int del_InSysError(void* pThis, sTelsalinInterfaces* sdyalog, int code, int err);

internal unsafe delegate int del_InUse(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

internal unsafe delegate int del_InstallMetaDataForType(void* pThis, sTelsalinInterfaces* sdyalog, char* type);

internal unsafe delegate int del_IsInterfaceMethod(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, char* name);

/// <summary>
/// The call yields three results at once: the int return, an int written through fnsyn and a handle
/// pointer written through list.
/// </summary>
internal unsafe delegate int del_IsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name, int* fnsyn, tagGCHANDLE** list, int flags);

/// <summary>
/// The U1 marshalling reads the returned bool from a single byte; without it a delegate's bool
/// defaults to a four-byte value and the three bytes above a one-byte native result would be read
/// as well.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal unsafe delegate bool del_IsNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name);

internal unsafe delegate int del_IsType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* cp, tagGCHANDLE** handle);

internal unsafe delegate int del_IsTypeOrNamespace(void* pThis, sTelsalinInterfaces* sdyalog, char* list);

internal unsafe delegate int del_ListAllMetaData(void* pThis, sTelsalinInterfaces* sdyalog);

/// <summary>
/// Returns a handle pointer rather than a status, as del_LoadAssemblies, del_NetControlLoad,
/// del_NewNamespace and del_NewWorkspace also do; del_NetControlLoad additionally hands back a
/// second handle through Inner.
/// </summary>
internal unsafe delegate tagGCHANDLE* del_Load(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, tagGCHANDLE* type, LOCALP* Args);

internal unsafe delegate tagGCHANDLE* del_LoadAssemblies(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* domain, tagGCHANDLE* ac, char* names);

/// <summary>
/// ebuf and elen give a caller-owned UTF-16 buffer with a 64-bit length, while read is a 32-bit
/// int.
/// </summary>
internal unsafe delegate int del_LoadAssembly(void* pThis, sTelsalinInterfaces* sdyalog, char* file, int read, char* ebuf, ulong elen);

internal unsafe delegate int del_NameIsEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name);

internal unsafe delegate int del_NetControlGetIUnknown(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, IUnknown** ptr);

internal unsafe delegate tagGCHANDLE* del_NetControlLoad(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, LOCALP* args, tagGCHANDLE** Inner);

internal unsafe delegate int del_NewDataBoundHandler(void* pThis, sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info);

internal unsafe delegate tagGCHANDLE* del_NewNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hWS, tagGCHANDLE* hNS, LOCALP* Class, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* asms, uint flags);

/// <summary>
/// ptrs is a 64-bit long, wide enough to hold a full pointer-sized value in a 64-bit process.
/// </summary>
internal unsafe delegate tagGCHANDLE* del_NewWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, tagDYALOGWORKSPACEINFO* info, long ptrs);

internal unsafe delegate int del_OutputDebugText(void* pThis, sTelsalinInterfaces* sdyalog, char* sp);

internal unsafe delegate int del_RaiseEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args);

internal unsafe delegate Pocket* del_ReadUnicodeFile(void* pThis, sTelsalinInterfaces* sdyalog, char* file, int bytes_to_read);

internal unsafe delegate int del_ReleaseSemaphore(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* semaphore);

internal unsafe delegate int del_RemoveAllEvents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* events);

/// <summary>
/// res comes after both operand handles and fn comes last; del_RunmOperator keeps the same shape
/// with only the right-hand handle hr and no result pointer.
/// </summary>
internal unsafe delegate int del_RunOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* res, int fn);

internal unsafe delegate int del_RunmOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hr, int fn);

internal unsafe delegate int del_SameReference(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* id1, tagGCHANDLE* id2);

internal unsafe delegate int del_SenseSearch(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, LOCALP* lp, char* quns, char* sp);

internal unsafe delegate int del_SetDataTableContents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags);

internal unsafe delegate int del_SetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

/// <summary>
/// space and classdef are WEAK_REFERENCE values passed by value, not by address, so their size is
/// part of the argument layout; name and fn are byte pointers like argList in del_Component.
/// </summary>
internal unsafe delegate int del_SetEventHandlerWeak(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int idx, tagGCHANDLE* events, WEAK_REFERENCE space, WEAK_REFERENCE classdef, byte* name, byte* fn);

internal unsafe delegate int del_SetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args);

internal unsafe delegate int del_SetProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args, int indexable);

/// <summary>
/// Like del_CloseAppDomain it takes no pThis; its single argument is a 64-bit long, and it returns
/// nothing.
/// </summary>
internal delegate void del_SetThunks(long idyalog);

internal unsafe delegate int del_SetUnicodeTable(void* pThis, sTelsalinInterfaces* sdyalog, char* table);

/// <summary>
/// handle and len together describe a run of handle pointers with a 64-bit count, and up is a
/// 32-bit int flag.
/// </summary>
internal unsafe delegate int del_SortRefArray(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handle, ulong len, int up);

internal unsafe delegate int del_delObjectToPock(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* handle, int destroy);

internal unsafe delegate tagGCHANDLE* del_delPockToType(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise);

internal unsafe delegate tagGCHANDLE* del_delPockToTypes(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* types, int raise);

/// <summary>
/// A C# struct without a StructLayout attribute is laid out sequentially, so field order is the
/// memory layout; reordering, adding or removing a field shifts every later offset and breaks any
/// native code reading the same block.
/// </summary>
public unsafe struct sTelsalinInterfaces
{
    public IDYALOG* telsalin;
    public IDYALOGOBJECTS* objects;
    public IDYALOGMEMORYMANAGER* memory;
    public IDYALOGTRANSLATE* trans;
    public IDYALOGSYNC* sync;
    public IDYALOGMETADATA* meta;
    /// <summary>
    /// semap holds only a pointer, so the critical section lives outside this struct, and copying
    /// the struct shares that lock rather than duplicating it.
    /// </summary>
    public _RTL_CRITICAL_SECTION* semap;
    public tagGCHANDLE* interpreter;
    /// <summary>
    /// The eight pointers above take 64 bytes in a 64-bit process, and syserror and unloaded add
    /// two 32-bit ints, for 72 bytes in total.
    /// </summary>
    public int syserror;
    public int unloaded;
}

/// <summary>
/// mn has no readable field: Size fixes it at 8 bytes, and the private long fills that space and
/// gives 8-byte alignment, so managed code can only hold or pass its address.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct mn
{
    private long alignment;
}

/// <summary>
/// Has no field at all; Size = 8 alone makes it occupy 8 bytes instead of the single byte an empty
/// struct would otherwise take.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct del_CallBaseConstructor_del_unnamed007
{
}

/// <summary>
/// Of stat's 48 bytes, only the first 8 belong to a field; the remaining 40 are reserved by the
/// Size value alone and cannot be read from managed code.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
[UnsafeValueType]
internal struct stat
{
    private long alignment;
}

/// <summary>
/// 168 bytes is 21 eight-byte words, and a pointer to this type advances 168 bytes per element.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 168)]
[NativeCppClass]
internal struct strExecuteMethodArgs
{
    private long alignment;
}

/// <summary>
/// 24 bytes equals the 64-bit size of the COM DISPPARAMS record, which holds two pointers and two
/// 32-bit counts.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct tagDISPPARAMS
{
    private long alignment;
}

/// <summary>
/// Reaches managed code only by address, as the info argument of del_NewWorkspace, and reserves 80
/// bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
[NativeCppClass]
internal struct tagDYALOGWORKSPACEINFO
{
    private long alignment;
}

/// <summary>
/// Holds one delegate instance per callback, typed by the del_ signatures. A native function
/// pointer obtained from any of these delegates stays callable only while that delegate is
/// reachable, so whatever holds this struct must keep it alive for as long as native code may call
/// through it.
/// </summary>
internal struct tagDelegates
{
    public del_GetBridgeInfo GetBridgeInfo;
    public del_Load Load;
    public del_NameIsEvent NameIsEvent;
    public del_GetTypeFlags GetTypeFlags;
    public del_GetTypeBuilder GetTypeBuilder;
    public del_IsMember IsMember;
    public del_IsInterfaceMethod IsInterfaceMethod;
    public del_Destroy Destroy;
    public del_GetDesc GetDesc;
    public del_GetProperty GetProperty;
    public del_SetProperty SetProperty;
    public del_SetEventHandlerWeak SetEventHandlerWeak;
    public del_GetEventHandler GetEventHandler;
    public del_GetField GetField;
    public del_SetField SetField;
    public del_IsType IsType;
    /// <summary>
    /// Among the shown signatures, IsNamespace is the only entry that returns a one-byte bool
    /// rather than an int or a pointer.
    /// </summary>
    public del_IsNamespace IsNamespace;
    public del_IsTypeOrNamespace IsTypeOrNamespace;
    public del_NewWorkspace NewWorkspace;
    public del_NewNamespace NewNamespace;
    public del_EmitFunction EmitFunction;
    public del_EmitField EmitField;
    public del_EmitEvent EmitEvent;
    public del_RaiseEvent RaiseEvent;
    public del_GetEventArgs GetEventArgs;
    public del_FinalizeNamespace FinalizeNamespace;
    public del_FinalizeWorkspace FinalizeWorkspace;
    public del_CreateTelsalinException CreateTelsalinException;
    public del_CreateException CreateException;
    public del_CallBaseConstructor CallBaseConstructor;
    public del_GetMethodDisplayForm GetMethodDisplayForm;
    public del_ExecuteMethod ExecuteMethod;
    public del_BridgeStop BridgeStop;
    public del_LoadAssembly LoadAssembly;
    public del_LoadAssemblies LoadAssemblies;
    public del_Cast Cast;
    public del_Compact Compact;
    public del_ListAllMetaData ListAllMetaData;
    public del_InstallMetaDataForType InstallMetaDataForType;
    public del_InUse InUse;
    public del_DisplayException DisplayException;
    public del_GetExceptionMessage GetExceptionMessage;
    public del_SameReference SameReference;
    public del_GetTypeOf GetTypeOf;
    public del_ReadUnicodeFile ReadUnicodeFile;
    public del_DupHandle DupHandle;
    public del__Sync _Sync;
    public del__ToString _ToString;
    public del_InSysError InSysError;
    public del_Break Break;
    public del_GetConstructors GetConstructors;
    public del_SortRefArray SortRefArray;
    public del_EmitDestroy EmitDestroy;
    public del_EnumeratorCreate EnumeratorCreate;
    public del_EnumeratorGetNext EnumeratorGetNext;
    public del_EnumeratorGetAll EnumeratorGetAll;
    public del_RunOperator RunOperator;
    public del_RunmOperator RunmOperator;
    public del_GetBaseImplementation GetBaseImplementation;
    public del_ClearAppDomain ClearAppDomain;
    public del_GetNthStackSection GetNthStackSection;
    public del_delObjectToPock delObjectToPock;
    public del_FindMethodMatch FindMethodMatch;
    public del_FindBaseConstructorMatch FindBaseConstructorMatch;
    public del_FindPropMatch FindPropMatch;
    public del_delPockToType delPockToType;
    public del_delPockToTypes delPockToTypes;
    public del_CreateNetThread CreateNetThread;
    public del_AbortNetThread AbortNetThread;
    /// <summary>
    /// Unlike the shown entries around it, SetThunks takes no pThis and no interface block, only a
    /// single 64-bit value.
    /// </summary>
    public del_SetThunks SetThunks;
    public del_ExitApplication ExitApplication;
    public del_RemoveAllEvents RemoveAllEvents;
    public del_GetControlHandle GetControlHandle;
    public del_GetMembers GetMembers;
    public del_GetDefaultProperty GetDefaultProperty;
    public del_SetDefaultProperty SetDefaultProperty;
    public del_FindNetDefaultProp FindNetDefaultProp;
    public del_GetMyType GetMyType;
    public del_GetClassTree GetClassTree;
    public del_GetMemberFlags GetMemberFlags;
    public del_FindOverrideTargets FindOverrideTargets;
    public del_CheckThreadAbort CheckThreadAbort;
    public del_SetUnicodeTable SetUnicodeTable;
    public del_ClassImplementsMember ClassImplementsMember;
    public del_NetControlLoad NetControlLoad;
    public del_NetControlGetIUnknown NetControlGetIUnknown;
    public del_SetDataTableContents SetDataTableContents;
    public del_GetDataTableContents GetDataTableContents;
    public del_SenseSearch SenseSearch;
    public del_CreateTypedDelegate CreateTypedDelegate;
    public del_NewDataBoundHandler NewDataBoundHandler;
    public del_DataBoundSendChanged DataBoundSendChanged;
    public del_GetAppDomainHandle GetAppDomainHandle;
    public del_CallDispose CallDispose;
    public del_DumpObjectsToPocket DumpObjectsToPocket;
    public del_ReleaseSemaphore ReleaseSemaphore;
    public del_OutputDebugText OutputDebugText;
}

/// <summary>
/// 64 bytes equals the 64-bit size of the COM EXCEPINFO record, including its padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct tagEXCEPINFO
{
    private long alignment;
}

/// <summary>
/// Must be public, because the public struct sTelsalinInterfaces exposes a public tagGCHANDLE*
/// field, and C# rejects a public member whose type is less accessible than the member.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
public struct tagGCHANDLE
{
    private long alignment;
}

/// <summary>
/// 48 bytes matches the 64-bit layout of the Win32 MSG record, from the window handle through the
/// trailing point and private field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
internal struct tagMSG
{
    private long alignment;
}

/// <summary>
/// Reserves 456 bytes, 57 eight-byte words, none of which managed code can read.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 456)]
[NativeCppClass]
internal struct tagNET_FROM_APL
{
    private long alignment;
}

/// <summary>
/// Opaque native blocks that only the unused callbacks above take by pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct sStructMemberInfo
{
    /// <summary>
    /// As in the blocks above, the long is the only field, so the type is exactly 8 bytes, the
    /// width of one pointer in a 64-bit process.
    /// </summary>
    private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct PH_TASK
{
    /// <summary>
    /// PH_TASK reaches managed code only through the PH_TASK pointer of del_CreatePHTaskException.
    /// </summary>
    private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct PopupModeInfo
{
    /// <summary>
    /// PopupModeInfo arrives only by address through del_Get, alongside an int isnew flag.
    /// </summary>
    private long alignment;
}
