/*
 * Declares opaque value types that stand in for native structures by byte size alone, plus a class
 * that releases engine weak references, a namespace-disposal contract, and delegate types for
 * native-style entry points. Each struct holds one private field that only sets its alignment, and
 * its size comes from the StructLayout Size argument. Managed code therefore never reads their
 * contents and only passes pointers to them, for example LOCALP, BRIDGE_INFO and
 * DATA_HANDLER_UPDATE in the delegate signatures below. Every delegate takes an opaque this
 * pointer and an sTelsalinInterfaces pointer as its first two arguments.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Windows;

/// <summary>
/// 516 bytes with 4-byte alignment from the int field, because 516 is a multiple of 4 but not of 8.
/// del_GetBridgeInfo receives a pointer to a block of this size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=516)]
[NativeCppClass]
[UnsafeValueType]
internal struct BRIDGE_INFO
{
	/// <summary>
	/// The Size attribute, not this field, sets the struct's total length. Changing the Size value
	/// changes how many bytes managed code reserves when it allocates one of these and hands its
	/// address out.
	/// </summary>
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
	private long alignment;
}

/// <summary>
/// 0x18 is 24 bytes, 8-byte aligned.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=0x18)]
[NativeCppClass]
internal struct _SECURITY_ATTRIBUTES
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct _Mbstatet
{
	private int alignment;
}

/// <summary>
/// 0x10 is 16 bytes with 4-byte alignment. __s_GUID below has the same size but is declared
/// separately.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=0x10)]
[NativeCppClass]
[UnsafeValueType]
internal struct _GUID
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=136)]
[NativeCppClass]
[UnsafeValueType]
internal struct _OFSTRUCT
{
	private short alignment;
}

[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
[UnsafeValueType]
internal struct __s_GUID
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=48)]
[NativeCppClass]
internal struct TelsalinStart
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=40)]
[NativeCppClass]
public struct _RTL_CRITICAL_SECTION
{
	private long alignment;
}

/// <summary>
/// 1032 bytes, eight more than the 1024-byte Pocket, both 8-byte aligned.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=1032)]
[NativeCppClass]
[UnsafeValueType]
internal struct ROOT_POCKET
{
	private long alignment;
}

/// <summary>
/// A one-int tag type. As with the Windows handle types of the same shape, code uses pointers to
/// it, and its contents are never read. HDC__, HINSTANCE__ and HWND__ follow the same pattern.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HKEY__
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=0x60)]
[NativeCppClass]
internal struct TelsalinLoad
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct _iobuf
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=48)]
[NativeCppClass]
[UnsafeValueType]
internal struct _stat64i32
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=1024)]
[NativeCppClass]
[UnsafeValueType]
public struct Pocket
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=72)]
[NativeCppClass]
internal struct _TP_CALLBACK_ENVIRON_V3
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IClassFactory
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=0x10)]
[NativeCppClass]
internal struct DATA_HANDLER_NAMES
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IUnknown
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=0x10)]
[NativeCppClass]
[UnsafeValueType]
internal struct _EVENT_DESCRIPTOR
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=0x10)]
[NativeCppClass]
[UnsafeValueType]
internal struct _EVENT_DATA_DESCRIPTOR
{
	private long alignment;
}

/// <summary>
/// Follows the C runtime ldiv_t layout, with two 4-byte integers in 8 bytes. _lldiv_t holds two
/// 8-byte integers in 16 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct _ldiv_t
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=0x10)]
[NativeCppClass]
[UnsafeValueType]
internal struct _lldiv_t
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=64)]
[NativeCppClass]
internal struct _TP_CALLBACK_ENVIRON_V1
{
	private long alignment;
}

/// <summary>
/// 672 bytes. It is public, unlike the similar 608-byte DATA_HANDLER_UPDATE, so it can appear in
/// public signatures.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=672)]
[NativeCppClass]
[UnsafeValueType]
public struct DATA_HANDLER_INFO
{
	private long alignment;
}

/// <summary>
/// Pairs two engine-side identifiers, a namespace and a class, so they can be released together
/// through the engine interface passed to Destroy.
/// </summary>
public class TelsalinWeakReferences
{
	/// <summary>
	/// Zero means no reference is held. Destroy resets this field and _classdef to zero after use.
	/// </summary>
	private ulong _space;
	private ulong _classdef;

	/// <summary>
	/// Internal, so only code in this assembly creates instances. Both identifiers are taken as
	/// given.
	/// </summary>
	internal TelsalinWeakReferences(ulong space, ulong classdef)
	{
		_space = space;
		_classdef = classdef;
	}

	/// <summary>
	/// Tells the engine to drop the weak references it holds for the namespace and its class.
	/// </summary>
	internal unsafe void Destroy(sTelsalinInterfaces* sdyalog)
	{
		// The engine call is skipped when there is no interface pointer or when both identifiers
		// are already zero. For example, a second Destroy finds 0 and 0 and makes no call.
		if (null != sdyalog && (0 != _space || 0 != _classdef))
		{
			Module1.EngReleaseWeak(sdyalog, _space, _classdef);
		}
		// Both fields are cleared whether or not the release ran, so a repeated Destroy never
		// releases the same pair twice.
		_space = 0;
		_classdef = 0;
	}
}

[StructLayout(LayoutKind.Sequential, Size=24)]
[NativeCppClass]
[UnsafeValueType]
internal struct Dim
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
[UnsafeValueType]
public struct BID_UINT128
{
	private long alignment;
}

/// <summary>
/// 0x40 is 64 bytes. LOCALP pointers are passed to many of the delegates below, such as
/// del_CreateException and del_EmitFunction.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=0x40)]
[NativeCppClass]
public struct LOCALP
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDispatch
{
	private long alignment;
}

/// <summary>
/// A single-method contract. Callers can tear down a namespace through it without knowing the
/// implementing type.
/// </summary>
public interface INamespaceDisposer
{
	void DisposeOfNamespace();
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct _WTA_OPTIONS
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=608)]
[NativeCppClass]
[UnsafeValueType]
internal struct DATA_HANDLER_UPDATE
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=0x10)]
[NativeCppClass]
internal struct __crt_locale_data_public
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct __crt_locale_pointers
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=0x58)]
[NativeCppClass]
internal struct GetMethodDisplayFormArgs
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public struct IDYALOGMETADATA
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public struct IDYALOGSYNC
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public struct IDYALOGTRANSLATE
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public struct IDYALOGMEMORYMANAGER
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public struct IDYALOGOBJECTS
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public struct IDYALOG
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
public struct WEAK_REFERENCE
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HDC__
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HINSTANCE__
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HWND__
{
	private int alignment;
}

[StructLayout(LayoutKind.Sequential, Size=88)]
[NativeCppClass]
internal struct OLENET_STR
{
	private long alignment;
}

[StructLayout(LayoutKind.Sequential, Size=1104)]
[NativeCppClass]
[UnsafeValueType]
public struct ThreadMap
{
	private long alignment;
}

/// <summary>
/// Most of these delegates return an int status. del_Cast, del_CreateException, del_DupHandle and
/// several others return a tagGCHANDLE pointer instead.
/// </summary>
internal unsafe delegate int del_AbortNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* map, int del);
internal unsafe delegate int del_Break(void* pThis, sTelsalinInterfaces* sdyalog, char* str);
internal unsafe delegate int del_BridgeStop(void* pThis, sTelsalinInterfaces* sdyalog);
internal unsafe delegate int del_CallBaseConstructor(void* pThis, sTelsalinInterfaces* sdyalog, strExecuteMethodArgs* args);
/// <summary>
/// Receives an array of n handle pointers. n is an unsigned 64-bit count, so a zero count means an
/// empty array.
/// </summary>
internal unsafe delegate int del_CallDispose(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, ulong n);
internal unsafe delegate tagGCHANDLE* del_Cast(void* pThis, sTelsalinInterfaces* sdyalog, int code, tagGCHANDLE* type, tagGCHANDLE* handle, LOCALP* args);
internal unsafe delegate int del_ClearAppDomain(void* pThis, sTelsalinInterfaces* sdyalog);
internal unsafe delegate int del_Compact(void* pThis, sTelsalinInterfaces* sdyalog);
internal unsafe delegate tagGCHANDLE* del_CreateException(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp);
internal unsafe delegate tagGCHANDLE* del_CreateTelsalinException(void* pThis, sTelsalinInterfaces* sdyalog, int error, char* msg, char* stack, char* source, tagGCHANDLE* inner);
internal unsafe delegate int del_CreateNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* map);
internal unsafe delegate int del_CreateTypedDelegate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* t, LOCALP* lp, int n);
internal unsafe delegate int del_CheckThreadAbort(void* pThis, sTelsalinInterfaces* sdyalog);
/// <summary>
/// U1 marshals the return as a single byte rather than a 4-byte Win32 BOOL, so the native side must
/// return one byte.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal unsafe delegate bool del_ClassImplementsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* cType, tagGCHANDLE* iType, char* name, ulong n_len);
internal unsafe delegate int del_DataBoundSendChanged(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handler, DATA_HANDLER_UPDATE* info);
internal unsafe delegate int del_Destroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);
internal unsafe delegate int del_DisplayException(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int debug);
internal unsafe delegate int del_DumpObjectsToPocket(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp);
internal unsafe delegate tagGCHANDLE* del_DupHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);
internal unsafe delegate void del_EmitDestroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit);
internal unsafe delegate int del_EmitEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* @event);
internal unsafe delegate int del_EmitField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* fld, ulong flags);
internal unsafe delegate int del_EmitFunction(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* Fn);
internal unsafe delegate tagGCHANDLE* del_EnumeratorCreate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);
internal unsafe delegate int del_EnumeratorGetAll(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp);
internal unsafe delegate int del_EnumeratorGetNext(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp);
internal unsafe delegate int del_ExecuteMethod(void* pThis, sTelsalinInterfaces* sdyalog, strExecuteMethodArgs* args);
internal unsafe delegate int del_ExitApplication(void* pThis, sTelsalinInterfaces* sdyalog, int n);
internal unsafe delegate int del_FinalizeNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, LOCALP* Class);
internal unsafe delegate tagGCHANDLE* del_FinalizeWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, char* name, char* resource, char* wsid);
internal unsafe delegate int del_FindBaseConstructorMatch(void* pThis, sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl);
internal unsafe delegate int del_FindMethodMatch(void* pThis, sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl);
/// <summary>
/// Takes a pointer to a handle pointer and a uint pointer, which lets the callee write back through
/// them in addition to returning a handle.
/// </summary>
internal unsafe delegate tagGCHANDLE* del_FindNetDefaultProp(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handle, tagGCHANDLE* type, uint* fnsyn);
internal unsafe delegate uint del_FindOverrideTargets(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, tagGCHANDLE* asms, LOCALP* Fn);
internal unsafe delegate int del_FindPropMatch(void* pThis, sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl);
internal unsafe delegate tagGCHANDLE* del_GetAppDomainHandle(void* pThis, sTelsalinInterfaces* sdyalog);
internal unsafe delegate tagGCHANDLE* del_GetBaseImplementation(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type);
internal unsafe delegate uint del_GetBridgeInfo(void* pThis, sTelsalinInterfaces* sdyalog, BRIDGE_INFO* info);
internal unsafe delegate int del_GetClassTree(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* rslt);
internal unsafe delegate tagGCHANDLE* del_GetConstructors(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, int* flags);
/// <summary>
/// The only delegate here that returns a 64-bit value.
/// </summary>
internal unsafe delegate long del_GetControlHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);
