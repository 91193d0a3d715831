// Stand-in for the APL interpreter engine: the interface the bridge reaches it through
// (README.md beside this file) and the engine's objects.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsalinEngine
{
    /// <summary>
    /// The entry point the bridge calls to start an engine.
    /// </summary>
    public static class Exports
    {
        static readonly List<Engine> engines = new List<Engine>();

        /// <summary>
        /// Starts an engine that calls .NET through the callback table thunks; returns the
        /// address of its six table pointers.
        /// </summary>
        public static long Start(long thunks)
        {
            Engine e = new Engine((IntPtr)thunks);
            lock (engines) engines.Add(e);
            return (long)e.Tables;
        }
    }

    public sealed class Engine
    {
        delegate int LoadWorkspaceFn(IntPtr s, IntPtr image, long length, IntPtr name);
        delegate int FindClassFn(IntPtr s, IntPtr workspace, IntPtr name);
        delegate int CreateInstanceFn(IntPtr s, int cls, IntPtr weak);
        delegate int ReleaseInstanceFn(IntPtr s, int inst);
        delegate int CallFn(IntPtr s, int inst, IntPtr fn, IntPtr arg, IntPtr result);
        delegate int AccessFieldFn(IntPtr s, int inst, int cls, IntPtr name, IntPtr value, IntPtr result);
        delegate int ErrorMessageFn(IntPtr s, IntPtr buf, int len);
        delegate int UnloadDomainFn(IntPtr s, IntPtr domain, IntPtr assembly, int id);
        delegate int SessionFn(IntPtr s);
        delegate int SetSysErrorFn(IntPtr s, int code);
        delegate int OutputFn(IntPtr s, int nest, IntPtr text, int kind);
        delegate int SetExceptionFn(IntPtr s, IntPtr exception, IntPtr message);
        delegate int ReleaseWeakFn(IntPtr s, ulong space, ulong classdef);
        delegate int SettingFn(IntPtr s, IntPtr name, IntPtr value);
        delegate IntPtr AllocFn(IntPtr s, long bytes);
        delegate int RefFn(IntPtr s, IntPtr p);
        delegate int AddTypeFn(IntPtr s, IntPtr assembly, IntPtr type);
        unsafe delegate int DataBindFn(IntPtr s, int op, int* id, int* token, IntPtr name, int i, int j, int* pick, int npick, IntPtr value);

        /// <summary>
        /// Slots of the bridge's callback table the engine uses; after the callbacks comes the
        /// pThis to pass them.
        /// </summary>
        const int CB_DESTROY = 7, CB_DUPHANDLE = 45, CB_COUNT = 97;

        readonly List<Delegate> rooted = new List<Delegate>();
        public readonly IntPtr Tables;
        readonly IntPtr thunks;
        readonly Interpreter interpreter;
        public readonly Net Net;
        public readonly DataBinder Binder;
        public string LastMessage { get { return lastMessage; } }
        readonly Dictionary<string, Workspace> workspaces = new Dictionary<string, Workspace>();
        readonly Dictionary<IntPtr, List<Workspace>> loadedThrough = new Dictionary<IntPtr, List<Workspace>>();
        readonly Dictionary<int, object> objects = new Dictionary<int, object>();
        readonly Dictionary<ClassDef, Dictionary<string, Arr>> shared = new Dictionary<ClassDef, Dictionary<string, Arr>>();
        readonly List<Ref> tracked = new List<Ref>();
        readonly Dictionary<object, List<KeyValuePair<Ref, Ref>>> eventTables = new Dictionary<object, List<KeyValuePair<Ref, Ref>>>();
        int next = 1, depth;
        string lastMessage = "";
        int sysError;
        bool stopped;
        public IntPtr CurrentS;

        public Engine(IntPtr thunks)
        {
            this.thunks = thunks;
            interpreter = new Interpreter(this);
            Net = new Net(this);
            Binder = new DataBinder(this);
            IntPtr telsalin = Table(
                (LoadWorkspaceFn)LoadWorkspace, (FindClassFn)FindClass, (CreateInstanceFn)CreateInstance,
                (ReleaseInstanceFn)ReleaseInstance, (CallFn)Call, (AccessFieldFn)AccessField,
                (ErrorMessageFn)ErrorMessage, (UnloadDomainFn)UnloadDomain, (SessionFn)ShowSession,
                (SetSysErrorFn)SetSysError, (OutputFn)Output, (SessionFn)Shutdown,
                (SetExceptionFn)SetException, (ReleaseWeakFn)ReleaseWeak, (SettingFn)Setting);
            IntPtr memory = Table((AllocFn)Alloc, (RefFn)AddRef, (RefFn)Release);
            IntPtr meta = Table((AddTypeFn)AddType);
            IntPtr empty = Table();
            IntPtr objects;
            unsafe { objects = Table((DataBindFn)DataBind); }
            Tables = Marshal.AllocHGlobal(6 * IntPtr.Size);
            IntPtr[] t = { telsalin, objects, memory, empty, empty, meta };
            Marshal.Copy(t, 0, Tables, 6);
        }

        IntPtr Table(params Delegate[] fns)
        {
            IntPtr block = Marshal.AllocHGlobal(Math.Max(1, fns.Length) * IntPtr.Size);
            Marshal.WriteIntPtr(block, IntPtr.Zero);
            for (int i = 0; i < fns.Length; i++)
            {
                rooted.Add(fns[i]);
                Marshal.WriteIntPtr(block, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(fns[i]));
            }
            return block;
        }

        public IntPtr Callback(int slot)
        {
            IntPtr fp = Marshal.ReadIntPtr(thunks, slot * IntPtr.Size);
            if (IntPtr.Zero == fp) throw new AplError(90, "The .NET bridge has been unloaded");
            return fp;
        }

        public IntPtr PThis { get { return Marshal.ReadIntPtr(thunks, CB_COUNT * IntPtr.Size); } }

        /// <summary>
        /// Lets the bridge free a handle the engine owns.
        /// </summary>
        public unsafe void DestroyHandle(IntPtr h)
        {
            if (IntPtr.Zero != h)
                ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)Callback(CB_DESTROY))(PThis, CurrentS, h);
        }

        public unsafe IntPtr DupHandle(IntPtr h)
        {
            return ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr>)Callback(CB_DUPHANDLE))(PThis, CurrentS, h);
        }

        /// <summary>
        /// A .NET object the engine holds through a handle of its own, freed by Sweep once no
        /// field holds it.
        /// </summary>
        public Ref Track(IntPtr h)
        {
            Ref r = new Ref(h);
            tracked.Add(r);
            return r;
        }

        /// <summary>
        /// After the outermost entry: frees the handles of the .NET objects that no instance or
        /// shared field holds.
        /// </summary>
        void Sweep()
        {
            HashSet<Ref> held = new HashSet<Ref>();
            foreach (object o in objects.Values)
                if (o is Instance) foreach (Arr v in ((Instance)o).Fields.Values) Mark(v, held);
            foreach (Dictionary<string, Arr> d in shared.Values)
                foreach (Arr v in d.Values) Mark(v, held);
            foreach (Binding b in Binder.Bindings) held.Add(b.Handler);
            foreach (List<KeyValuePair<Ref, Ref>> l in eventTables.Values)
                foreach (KeyValuePair<Ref, Ref> t in l) { held.Add(t.Key); held.Add(t.Value); }
            foreach (Ref r in tracked)
                if (!held.Contains(r)) DestroyHandle(r.Handle);
            tracked.RemoveAll(r => !held.Contains(r));
        }

        static void Mark(object o, HashSet<Ref> held)
        {
            if (o is Ref) held.Add((Ref)o);
            else if (o is TypeRef) held.Add(((TypeRef)o).Type);
            else if (o is Arr) foreach (object i in ((Arr)o).Items) Mark(i, held);
        }

        /// <summary>
        /// The objects whose events an APL instance or class handles, each with the bridge's
        /// table of its handlers; kept until the instance is released.
        /// </summary>
        public List<KeyValuePair<Ref, Ref>> EventTables(object owner)
        {
            List<KeyValuePair<Ref, Ref>> l;
            if (!eventTables.TryGetValue(owner, out l)) eventTables[owner] = l = new List<KeyValuePair<Ref, Ref>>();
            return l;
        }

        public Dictionary<string, Arr> SharedOf(ClassDef c)
        {
            Dictionary<string, Arr> d;
            if (!shared.TryGetValue(c, out d))
            {
                d = new Dictionary<string, Arr>();
                shared[c] = d;
                foreach (FieldDef f in c.Fields)
                    if (f.Shared && null != f.Init) d[f.Name] = interpreter.Initial(f, c, null);
            }
            return d;
        }

        /// <summary>
        /// Runs an entry of the interface under the engine's lock; an APL error becomes its number,
        /// with its message kept for ErrorMessage.
        /// </summary>
        int Guard(IntPtr s, Func<int> body)
        {
            lock (this)
            {
                IntPtr outer = CurrentS;
                CurrentS = s;
                depth++;
                try
                {
                    if (stopped) throw new AplError(1, "The engine has been stopped");
                    if (0 != sysError) throw new AplError(sysError, "SYSERROR " + sysError);
                    return body();
                }
                catch (AplError e)
                {
                    lastMessage = e.Message;
                    return e.En;
                }
                catch (Exception e)
                {
                    lastMessage = e.Message;
                    return 90;
                }
                finally
                {
                    if (0 == --depth) Sweep();
                    CurrentS = outer;
                }
            }
        }

        int LoadWorkspace(IntPtr s, IntPtr image, long length, IntPtr name)
        {
            return Guard(s, () =>
            {
                string wsName = Marshal.PtrToStringUni(name);
                Workspace ws;
                if (!workspaces.TryGetValue(wsName, out ws))
                {
                    byte[] bytes = new byte[length];
                    Marshal.Copy(image, bytes, 0, (int)length);
                    ws = Workspace.Parse(new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'));
                    workspaces[wsName] = ws;
                    foreach (ClassDef c in ws.Classes.Values)
                    {
                        c.Index = next++;
                        objects[c.Index] = c;
                    }
                }
                List<Workspace> own;
                if (!loadedThrough.TryGetValue(s, out own)) loadedThrough[s] = own = new List<Workspace>();
                if (!own.Contains(ws)) own.Add(ws);
                return 0;
            });
        }

        /// <summary>
        /// The class of that name in the workspace loaded under that name.
        /// </summary>
        int FindClass(IntPtr s, IntPtr workspace, IntPtr name)
        {
            Workspace ws;
            ClassDef c;
            lock (this)
                return workspaces.TryGetValue(Marshal.PtrToStringUni(workspace), out ws) && ws.Classes.TryGetValue(Marshal.PtrToStringUni(name), out c) ? c.Index : 0;
        }

        /// <summary>
        /// A new instance: fields get their initial values, then a niladic constructor runs if the
        /// class has one. Returns the instance's index, 0 on failure.
        /// </summary>
        int CreateInstance(IntPtr s, int cls, IntPtr weak)
        {
            int index = 0;
            int err = Guard(s, () =>
            {
                object o;
                ClassDef c = objects.TryGetValue(cls, out o) ? o as ClassDef : null;
                if (null == c) throw new AplError(6, "VALUE ERROR: no class " + cls);
                index = NewInstance(c, weak, null).Index;
                return 0;
            });
            return 0 == err ? index : 0;
        }

        /// <summary>
        /// A new instance: fields get their initial values, then the constructor runs that takes
        /// the arguments (the niladic one when there are none).
        /// </summary>
        public Instance NewInstance(ClassDef c, IntPtr weak, Arr args)
        {
            Instance inst = new Instance { Index = next++, Class = c, Weak = weak };
            List<ClassDef> chain = new List<ClassDef>();
            for (ClassDef k = c; null != k; k = k.Base) chain.Insert(0, k);
            foreach (ClassDef k in chain)
                foreach (FieldDef f in k.Fields)
                    if (!f.Shared && null != f.Init) inst.Fields[f.Name] = interpreter.Initial(f, k, inst);
            objects[inst.Index] = inst;
            foreach (FnDef ctor in c.Constructors())
                if ((null == ctor.Right) == (null == args))
                {
                    interpreter.Run(ctor, inst, null, args, 1);
                    return inst;
                }
            if (null != args) throw new AplError(5, "LENGTH ERROR: no constructor of " + c.Name + " takes an argument");
            return inst;
        }

        int ReleaseInstance(IntPtr s, int inst)
        {
            return Guard(s, () =>
            {
                object o;
                if (objects.TryGetValue(inst, out o) && o is Instance)
                {
                    objects.Remove(inst);
                    eventTables.Remove(o);
                    DestroyHandle(((Instance)o).Weak);
                }
                return 0;
            });
        }

        /// <summary>
        /// Runs function fn of an instance, or of a class (shared functions), with the argument in
        /// arg (null: none); the result pocket goes to *result.
        /// </summary>
        int Call(IntPtr s, int inst, IntPtr fn, IntPtr arg, IntPtr result)
        {
            return Guard(s, () =>
            {
                Marshal.WriteIntPtr(result, IntPtr.Zero);
                object o;
                string name = Marshal.PtrToStringUni(fn);
                // Instance 0 is the root: a shared function of any class (a delegate made for a
                // function reference).
                if (0 == inst) o = System.Linq.Enumerable.FirstOrDefault(Classes(), k => null != k.FindFunction(name));
                else objects.TryGetValue(inst, out o);
                if (null == o) throw new AplError(6, "VALUE ERROR: no instance " + inst);
                Instance self = o as Instance;
                ClassDef c = null != self ? self.Class : (ClassDef)o;
                FnDef def = c.FindFunction(name);
                if (null == def) throw new AplError(6, "VALUE ERROR: " + name);
                Arr right = IntPtr.Zero == arg ? null : Pockets.ToArr(this, arg);
                if (null != right && null == def.Right) throw new AplError(5, "LENGTH ERROR: " + name + " takes no argument");
                Arr r = interpreter.Run(def, self, null, right, 1);
                if (null != r) Marshal.WriteIntPtr(result, Pockets.FromArr(this, r));
                return 0;
            });
        }

        int AccessField(IntPtr s, int inst, int cls, IntPtr name, IntPtr value, IntPtr result)
        {
            return Guard(s, () =>
            {
                string n = Marshal.PtrToStringUni(name);
                object o;
                objects.TryGetValue(0 == inst ? cls : inst, out o);
                Instance self = o as Instance;
                ClassDef c = null != self ? self.Class : o as ClassDef;
                FieldDef f = null == c ? null : c.FindField(n);
                if (null == f) throw new AplError(6, "VALUE ERROR: " + n);
                Dictionary<string, Arr> store = f.Shared || null == self ? SharedOf(c) : self.Fields;
                if (IntPtr.Zero != value)
                {
                    store[n] = Pockets.ToArr(this, value);
                    return 0;
                }
                Arr v;
                if (!store.TryGetValue(n, out v)) throw new AplError(6, "VALUE ERROR: " + n);
                Marshal.WriteIntPtr(result, Pockets.FromArr(this, v));
                return 0;
            });
        }

        int ErrorMessage(IntPtr s, IntPtr buf, int len)
        {
            string m = lastMessage;
            int n = Math.Min(m.Length, len);
            Marshal.Copy(m.ToCharArray(), 0, buf, n);
            return n;
        }

        /// <summary>
        /// Forgets the workspace loaded for an assembly that goes away, with its classes and
        /// their instances.
        /// </summary>
        int UnloadDomain(IntPtr s, IntPtr domain, IntPtr assembly, int id)
        {
            return Guard(s, () =>
            {
                Workspace ws;
                string name = Marshal.PtrToStringUni(assembly);
                if (!workspaces.TryGetValue(name, out ws)) return 0;
                workspaces.Remove(name);
                foreach (List<Workspace> own in loadedThrough.Values) own.Remove(ws);
                foreach (int k in new List<int>(objects.Keys))
                {
                    object o = objects[k];
                    ClassDef c = o as ClassDef ?? ((Instance)o).Class;
                    if (c.Workspace != ws) continue;
                    objects.Remove(k);
                    eventTables.Remove(o);
                    if (o is Instance) DestroyHandle(((Instance)o).Weak);
                }
                return 0;
            });
        }

        int ShowSession(IntPtr s)
        {
            Console.Error.WriteLine("TelsalinEngine: this stand-in has no session window");
            return 0;
        }

        int SetSysError(IntPtr s, int code)
        {
            sysError = code;
            return 0;
        }

        int Output(IntPtr s, int nest, IntPtr text, int kind)
        {
            Console.Error.WriteLine(new string(' ', 2 * Math.Max(0, nest)) + Marshal.PtrToStringUni(text));
            return 0;
        }

        int Shutdown(IntPtr s)
        {
            lock (this) stopped = true;
            return 0;
        }

        /// <summary>
        /// A .NET exception reached APL: its message is the last error's (the stand-in has no
        /// ⎕EXCEPTION, so the exception's handle is freed); Exceptions counts them.
        /// </summary>
        public int Exceptions;

        int SetException(IntPtr s, IntPtr exception, IntPtr message)
        {
            lock (this)
            {
                Exceptions++;
                lastMessage = Marshal.PtrToStringUni(message);
                CurrentS = s;
                DestroyHandle(exception);
            }
            return 0;
        }

        /// <summary>
        /// The weak references of an emitted class's object: its instance and class; the instance
        /// is released.
        /// </summary>
        int ReleaseWeak(IntPtr s, ulong space, ulong classdef)
        {
            return ReleaseInstance(s, (int)space);
        }

        /// <summary>
        /// A setting of the hosting interpreter: the stand-in has none that changes what it does.
        /// </summary>
        int Setting(IntPtr s, IntPtr name, IntPtr value)
        {
            return 0;
        }

        IntPtr Alloc(IntPtr s, long bytes) { return Pockets.Alloc(bytes); }
        int AddRef(IntPtr s, IntPtr p) { Pockets.AddRef(p); return 0; }
        int Release(IntPtr s, IntPtr p)
        {
            lock (this)
            {
                IntPtr outer = CurrentS;
                CurrentS = s;
                try { Pockets.Release(this, p); }
                finally { CurrentS = outer; }
            }
            return 0;
        }

        /// <summary>
        /// A data-binding request of a bridge handler (the objects table).
        /// </summary>
        unsafe int DataBind(IntPtr s, int op, int* id, int* token, IntPtr name, int i, int j, int* pick, int npick, IntPtr value)
        {
            int result = 0;
            int err = Guard(s, () =>
            {
                result = Binder.Serve(op, id, token, Marshal.PtrToStringUni(name), i, pick, npick, value);
                return 0;
            });
            return 0 == err ? result : -1;
        }

        /// <summary>
        /// The classes of the workspaces loaded through the running interface block, else of
        /// every loaded workspace.
        /// </summary>
        public IEnumerable<ClassDef> Classes()
        {
            List<Workspace> own;
            foreach (Workspace ws in loadedThrough.TryGetValue(CurrentS, out own) ? own : (IEnumerable<Workspace>)workspaces.Values)
                foreach (ClassDef c in ws.Classes.Values) yield return c;
        }

        /// <summary>
        /// A .NET type the engine can name: the stand-in finds types when it meets their names.
        /// </summary>
        int AddType(IntPtr s, IntPtr assembly, IntPtr type)
        {
            return 0;
        }
    }
}
