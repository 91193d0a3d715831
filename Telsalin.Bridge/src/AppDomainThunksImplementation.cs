/*
 * Exposes a set of static callbacks that native code reaches through a callback table built when
 * the type is first used; each callback takes a context pointer and an interfaces pointer first.
 * The static constructor creates the disposer list and builds one delegate per callback into the
 * static Fns table. It passes them to Module1.BuildCallbackTable, keeps the result in Thunks, then
 * hooks the domain's unload and resolve events. Most callbacks turn handles back into objects with
 * GetSavedObject, hand new objects out with SaveObject, or forward straight to a Module1 method.
 * On unload, registered disposers run and the table slot is zeroed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

/// <summary>
/// This class belongs to the application that executes in its own app domain (.NET app domain) and is hosted
/// by dyalogbridge running in its own domain that is a peer.
/// </summary>
public partial class AppDomainThunksImplementation
{
    /// <summary>
    /// Disposers that AddNamespaceToDisposeList registers and unload_domain calls in registration
    /// order. The static constructor replaces this null with an empty list before any static member
    /// can be reached, so Add never runs against null.
    /// </summary>
    private static List<INamespaceDisposer> NamespaceDisposers = null;

    /// <summary>
    /// Holds every callback delegate that is handed to BuildCallbackTable. Its initializer runs
    /// before the static constructor body, so InternalSetThunks finds it ready to fill. Because the
    /// field is static, the delegates stay reachable for as long as the type is loaded, not only
    /// while the locals in InternalSetThunks are in scope.
    /// </summary>
    private static tagDelegates Fns = new tagDelegates();

    /// <summary>
    /// Holds the value returned by BuildCallbackTable. unload_domain treats it as the address of a 64-bit slot and
    /// writes zero there.
    /// </summary>
    public static long Thunks = 0;

    /// <summary>
    /// Set to 1 by LoadAssemblies after it displays its first caught exception, so later failures
    /// there are swallowed without display; nothing in this class sets it back to 0.
    /// </summary>
    public static int failed = 0;

    /// <summary>
    /// Appends without checking for duplicates, so a disposer added twice has DisposeOfNamespace
    /// called twice at unload; the order of addition is the order of disposal.
    /// </summary>
    public static void AddNamespaceToDisposeList(INamespaceDisposer ns)
    {
        NamespaceDisposers.Add(ns);
    }

    /// <summary>
    /// Like most callbacks here, this one does not read pThis; it forwards the interfaces pointer
    /// and the argument block to Module1._CallBaseConstructor and returns that status unchanged.
    /// </summary>
    private unsafe static int CallBaseConstructor(void* pThis, sTelsalinInterfaces* sdyalog, strExecuteMethodArgs* args)
    {
        return Module1._CallBaseConstructor(sdyalog, args);
    }

    /// <summary>
    /// Only the type handle and the flags pointer are passed on; the interfaces pointer is dropped,
    /// and the returned handle pointer comes back from Module1 unchanged.
    /// </summary>
    private unsafe static tagGCHANDLE* GetConstructors(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, int* flags)
    {
        return Module1._GetConstructors(type, flags);
    }


    /// <summary>
    /// Forwards the handles, name and argument block and adds a trailing null argument that the
    /// native caller cannot supply; the result is the handle pointer Module1._Load returns.
    /// </summary>
    private unsafe static tagGCHANDLE* Load(void *pThis, sTelsalinInterfaces* sdyalog,  tagGCHANDLE* ac, char* name,  tagGCHANDLE* type, LOCALP* Args)
    {
        return Module1._Load(sdyalog, ac, name, type, Args, null);
    }


    /// <summary>
    /// The whole call travels in one strExecuteMethodArgs block, the same block type
    /// CallBaseConstructor takes; the int returned is whatever status Module1._ExecuteMethod gives.
    /// </summary>
    private unsafe  static int ExecuteMethod(void* pThis, sTelsalinInterfaces* sdyalog, strExecuteMethodArgs* args)
    {
        return Module1._ExecuteMethod(sdyalog, args);
    }

    /// <summary>
    /// The four property and field wrappers pass the object and member handles on unresolved and
    /// add a null as the fifth Module1 argument, matching Load's trailing null.
    /// </summary>
    private unsafe static int GetProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args)
    {
        return Module1._GetProperty(sdyalog, handle, method, args, null);
    }

    /// <summary>
    /// indexable is forwarded after the added null, so its position in the Module1 call differs
    /// from its position in this method's own parameter list.
    /// </summary>
    private unsafe static int SetProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args, int indexable)
    {
        return Module1._SetProperty(sdyalog, handle, method, args, null, indexable);
    }

    private unsafe static int GetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args)
    {
        return Module1._GetField(sdyalog, handle, method, args, null);
    }

    private unsafe static int SetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args)
    {
        return Module1._SetField(sdyalog, handle, method, args, null);
    }

    /// <summary>
    /// If the handle refers to nothing, this returns 0 without registering a handler. The events
    /// table is read with "as", so a saved object that is not a Hashtable is passed on as null.
    /// A failure is handed to the engine and gives 0.
    /// </summary>
    private unsafe static int SetEventHandlerWeak(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int idx, tagGCHANDLE* events, WEAK_REFERENCE space, WEAK_REFERENCE classdef, byte* name, byte* fn)
    {
        // Handle lookups sit inside the try as well, so a failure while resolving the handles is
        // reported through ReturnException and turned into 0 instead of propagating to the caller.
        try
        {
            object o = Module1.GetSavedObject(handle);
            // t is only computed for a non-null object; when o is null the Module1 call below is
            // skipped, so the null t is never used.
            Type t = null != o ? o.GetType() : null;
            Hashtable h = Module1.GetSavedObject(events) as Hashtable;
            return null != o ? Module1._SetEventHandlerWeak(sdyalog, t, o, idx, h, space, classdef, name, fn) : 0;
        }
        catch (Exception e)
        {
            // The exception passed on is the one GetInnerException derives from e, not the caught
            // e itself.
            Module1.ReturnException(sdyalog, Module1.GetInnerException(e));
            return 0;
        }
    }

    /// <summary>
    /// Unlike SetEventHandlerWeak, this passes the object and events handles through unresolved and
    /// has no try, so any exception from Module1._GetEventHandler reaches the caller.
    /// </summary>
    private unsafe static int GetEventHandler(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int idx, tagGCHANDLE* events, char* name)
    {
        return Module1._GetEventHandler(sdyalog, handle, idx, events, name);
    }

    /// <summary>
    /// Packs facts about the named public method into bits: 1 when it exists, 2 when it takes
    /// parameters, 4 when it returns a non-void type. For example, int Add(int a, int b) gives
    /// 1|2|4 = 7, void Clear() gives 1, and an unknown name gives 0. The handle must refer to a
    /// Type, or the cast throws InvalidCastException.
    /// </summary>
    private unsafe static int IsInterfaceMethod(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, char* name)
    {
        Type t = (Type)Module1.GetSavedObject(type);
        int rc = 0;
        // The zero-terminated name is copied into a managed string. Type.GetMethod(string)
        // searches public members only and throws AmbiguousMatchException when several overloads
        // share the name; that exception is not caught here.
        MethodInfo mi = t.GetMethod(new String(name));
        if (null != mi)
        {
            Type r = mi.ReturnType;
            // n starts at 1 for a found method and becomes 3 once the method has at least one
            // parameter.
            int n = 1 + (0 == mi.GetParameters().Length ? 0 : 2);
            // x contributes bit 4 only for a non-void return type, as decided by
            // TelsalinNet.Utils.IsVoid; a void method leaves rc at 1 or 3.
            int x = (null != r && !TelsalinNet.Utils.IsVoid(r)) ? 4 : 0;
            rc = (int)(n | x);
        }
        return rc;
    }

    /// <summary>
    /// GetSavedType runs even when the handle yields a null object, and only a null Type makes this
    /// return 0 without calling Module1._IsMember. fnsyn, list and flags go through unchanged.
    /// </summary>
    private unsafe static int IsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name, int* fnsyn, tagGCHANDLE** list, int flags)
    {
        object o = Module1.GetSavedObject(handle);
        Type t = Module1.GetSavedType(o, type);
        return (null == t ? 0 : Module1._IsMember(t, o, name, fnsyn, list, flags));
    }

    /// <summary>
    /// Checks the object first: a null object gives 0 before GetSavedType is called. IsMember, by
    /// contrast, resolves the type even without an object.
    /// </summary>
    private unsafe static int NameIsEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name)
    {
        object o = Module1.GetSavedObject(handle);
        return (null != o ? Module1._IsEvent(Module1.GetSavedType(o, type), name) : 0);
    }

    /// <summary>
    /// Bit 1 marks an interface and bit 2 a sealed type, and a null Type gives 0. For example,
    /// System.String is a sealed class and gives 2, and a class that is neither an interface nor
    /// sealed gives 0.
    /// </summary>
    private  unsafe static uint GetTypeFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle)
    {
        Type t = (Type)Module1.GetSavedObject(handle);
        uint n = 0;
        if (null != t)
        {
            n = t.IsInterface ? 1U : 0U;
            if (t.IsSealed) n |= 2;
        }
        return n;
    }

    /// <summary>
    /// Module1._GetTypeBuilder is given the raw handle, and its result is wrapped through
    /// SaveObject, the same step IsType and GetAppDomainHandle use to hand objects back to native
    /// code.
    /// </summary>
    private unsafe static tagGCHANDLE* GetTypeBuilder(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle)
    {
        return  Module1.SaveObject(Module1._GetTypeBuilder(handle));
    }


    /// <summary>
    /// Returns the status from Module1.DestroyHandle; EmitDestroy calls the same method but has no
    /// result to report and drops that status.
    /// </summary>
    private unsafe static int Destroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle)
    {
        return  Module1.DestroyHandle(handle);
    }
    
    
    /// <summary>
    /// cp, len and full go through unchanged with both handles; nothing is converted or checked
    /// here.
    /// </summary>
    private unsafe static int GetDesc(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* cp, int len, int full)
    {
        return Module1._GetDesc(handle, type, cp, len, full);
    }

    /// <summary>
    /// Returns 1 when Module1._IsType finds a Type and 0 otherwise. The handle output is optional:
    /// when the pointer is non-null it is always written, with a handle to the found Type or with
    /// null, so the caller never reads an old value left from before.
    /// </summary>
    private unsafe static int IsType(void* pThis, sTelsalinInterfaces* sdyalog,   tagGCHANDLE* ac, char* cp, tagGCHANDLE** handle)
    {
        Type F = Module1._IsType(ac, cp);
        if(null != handle) *handle = null == F ? (tagGCHANDLE*)null : Module1.SaveObject(F);
        return (null == F) ? 0 : 1;
    }

    private unsafe static int _ToString(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp)
    {
        return Module1.__ToString(sdyalog, handle, type, lp);
    }

    /// <summary>
    /// The message, stack and source pointers and the inner handle are forwarded as they are; the
    /// new exception comes back as a handle pointer.
    /// </summary>
    private unsafe static tagGCHANDLE* CreateTelsalinException(void* pThis, sTelsalinInterfaces* sdyalog, int error, char* msg, char* stack, char* source, tagGCHANDLE* inner)
    {
        return Module1._CreateTelsalinException(error, msg, stack, source, inner);
    }

    private unsafe static tagGCHANDLE* CreateException(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp)
    {
        return Module1._CreateException(lp);
    }

    /// <summary>
    /// Always returns 1; nothing from Module1._BridgeStop is looked at.
    /// </summary>
    unsafe private static int BridgeStop(void* pThis, sTelsalinInterfaces* sdyalog)
    {
        Module1._BridgeStop();
        return 1;
    }

    /// <summary>
    /// file, read, ebuf and elen pass through unchanged, and the int status comes from
    /// Module1._LoadAssembly.
    /// </summary>
    unsafe private static int LoadAssembly(void* pThis, sTelsalinInterfaces* sdyalog, char* file, int read, char* ebuf, ulong elen)
    {
        return Module1._LoadAssembly(sdyalog, file, read, ebuf, elen);
    }


    /// <summary>
    /// Returns a null handle when Module1._LoadAssemblies throws. Only the first such failure for
    /// the life of the class is displayed, through _DisplayException with debug 0; later ones are
    /// silent because failed stays 1.
    /// </summary>
    unsafe private static tagGCHANDLE* LoadAssemblies(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* domain, tagGCHANDLE* ac, char* names)
    {
        // Starts as null so that the catch path, which does not assign it, returns a null handle.
        tagGCHANDLE* handle = (tagGCHANDLE*)0;
        try
        {
            handle = Module1._LoadAssemblies(sdyalog, domain, ac, names);
        }
        catch (Exception e)
        {
            if (0 == failed)
            {
                Module1._DisplayException(sdyalog, e, 0);
                failed = 1;
            }
        }
        return handle;
    }

    /// <summary>
    /// code, the type and object handles and the argument block are forwarded in that order; the
    /// cast result comes back as a handle pointer.
    /// </summary>
    unsafe private static tagGCHANDLE* Cast(void* pThis, sTelsalinInterfaces* sdyalog, int code, tagGCHANDLE* type, tagGCHANDLE* handle, LOCALP* args)
    {
        return Module1._Cast(sdyalog, code, type, handle, args);
    }

    /// <summary>
    /// A handle whose object is not an Exception reaches _DisplayException as null because of the
    /// as cast. The method returns 1 whatever happens there.
    /// </summary>
    unsafe private static int DisplayException(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int debug)
    {
        Exception e = Module1.GetSavedObject(handle) as Exception;
        Module1._DisplayException(sdyalog, e, debug);
        return 1;
    }

    /// <summary>
    /// MarshalAs U1 returns the bool to native code as a single byte holding 1 or 0, instead of the
    /// four-byte form used for bool returns by default.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private static bool IsNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name)
    {
        return Module1._IsNamespace(sdyalog, ac, name);
    }

    /// <summary>
    /// new string(char*) copies characters up to the terminating zero, so list must be
    /// zero-terminated; InstallMetaDataForType, ReadUnicodeFile and Break convert their text the
    /// same way.
    /// </summary>
    unsafe private static int IsTypeOrNamespace(void* pThis, sTelsalinInterfaces* sdyalog, char* list)
    {
        return Module1._IsTypeOrNamespace(new string(list));
    }

    unsafe private static int Compact(void* pThis, sTelsalinInterfaces* sdyalog)
    {
        return Module1._Compact();
    }

    unsafe private static int ListAllMetaData(void* pThis, sTelsalinInterfaces* sdyalog)
    {
        return Module1._ListAllMetaData(sdyalog);
    }

    unsafe private static int InstallMetaDataForType(void* pThis, sTelsalinInterfaces* sdyalog, char* type)
    {
        return Module1._InstallMetaDataForType(sdyalog, new String(type));
    }

    /// <summary>
    /// Both handles are passed unresolved; the int Module1._SameReference returns is the answer.
    /// </summary>
    unsafe private static int SameReference(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* id1, tagGCHANDLE* id2)
    {
        return Module1._SameReference(id1, id2);
    }

    unsafe private static Pocket* ReadUnicodeFile(void* pThis, sTelsalinInterfaces* sdyalog, char* file, int bytes_to_read)
    {
        return Module1._ReadUnicodeFile(sdyalog, new String(file), bytes_to_read);
    }

    /// <summary>
    /// Returns the handle pointer that Module1.DupSavedObject produces for the object behind
    /// handle.
    /// </summary>
    unsafe private static tagGCHANDLE* DupHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle)
    {
        return Module1.DupSavedObject(handle);
    }

    /// <summary>
    /// Always returns 1 once Module1._InSysError has been called with code.
    /// </summary>
    unsafe private static int InSysError(void* pThis, sTelsalinInterfaces* sdyalog, int code, int err)
    {
        Module1._InSysError(sdyalog, code);
        return 1;
    }

    /// <summary>
    /// Debugger.Break signals a breakpoint to an attached debugger before the method returns 1.
    /// </summary>
    unsafe private static int Break(void* pThis, sTelsalinInterfaces* sdyalog, char* str)
    {
        string s = new String(str);
        System.Diagnostics.Debugger.Break();
        return 1;
    }

    unsafe private static int SortRefArray(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, ulong len, int up)
    {
        return Module1._SortRefArray(sdyalog, handles, len, up);
    }

    /// <summary>
    /// Module1.IsAllocated's result is cast to int so it fits this callback's int return.
    /// </summary>
    unsafe private static int InUse(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle)
    {
        return (int)Module1.IsAllocated(handle);
    }

    unsafe private static tagGCHANDLE* NewWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, tagDYALOGWORKSPACEINFO* info, long ptrs)
    {
        return Module1._NewWorkspace(sdyalog, info, ptrs);
    }

    /// <summary>
    /// EmitFunction, EmitField and EmitEvent take a workspace handle and a namespace handle and
    /// drop the interfaces pointer when forwarding.
    /// </summary>
    unsafe private static int EmitFunction(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* Fn)
    {
        return Module1._EmitFunction(ws, ns, Fn);
    }

    unsafe private static int EmitField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* fld, ulong flags)
    {
        return Module1._EmitField(ws, ns, fld, flags);
    }

    unsafe private static int EmitEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* @event)
    {
        return Module1._EmitEvent(ws, ns, @event);
    }

    /// <summary>
    /// The event is named by a zero-terminated string and its arguments travel in args; all three
    /// are forwarded unchanged.
    /// </summary>
    unsafe private static int RaiseEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args)
    {
        return Module1._RaiseEvent(sdyalog, handle, name, args);
    }

    unsafe private static int GetEventArgs(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args, tagGCHANDLE** iargs, tagGCHANDLE** imethod)
    {
        return Module1._GetEventArgs(sdyalog, handle, name, args, iargs, imethod);
    }

    /// <summary>
    /// The ten arguments after the interfaces pointer are forwarded to Module1._NewNamespace in the
    /// same order; the interfaces pointer itself is not.
    /// </summary>
    unsafe private static tagGCHANDLE* NewNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hWS, tagGCHANDLE* hNS, LOCALP* Class, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* asms, uint flags)
    {
        return Module1._NewNamespace(hWS, hNS, Class, id, name, @base, ints, file, asms, flags);
    }

    unsafe private static tagGCHANDLE* FinalizeWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, char* name, char* resource, char* wsid)
    {
        return Module1._FinalizeWorkspace(hEmit, name, resource, wsid);
    }

    unsafe private static int FinalizeNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, LOCALP* Class)
    {
        return Module1._FinalizeNamespace(hEmit, Class);
    }

    /// <summary>
    /// Has no return value for native code; the handle is released through the same DestroyHandle
    /// call Destroy uses.
    /// </summary>
    unsafe private static void EmitDestroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit)
    {
        Module1.DestroyHandle(hEmit);
    }

    /// <summary>
    /// Only the handle reaches Module1._EnumeratorCreate, and the result comes back as a handle
    /// pointer; EnumeratorGetNext and EnumeratorGetAll also forward the interfaces pointer and lp.
    /// </summary>
    unsafe private static tagGCHANDLE* EnumeratorCreate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle)
    {
        return Module1._EnumeratorCreate(handle);
    }

    unsafe private static int EnumeratorGetNext(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp)
    {
        return Module1._EnumeratorGetNext(sdyalog, handle, lp);
    }

    unsafe private static int EnumeratorGetAll(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp)
    {
        return Module1._EnumeratorGetAll(sdyalog, handle, lp);
    }

    unsafe private static int _Sync(void* pThis, sTelsalinInterfaces* sdyalog, void* s)
    {
        return 0;
    }

    unsafe private static tagGCHANDLE* GetBaseImplementation(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type)
    {
        return Module1._GetBaseImplementation(sdyalog, handle, type);
    }

    /// <summary>
    /// Always returns 1 after Module1._EmitClearAppDomain has run.
    /// </summary>
    unsafe private static int ClearAppDomain(void* pThis, sTelsalinInterfaces* sdyalog)
    {
        Module1._EmitClearAppDomain();
        return 1;
    }

    unsafe private static int GetNthStackSection(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, int n)
    {
        return Module1._GetNthStackSection(sdyalog, lp, n);
    }

    /// <summary>
    /// Converts the saved object into lp first and only afterwards, when destroy is non-zero, frees
    /// the handle, because GetSavedObject needs the handle still valid. If ObjectToPock throws, the
    /// handle is not freed; otherwise the conversion status is returned whether or not the handle
    /// was freed.
    /// </summary>
    unsafe private static int delObjectToPock(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* handle, int destroy)
    {
        int rc = Module1.ObjectToPock(sdyalog, Module1.GetSavedObject(handle), lp);
        if(0!=destroy) Module1.DestroyHandle(handle);
        return rc;
    }

    /// <summary>
    /// Takes no native arguments and is not among the delegates passed to BuildCallbackTable; it
    /// only calls Module1.WinForms_Init.
    /// </summary>
    private static unsafe void WinForms_InitInDomain()
    {
        Module1.WinForms_Init();
    }

    /// <summary>
    /// Returns Thunks as stored by InternalSetThunks; the static constructor finishes before this
    /// can run, so the BuildCallbackTable result is already in place.
    /// </summary>
    private unsafe static long GetThunksAndStick()
    {
        return Thunks;
    }

    /// <summary>
    /// FindMethodMatch, FindBaseConstructorMatch and FindPropMatch share one shape: a single
    /// tagNET_FROM_APL block forwarded with the interfaces pointer.
    /// </summary>
    unsafe private static int FindMethodMatch(void* pThis, sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        return Module1._FindMethodMatch(sdyalog, from_apl);
    }

    unsafe private static int FindBaseConstructorMatch(void* pThis, sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        return Module1._FindBaseConstructorMatch(sdyalog, from_apl);
    }

    unsafe private static int FindPropMatch(void* pThis, sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        return Module1._FindPropMatch(sdyalog, from_apl);
    }

    /// <summary>
    /// map is forwarded as an untyped pointer; AbortNetThread drops the interfaces pointer but
    /// passes del along with map.
    /// </summary>
    unsafe private static int CreateNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* map)
    {
        return Module1._CreateNetThread(sdyalog, map);
    }

    unsafe private static int AbortNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* map, int del)
    {
        return Module1._AbortNetThread(map, del);
    }


    /// <summary>
    /// gets invoked when the domain is unloaded
    /// </summary>
    private unsafe static void unload_domain(object sender, EventArgs e)
    {

        // Runs each disposer in the order it was registered; if one throws, the remaining
        // disposers and the zeroing of the slot below are skipped.
        foreach(INamespaceDisposer Dispose in NamespaceDisposers)
        {
           Dispose.DisposeOfNamespace();
        }
        
        //make thunks unusable
        *((long*)Thunks) = 0;
    }

    /// <summary>
    /// Accepts a value and does nothing with it; within this class Thunks is assigned only in
    /// InternalSetThunks.
    /// </summary>
    private static void SetThunks(long dummy)
    {

    }

    /// <summary>
    /// Always returns 0, whatever Module1._DumpObjectsToPocket does with lp.
    /// </summary>
    unsafe static int DumpObjectsToPocket(void *pThis, sTelsalinInterfaces *sdyalog, LOCALP *lp)
    {
        Module1._DumpObjectsToPocket(sdyalog, lp);
        return 0;
    } 


    /// <summary>
    /// Builds one delegate per native entry point, stores each in the static Fns table and passes
    /// them all to Module1.BuildCallbackTable, which fills the native callback block allocated here. The result is
    /// kept in Thunks.
    /// </summary>
    private unsafe static void InternalSetThunks()
    {
        // The native block that BuildCallbackTable fills with the callback pointers. It is allocated once, when
        // the type is initialised.
        void* cbt = Module1.@new(1);

        // Each local only bridges creation and storage: every delegate is put in the matching Fns
        // field right after it is created, and BuildCallbackTable reads the Fns fields, not these
        // locals.
        del_GetBridgeInfo get_bridge_info;
        del_Load load;
        del_NameIsEvent name_is_event;
        del_GetTypeFlags get_type_flags;
        del_GetTypeBuilder get_type_builder;
        del_IsMember is_member;
        del_IsInterfaceMethod is_interface_method;
        del_Destroy destroy;
        del_GetDesc get_desc;
        del_GetProperty get_property;
        del_SetProperty set_property;
        del_SetEventHandlerWeak set_event_handler;
        del_GetEventHandler get_event_handler;
        del_GetField get_field;
        del_SetField set_field;
        del_IsType is_type;
        del_IsNamespace is_namespace;
        del_IsTypeOrNamespace is_type_or_namespace;
        del_NewWorkspace new_workspace;
        del_NewNamespace new_namespace;
        del_EmitFunction emit_function;
        del_EmitField emit_field;
        del_EmitEvent emit_event;
        del_RaiseEvent raise_event;
        del_GetEventArgs get_event_args;
        del_FinalizeNamespace finalize_namespace;
        del_FinalizeWorkspace finalize_workspace;
        del_CreateTelsalinException create_telsalin_exception;
        del_CreateException create_exception;
        del_CallBaseConstructor call_base_constructor;
        del_GetMethodDisplayForm get_method_display_form;
        del_ExecuteMethod execute_method;
        del_BridgeStop bridge_stop;
        del_LoadAssembly load_assembly;
        del_LoadAssemblies load_assemblies;
        del_Cast cast;
        del_Compact compact;
        del_ListAllMetaData list_all_meta_data;
        del_InstallMetaDataForType install_meta_data;
        del_InUse in_use;
        del_DisplayException display_exception;
        del_GetExceptionMessage get_exception_message;
        del_SameReference same_reference;
        del_GetTypeOf get_type_of;
        del_ReadUnicodeFile read_unicode_file;
        del_DupHandle dup_handle;
        del__Sync sync;
        del__ToString to_string;
        del_InSysError in_sys_error;
        del_Break break_;
        del_GetConstructors get_constructors;
        del_SortRefArray sort_ref_array;
        del_EmitDestroy emit_destroy;
        del_EnumeratorCreate enumerator_create;
        del_EnumeratorGetNext enumerator_get_next;
        del_EnumeratorGetAll enumerator_get_all;
        del_RunOperator run_operator;
        del_RunmOperator runm_operator;
        del_GetBaseImplementation get_base_implementation;
        del_ClearAppDomain clear_app_domain;
        del_GetNthStackSection get_nth_stackSection;
        del_delObjectToPock delObjectToPock;
        del_FindMethodMatch find_method_match;
        del_FindBaseConstructorMatch find_base_constructor_match;
        del_FindPropMatch find_prop_match;
        del_delPockToType delPockToType;
        del_delPockToTypes delPockToTypes;
        del_CreateNetThread create_thread;
        del_AbortNetThread abort_thread;
        del_SetThunks set_thunks;
        del_ExitApplication exit_application;
        del_RemoveAllEvents remove_all_events;
        del_GetControlHandle get_control_handle;
        del_GetMembers get_members;
        del_GetDefaultProperty get_default_property;
        del_SetDefaultProperty set_default_property;
        del_FindNetDefaultProp find_net_default_prop;
        del_GetMyType get_my_type;
        del_GetClassTree get_class_tree;
        del_GetMemberFlags get_member_flags;
        del_FindOverrideTargets find_override_targets;
        del_CheckThreadAbort check_thread_abort;
        del_SetUnicodeTable set_unicode_table;
        del_ClassImplementsMember class_implements_member;
        del_NetControlLoad netcontrol_load;
        del_NetControlGetIUnknown netcontrol_get_IUnknown;
        del_SetDataTableContents set_data_table_contents;
        del_GetDataTableContents get_data_table_contents;
        del_SenseSearch sense_search;
        del_CreateTypedDelegate create_typed_delegate;
        del_NewDataBoundHandler new_data_bound_handler;
        del_DataBoundSendChanged data_bound_send_changed;
        del_GetAppDomainHandle GetAppDomainHandle;
        del_CallDispose CallDispose;
        del_DumpObjectsToPocket DumpObjectsToPocket;
        del_ReleaseSemaphore ReleaseSemaphore;
        // OutputDebugText is the one delegate created in its declaration; the others are created
        // in the statements below, in the reverse of their argument order in BuildCallbackTable.
        del_OutputDebugText OutputDebugText = new del_OutputDebugText(AppDomainThunksImplementation.OutputDebugText);


        // Each pair below builds a delegate over the static method of the same name and stores it
        // in Fns. A method whose signature does not match its delegate type fails to compile, so
        // every entry point is held to its declared shape.
        Fns.OutputDebugText = OutputDebugText;
        ReleaseSemaphore = new del_ReleaseSemaphore(AppDomainThunksImplementation.ReleaseSemaphore);
        Fns.ReleaseSemaphore = ReleaseSemaphore;
        DumpObjectsToPocket = new del_DumpObjectsToPocket(AppDomainThunksImplementation.DumpObjectsToPocket);
        Fns.DumpObjectsToPocket = DumpObjectsToPocket;
        CallDispose = new del_CallDispose(AppDomainThunksImplementation.CallDispose);
        Fns.CallDispose = CallDispose;
        GetAppDomainHandle = new del_GetAppDomainHandle(AppDomainThunksImplementation.GetAppDomainHandle);
        Fns.GetAppDomainHandle = GetAppDomainHandle;
        data_bound_send_changed = new del_DataBoundSendChanged(AppDomainThunksImplementation.DataBoundSendChanged);
        Fns.DataBoundSendChanged = data_bound_send_changed;
        new_data_bound_handler = new del_NewDataBoundHandler(AppDomainThunksImplementation.NewDataBoundHandler);
        Fns.NewDataBoundHandler = new_data_bound_handler;
        create_typed_delegate = new del_CreateTypedDelegate(AppDomainThunksImplementation.CreateTypedDelegate);
        Fns.CreateTypedDelegate = create_typed_delegate;
        sense_search = new del_SenseSearch(AppDomainThunksImplementation.SenseSearch);
        Fns.SenseSearch = sense_search;
        get_data_table_contents = new del_GetDataTableContents(AppDomainThunksImplementation.GetDataTableContents);
        Fns.GetDataTableContents = get_data_table_contents;
        set_data_table_contents = new del_SetDataTableContents(AppDomainThunksImplementation.SetDataTableContents);
        Fns.SetDataTableContents = set_data_table_contents;
        netcontrol_get_IUnknown = new del_NetControlGetIUnknown(AppDomainThunksImplementation.NetControlGetIUnknown);
        Fns.NetControlGetIUnknown = netcontrol_get_IUnknown;
        netcontrol_load = new del_NetControlLoad(AppDomainThunksImplementation.NetControlLoad);
        Fns.NetControlLoad = netcontrol_load;
        class_implements_member = new del_ClassImplementsMember(AppDomainThunksImplementation.ClassImplementsMember);
        Fns.ClassImplementsMember = class_implements_member;
        set_unicode_table = new del_SetUnicodeTable(AppDomainThunksImplementation.SetUnicodeTable);
        Fns.SetUnicodeTable = set_unicode_table;
        check_thread_abort = new del_CheckThreadAbort(AppDomainThunksImplementation.CheckThreadAbort);
        Fns.CheckThreadAbort = check_thread_abort;
        find_override_targets = new del_FindOverrideTargets(AppDomainThunksImplementation.FindOverrideTargets);
        Fns.FindOverrideTargets = find_override_targets;
        get_member_flags = new del_GetMemberFlags(AppDomainThunksImplementation.GetMemberFlags);
        Fns.GetMemberFlags = get_member_flags;
        get_class_tree = new del_GetClassTree(AppDomainThunksImplementation.GetClassTree);
        Fns.GetClassTree = get_class_tree;
        get_my_type = new del_GetMyType(AppDomainThunksImplementation.GetMyType);
        Fns.GetMyType = get_my_type;
        find_net_default_prop = new del_FindNetDefaultProp(AppDomainThunksImplementation.FindNetDefaultProp);
        Fns.FindNetDefaultProp = find_net_default_prop;
        set_default_property = new del_SetDefaultProperty(AppDomainThunksImplementation.SetDefaultProperty);
        Fns.SetDefaultProperty = set_default_property;
        get_default_property = new del_GetDefaultProperty(AppDomainThunksImplementation.GetDefaultProperty);
        Fns.GetDefaultProperty = get_default_property;
        get_members = new del_GetMembers(AppDomainThunksImplementation.GetMembers);
        Fns.GetMembers = get_members;
        get_control_handle = new del_GetControlHandle(AppDomainThunksImplementation.GetControlHandle);
        Fns.GetControlHandle = get_control_handle;
        remove_all_events = new del_RemoveAllEvents(AppDomainThunksImplementation.RemoveAllEvents);
        Fns.RemoveAllEvents = remove_all_events;
        exit_application = new del_ExitApplication(AppDomainThunksImplementation.ExitApplication);
        Fns.ExitApplication = exit_application;
        set_thunks = new del_SetThunks(AppDomainThunksImplementation.SetThunks);
        Fns.SetThunks = set_thunks;
        abort_thread = new del_AbortNetThread(AppDomainThunksImplementation.AbortNetThread);
        Fns.AbortNetThread = abort_thread;
        create_thread = new del_CreateNetThread(AppDomainThunksImplementation.CreateNetThread);
        Fns.CreateNetThread = create_thread;
        delPockToTypes = new del_delPockToTypes(AppDomainThunksImplementation.delPockToTypes);
        Fns.delPockToTypes = delPockToTypes;
        delPockToType = new del_delPockToType(AppDomainThunksImplementation.delPockToType);
        Fns.delPockToType = delPockToType;
        find_prop_match = new del_FindPropMatch(AppDomainThunksImplementation.FindPropMatch);
        Fns.FindPropMatch = find_prop_match;
        find_base_constructor_match = new del_FindBaseConstructorMatch(AppDomainThunksImplementation.FindBaseConstructorMatch);
        Fns.FindBaseConstructorMatch = find_base_constructor_match;
        find_method_match = new del_FindMethodMatch(AppDomainThunksImplementation.FindMethodMatch);
        Fns.FindMethodMatch = find_method_match;
        delObjectToPock = new del_delObjectToPock(AppDomainThunksImplementation.delObjectToPock);
        Fns.delObjectToPock = delObjectToPock;
        get_nth_stackSection = new del_GetNthStackSection(AppDomainThunksImplementation.GetNthStackSection);
        Fns.GetNthStackSection = get_nth_stackSection;
        clear_app_domain = new del_ClearAppDomain(AppDomainThunksImplementation.ClearAppDomain);
        Fns.ClearAppDomain = clear_app_domain;
        get_base_implementation = new del_GetBaseImplementation(AppDomainThunksImplementation.GetBaseImplementation);
        Fns.GetBaseImplementation = get_base_implementation;
        runm_operator = new del_RunmOperator(AppDomainThunksImplementation.RunmOperator);
        Fns.RunmOperator = runm_operator;
        run_operator = new del_RunOperator(AppDomainThunksImplementation.RunOperator);
        Fns.RunOperator = run_operator;
        enumerator_get_all = new del_EnumeratorGetAll(AppDomainThunksImplementation.EnumeratorGetAll);
        Fns.EnumeratorGetAll = enumerator_get_all;
        enumerator_get_next = new del_EnumeratorGetNext(AppDomainThunksImplementation.EnumeratorGetNext);
        Fns.EnumeratorGetNext = enumerator_get_next;
        enumerator_create = new del_EnumeratorCreate(AppDomainThunksImplementation.EnumeratorCreate);
        Fns.EnumeratorCreate = enumerator_create;
        emit_destroy = new del_EmitDestroy(AppDomainThunksImplementation.EmitDestroy);
        Fns.EmitDestroy = emit_destroy;
        sort_ref_array = new del_SortRefArray(AppDomainThunksImplementation.SortRefArray);
        Fns.SortRefArray = sort_ref_array;
        get_constructors = new del_GetConstructors(AppDomainThunksImplementation.GetConstructors);
        Fns.GetConstructors = get_constructors;
        break_ = new del_Break(AppDomainThunksImplementation.Break);
        Fns.Break = break_;
        in_sys_error = new del_InSysError(AppDomainThunksImplementation.InSysError);
        Fns.InSysError = in_sys_error;
        to_string = new del__ToString(AppDomainThunksImplementation._ToString);
        Fns._ToString = to_string;
        sync = new del__Sync(AppDomainThunksImplementation._Sync);
        Fns._Sync = sync;
        dup_handle = new del_DupHandle(AppDomainThunksImplementation.DupHandle);
        Fns.DupHandle = dup_handle;
        read_unicode_file = new del_ReadUnicodeFile(AppDomainThunksImplementation.ReadUnicodeFile);
        Fns.ReadUnicodeFile = read_unicode_file;
        get_type_of = new del_GetTypeOf(AppDomainThunksImplementation.GetTypeOf);
        Fns.GetTypeOf = get_type_of;
        same_reference = new del_SameReference(AppDomainThunksImplementation.SameReference);
        Fns.SameReference = same_reference;
        get_exception_message = new del_GetExceptionMessage(AppDomainThunksImplementation.GetExceptionMessage);
        Fns.GetExceptionMessage = get_exception_message;
        display_exception = new del_DisplayException(AppDomainThunksImplementation.DisplayException);
        Fns.DisplayException = display_exception;
        in_use = new del_InUse(AppDomainThunksImplementation.InUse);
        Fns.InUse = in_use;
        install_meta_data = new del_InstallMetaDataForType(AppDomainThunksImplementation.InstallMetaDataForType);
        Fns.InstallMetaDataForType = install_meta_data;
        list_all_meta_data = new del_ListAllMetaData(AppDomainThunksImplementation.ListAllMetaData);
        Fns.ListAllMetaData = list_all_meta_data;
        compact = new del_Compact(AppDomainThunksImplementation.Compact);
        Fns.Compact = compact;
        cast = new del_Cast(AppDomainThunksImplementation.Cast);
        Fns.Cast = cast;
        load_assemblies = new del_LoadAssemblies(AppDomainThunksImplementation.LoadAssemblies);
        Fns.LoadAssemblies = load_assemblies;
        load_assembly = new del_LoadAssembly(AppDomainThunksImplementation.LoadAssembly);
        Fns.LoadAssembly = load_assembly;
        bridge_stop = new del_BridgeStop(AppDomainThunksImplementation.BridgeStop);
        Fns.BridgeStop = bridge_stop;
        execute_method = new del_ExecuteMethod(AppDomainThunksImplementation.ExecuteMethod);
        Fns.ExecuteMethod = execute_method;
        get_method_display_form = new del_GetMethodDisplayForm(AppDomainThunksImplementation.GetMethodDisplayForm);
        Fns.GetMethodDisplayForm = get_method_display_form;
        call_base_constructor = new del_CallBaseConstructor(AppDomainThunksImplementation.CallBaseConstructor);
        Fns.CallBaseConstructor = call_base_constructor;
        create_exception = new del_CreateException(AppDomainThunksImplementation.CreateException);
        Fns.CreateException = create_exception;
        create_telsalin_exception = new del_CreateTelsalinException(AppDomainThunksImplementation.CreateTelsalinException);
        Fns.CreateTelsalinException = create_telsalin_exception;
        finalize_workspace = new del_FinalizeWorkspace(AppDomainThunksImplementation.FinalizeWorkspace);
        Fns.FinalizeWorkspace = finalize_workspace;
        finalize_namespace = new del_FinalizeNamespace(AppDomainThunksImplementation.FinalizeNamespace);
        Fns.FinalizeNamespace = finalize_namespace;
        get_event_args = new del_GetEventArgs(AppDomainThunksImplementation.GetEventArgs);
        Fns.GetEventArgs = get_event_args;
        raise_event = new del_RaiseEvent(AppDomainThunksImplementation.RaiseEvent);
        Fns.RaiseEvent = raise_event;
        emit_event = new del_EmitEvent(AppDomainThunksImplementation.EmitEvent);
        Fns.EmitEvent = emit_event;
        emit_field = new del_EmitField(AppDomainThunksImplementation.EmitField);
        Fns.EmitField = emit_field;
        emit_function = new del_EmitFunction(AppDomainThunksImplementation.EmitFunction);
        Fns.EmitFunction = emit_function;
        new_namespace = new del_NewNamespace(AppDomainThunksImplementation.NewNamespace);
        Fns.NewNamespace = new_namespace;
        new_workspace = new del_NewWorkspace(AppDomainThunksImplementation.NewWorkspace);
        Fns.NewWorkspace = new_workspace;
        is_type_or_namespace = new del_IsTypeOrNamespace(AppDomainThunksImplementation.IsTypeOrNamespace);
        Fns.IsTypeOrNamespace = is_type_or_namespace;
        is_namespace = new del_IsNamespace(AppDomainThunksImplementation.IsNamespace);
        Fns.IsNamespace = is_namespace;
        is_type = new del_IsType(AppDomainThunksImplementation.IsType);
        Fns.IsType = is_type;
        set_field = new del_SetField(AppDomainThunksImplementation.SetField);
        Fns.SetField = set_field;
        get_field = new del_GetField(AppDomainThunksImplementation.GetField);
        Fns.GetField = get_field;
        get_event_handler = new del_GetEventHandler(AppDomainThunksImplementation.GetEventHandler);
        Fns.GetEventHandler = get_event_handler;
        set_event_handler = new del_SetEventHandlerWeak(AppDomainThunksImplementation.SetEventHandlerWeak);
        Fns.SetEventHandlerWeak = set_event_handler;
        set_property = new del_SetProperty(AppDomainThunksImplementation.SetProperty);
        Fns.SetProperty = set_property;
        get_property = new del_GetProperty(AppDomainThunksImplementation.GetProperty);
        Fns.GetProperty = get_property;
        get_desc = new del_GetDesc(AppDomainThunksImplementation.GetDesc);
        Fns.GetDesc = get_desc;
        destroy = new del_Destroy(AppDomainThunksImplementation.Destroy);
        Fns.Destroy = destroy;
        is_interface_method = new del_IsInterfaceMethod(AppDomainThunksImplementation.IsInterfaceMethod);
        Fns.IsInterfaceMethod = is_interface_method;
        is_member = new del_IsMember(AppDomainThunksImplementation.IsMember);
        Fns.IsMember = is_member;
        get_type_builder = new del_GetTypeBuilder(AppDomainThunksImplementation.GetTypeBuilder);
        Fns.GetTypeBuilder = get_type_builder;
        get_type_flags = new del_GetTypeFlags(AppDomainThunksImplementation.GetTypeFlags);
        Fns.GetTypeFlags = get_type_flags;
        name_is_event = new del_NameIsEvent(AppDomainThunksImplementation.NameIsEvent);
        Fns.NameIsEvent = name_is_event;
        load = new del_Load(AppDomainThunksImplementation.Load);
        Fns.Load = load;
        // GetBridgeInfo is created last and is the first callback passed to BuildCallbackTable.
        get_bridge_info = new del_GetBridgeInfo(AppDomainThunksImplementation.GetBridgeInfo);
        Fns.GetBridgeInfo = get_bridge_info;
        // The argument order must match the parameter order of BuildCallbackTable exactly, since the native side
        // fills its slots by position. It does not follow the order in which the delegates were
        // created above. Adding or removing a callback means changing the delegate declarations,
        // the Fns field and this call together.
        Thunks = Module1.BuildCallbackTable((AppDomainThunksNative*)cbt, 0, Fns.GetBridgeInfo, Fns.Load, Fns.NameIsEvent, Fns.GetTypeFlags, Fns.GetTypeBuilder, Fns.IsMember, Fns.IsInterfaceMethod, Fns.Destroy, Fns.GetDesc, Fns.GetProperty, Fns.SetProperty, Fns.SetEventHandlerWeak, Fns.GetEventHandler, Fns.GetField, Fns.SetField, Fns.IsType, Fns.IsNamespace, Fns.IsTypeOrNamespace, Fns.NewWorkspace, Fns.NewNamespace, Fns.EmitFunction, Fns.EmitField, Fns.EmitEvent, Fns.RaiseEvent, Fns.GetEventArgs, Fns.FinalizeNamespace, Fns.FinalizeWorkspace, Fns.CreateTelsalinException, Fns.CreateException, Fns.CallBaseConstructor, Fns.GetMethodDisplayForm, Fns.ExecuteMethod, Fns.BridgeStop, Fns.LoadAssembly, Fns.LoadAssemblies, Fns.Cast, Fns.Compact, Fns.ListAllMetaData, Fns.InstallMetaDataForType, Fns.InUse, Fns.DisplayException, Fns.GetExceptionMessage, Fns.SameReference, Fns.GetTypeOf, Fns.ReadUnicodeFile, Fns.DupHandle, Fns._Sync, Fns._ToString, Fns.InSysError, Fns.Break, Fns.GetConstructors, Fns.SortRefArray, Fns.EmitDestroy, Fns.EnumeratorCreate, Fns.EnumeratorGetNext, Fns.EnumeratorGetAll, Fns.RunOperator, Fns.RunmOperator, Fns.GetBaseImplementation, Fns.ClearAppDomain, Fns.GetNthStackSection, Fns.delObjectToPock, Fns.FindMethodMatch, Fns.FindBaseConstructorMatch, Fns.FindPropMatch, Fns.delPockToType, Fns.delPockToTypes, Fns.CreateNetThread, Fns.AbortNetThread, Fns.SetThunks, Fns.ExitApplication, Fns.RemoveAllEvents, Fns.GetControlHandle, Fns.GetMembers, Fns.GetDefaultProperty, Fns.SetDefaultProperty, Fns.FindNetDefaultProp, Fns.GetMyType, Fns.GetClassTree, Fns.GetMemberFlags, Fns.FindOverrideTargets, Fns.CheckThreadAbort, Fns.SetUnicodeTable, Fns.ClassImplementsMember, Fns.NetControlLoad, Fns.NetControlGetIUnknown, Fns.SetDataTableContents, Fns.GetDataTableContents, Fns.SenseSearch, Fns.CreateTypedDelegate, Fns.NewDataBoundHandler, Fns.DataBoundSendChanged, Fns.GetAppDomainHandle, Fns.CallDispose, Fns.DumpObjectsToPocket, Fns.ReleaseSemaphore, Fns.OutputDebugText, 0);
    }

    /// <summary>
    /// Answers two assembly names itself and returns null for any other, which leaves the runtime's
    /// normal failure in place. string.Compare is case-sensitive and compares the whole text, so
    /// the requested name must match exactly, with no version or culture parts.
    /// </summary>
    static System.Reflection.Assembly assembly_resolve(object sender, ResolveEventArgs args)
    {
        string assname = args.Name;
        if (0 == string.Compare(assname, "Telsalin.Bridge"))
        {
            // A request for the bridge's own name is answered with the assembly that contains this
            // class.
            return System.Reflection.Assembly.GetExecutingAssembly();
        }
        else if (0 == string.Compare(assname, "TelsalinActiveWorkspace"))
        {
            // The dynamic assembly is created on the first request and cached in _activeWS, so
            // each later request returns the same AssemblyBuilder and its module is defined only
            // once.
            if (_activeWS == null)
            {
                AssemblyName n = new AssemblyName();
                n.Name = "TelsalinActiveWorkspace";
                // AssemblyBuilderAccess.Run makes the assembly runnable in memory in this domain
                // but not savable to disk; the module below gets the same name as the assembly.
                _activeWS = System.AppDomain.CurrentDomain.DefineDynamicAssembly(n, AssemblyBuilderAccess.Run);
                _activeWS.DefineDynamicModule(n.Name);
            }
            return _activeWS;
        }
        return (System.Reflection.Assembly)null;
    }

    /// <summary>
    /// Returns null for every request, so a type that the runtime cannot find stays unresolved.
    /// </summary>
    static System.Reflection.Assembly type_resolve(object sender, ResolveEventArgs args)
    {
        return (System.Reflection.Assembly)null;
    }

    /// <summary>
    /// Runs once per domain, before any static member is used. The list must exist before
    /// InternalSetThunks runs, and the domain events are hooked only after the table is built, so
    /// unload_domain finds both the list and the stored Thunks value.
    /// </summary>
    static AppDomainThunksImplementation()
    {
        NamespaceDisposers = new List<INamespaceDisposer>();
        InternalSetThunks();
        System.AppDomain.CurrentDomain.DomainUnload += unload_domain;
        System.AppDomain.CurrentDomain.AssemblyResolve += assembly_resolve;
        System.AppDomain.CurrentDomain.TypeResolve += type_resolve;
    }

    /// <summary>
    /// Dynamic assembly returned by assembly_resolve; it stays null until the first request for
    /// TelsalinActiveWorkspace.
    /// </summary>
    private static AssemblyBuilder _activeWS = null;


 

    /// <summary>
    /// Environment.Exit ends the process with exit code n and does not return, so the return 0 is
    /// never reached; it only satisfies the int signature of the delegate.
    /// </summary>
    unsafe private static int ExitApplication(void* pThis, sTelsalinInterfaces* sdyalog, int n)
    {
        Environment.Exit(n);
        return 0;
    }

    /// <summary>
    /// As in SetEventHandlerWeak, a saved events object that is not a Hashtable arrives as null,
    /// but here the object is passed on even when it is null, and the result is always 1.
    /// </summary>
    unsafe private static int RemoveAllEvents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* events)
    {
        object o = Module1.GetSavedObject(handle);
        Hashtable h  = Module1.GetSavedObject(events) as Hashtable;
        Module1._RemoveAllEvents(o, h);
        return 1;
    }

    /// <summary>
    /// Resolves the saved object and returns the 64-bit value Module1.WinFormsGetControlHandle
    /// gives for it.
    /// </summary>
    unsafe private static long GetControlHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle)
    {
        return Module1.WinFormsGetControlHandle(Module1.GetSavedObject(handle));
    }

    unsafe private static int SenseSearch(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, LOCALP* lp, char* quns, char* cp)
    {
        return Module1._SenseSearch(sdyalog, ac, lp, quns, cp);
    }

    unsafe private static int GetMembers(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp, int classes, int NonPublic, char* cp)
    {
        return Module1._GetMembers(sdyalog, handle, type, lp, classes, NonPublic, cp);
    }

    /// <summary>
    /// Resolves the object and its type as SetDefaultProperty does, but always returns 0, so no
    /// status from Module1._GetDefaultProperty comes back through the return value.
    /// </summary>
    unsafe private static int GetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp)
    {
        object o = Module1.GetSavedObject(handle);
        Type t = Module1.GetSavedType(o, type);
        Module1._GetDefaultProperty(sdyalog, o, t, lp);
        return 0;
    }

    /// <summary>
    /// 0, or the error number of the exception the setter threw.
    /// </summary>
    unsafe private static int SetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp)
    {
        object o = Module1.GetSavedObject(handle);
        Type t = Module1.GetSavedType(o, type);
        return Module1._SetDefaultProperty(sdyalog, o, t, lp);
    }

    /// <summary>
    /// handle is an array: its first element supplies the object, and the whole array, not just
    /// that element, is passed to Module1._FindNetDefaultProp. It must therefore be non-null with
    /// at least one element.
    /// </summary>
    unsafe private static tagGCHANDLE* FindNetDefaultProp(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handle, tagGCHANDLE* type, uint* fnsyn)
    {
        object o = Module1.GetSavedObject(handle[0]);
        Type t = Module1.GetSavedType(o, type);
        return Module1._FindNetDefaultProp(sdyalog, o, t, handle, fnsyn);
    }

    unsafe private static tagGCHANDLE* GetMyType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ptype, tagGCHANDLE* ac, char* name)
    {
        return Module1._GetMyType(sdyalog, ptype, ac, name);
    }

    unsafe private static int GetClassTree(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* rslt)
    {
        return Module1._GetClassTree(sdyalog, handle, type, rslt);
    }

    /// <summary>
    /// The name comes with an explicit length len and is not converted to a string here, unlike the
    /// zero-terminated names elsewhere in this class.
    /// </summary>
    unsafe private static uint GetMemberFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, ulong len)
    {
        return Module1._GetMemberFlags(handle, name, len);
    }

    unsafe private static uint FindOverrideTargets(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, tagGCHANDLE* asms, LOCALP* Fn)
    {
        return Module1._FindOverrideTargets(sdyalog, type, asms, Fn);
    }

    unsafe private static int CheckThreadAbort(void* pThis, sTelsalinInterfaces* sdyalog)
    {
        return 0;
    }

    /// <summary>
    /// Any non-zero result from Module1 becomes true; for example, 2 and -1 both give true. As with
    /// IsNamespace, U1 sends the bool as one byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private static bool ClassImplementsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* cType, tagGCHANDLE* iType, char* name, ulong n_len)
    {
        return 0 != Module1._ClassImplementsMember(cType, iType, name, n_len);
    }

    unsafe private static tagGCHANDLE* NetControlLoad(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, LOCALP* args, tagGCHANDLE** Inner)
    {
        return Module1._NetControlLoad(sdyalog, ac, name, args, Inner);
    }

    unsafe private static int NetControlGetIUnknown(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, IUnknown** ptr)
    {
        return Module1._NetControlGetIUnknown(sdyalog, handle, ptr);
    }

    /// <summary>
    /// SetDataTableContents and GetDataTableContents share one shape: a handle and two LOCALP
    /// blocks, forwarded unchanged with the interfaces pointer.
    /// </summary>
    unsafe private static int SetDataTableContents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags)
    {
        return Module1._SetDataTableContents(sdyalog, handle, data, flags);
    }

    unsafe private static int GetDataTableContents(void* pThis,  sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags)
    {
        return Module1._GetDataTableContents(sdyalog, handle, data, flags);
    }

    /// <summary>
    /// NewDataBoundHandler forwards one DATA_HANDLER_INFO block, and DataBoundSendChanged forwards
    /// a handler handle with a DATA_HANDLER_UPDATE block.
    /// </summary>
    unsafe private static int NewDataBoundHandler(void* pThis, sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info)
    {
        return Module1._NewDataBoundHandler(sdyalog, info);
    }

    unsafe private static int DataBoundSendChanged(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handler, DATA_HANDLER_UPDATE* info)
    {
        return Module1._DataBoundSendChanged(sdyalog, handler, info);
    }

    unsafe private static int GetMethodDisplayForm(void* pThis, sTelsalinInterfaces* sdyalog, GetMethodDisplayFormArgs* args)
    {
        return Module1._GetMethodDisplayForm(sdyalog, args);
    }

    /// <summary>
    /// Saves the domain this code runs in, so native code gets a handle to it in the same way as
    /// any other saved object.
    /// </summary>
    unsafe private static tagGCHANDLE* GetAppDomainHandle(void* pThis, sTelsalinInterfaces* sdyalog)
    {
        return Module1.SaveObject(System.AppDomain.CurrentDomain);
    }

    /// <summary>
    /// handles and n are forwarded together, and the int status comes from Module1._CallDispose.
    /// </summary>
    unsafe private static int CallDispose(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, ulong n)
    {
        return Module1._CallDispose(sdyalog, handles, n);
    }


    unsafe private static int ReleaseSemaphore(void*pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) 
    {
        return 0;
    }


    unsafe private static int OutputDebugText(void* pThis, sTelsalinInterfaces* sdyalog, char *text)
    {
        return 0;
    }
}
