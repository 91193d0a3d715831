// Stand-in for the APL interpreter engine: using .NET through the bridge's callbacks
// (⎕USING, ⎕NEW, and dotted names on .NET references and types).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsalinEngine
{
    /// <summary>
    /// A .NET type named through ⎕USING (a Ref to the Type object).
    /// </summary>
    public sealed class TypeRef
    {
        public readonly Ref Type;
        public readonly string Name;
        public TypeRef(Ref type, string name) { Type = type; Name = name; }
        public override string ToString() { return "(" + Name + ")"; }
    }

    /// <summary>
    /// An APL class named in APL code.
    /// </summary>
    public sealed class ClassRef
    {
        public readonly ClassDef Class;
        public ClassRef(ClassDef c) { Class = c; }
        public override string ToString() { return "#." + Class.Name; }
    }

    public sealed unsafe class Net
    {
        const int CB_LOAD = 1, CB_ISMEMBER = 5, CB_GETPROPERTY = 9, CB_SETPROPERTY = 10, CB_GETFIELD = 13,
            CB_SETFIELD = 14, CB_GETTYPEOF = 43, CB_EXECUTEMETHOD = 31, CB_INUSE = 39,
            CB_NAMEISEVENT = 2, CB_SETEVENTHANDLER = 11, CB_SAMEREFERENCE = 42, CB_LOADASSEMBLIES = 34,
            CB_CAST = 35, CB_TOSTRING = 47, CB_RUNOPERATOR = 56, CB_RUNMOPERATOR = 57, CB_RAISEEVENT = 23;

        readonly Engine engine;
        readonly Dictionary<string, IntPtr> caches = new Dictionary<string, IntPtr>();

        public Net(Engine engine) { this.engine = engine; }

        IntPtr S { get { return engine.CurrentS; } }

        /// <summary>
        /// The assemblies of a ⎕USING (the parts after the commas; an entry without one means
        /// mscorlib), as the bridge's assembly cache.
        /// </summary>
        IntPtr Cache(List<string> usings)
        {
            List<string> files = new List<string>();
            foreach (string u in usings)
            {
                int comma = u.IndexOf(',');
                string file = comma >= 0 && comma + 1 < u.Length ? u.Substring(comma + 1).Trim() : "mscorlib.dll";
                if (!files.Contains(file)) files.Add(file);
            }
            if (0 == files.Count) files.Add("mscorlib.dll");
            string key = string.Join(",", files);
            IntPtr ac;
            if (!caches.TryGetValue(key, out ac))
            {
                fixed (char* names = key)
                    ac = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, IntPtr>)engine.Callback(CB_LOADASSEMBLIES))(engine.PThis, S, IntPtr.Zero, IntPtr.Zero, names);
                caches[key] = ac;
            }
            return ac;
        }

        /// <summary>
        /// A .NET type by (dotted) name, tried under each ⎕USING namespace (in its assemblies,
        /// else in those the process has loaded); null when none has it.
        /// </summary>
        public TypeRef FindType(List<string> usings, string name)
        {
            IntPtr ac = Cache(usings);
            List<string> prefixes = new List<string> { "" };
            foreach (string u in usings)
            {
                string ns = u.Split(',')[0].Trim();
                if (ns.Length > 0) prefixes.Add(ns + ".");
            }
            prefixes.Add("System.");
            foreach (string prefix in prefixes)
            {
                IntPtr handle;
                fixed (char* full = prefix + name)
                    handle = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, IntPtr>)engine.Callback(CB_GETTYPEOF))(engine.PThis, S, ac, full);
                if (IntPtr.Zero != handle) return new TypeRef(engine.Track(handle), prefix + name);
            }
            return null;
        }

        static IntPtr Slot()
        {
            IntPtr slot = Marshal.AllocHGlobal(64);
            for (int i = 0; i < 64; i += 8) Marshal.WriteInt64(slot, i, 0);
            return slot;
        }

        IntPtr ArgSlot(Arr args)
        {
            IntPtr slot = Slot();
            if (null != args) Marshal.WriteIntPtr(slot, Pockets.FromArr(engine, args));
            return slot;
        }

        /// <summary>
        /// Takes the pocket a callback left in a slot as an array, and frees the slot.
        /// </summary>
        Arr Take(IntPtr slot)
        {
            IntPtr p = Marshal.ReadIntPtr(slot);
            Arr r = IntPtr.Zero == p ? null : Pockets.ToArr(engine, p);
            if (IntPtr.Zero != p) Pockets.Release(engine, p);
            Marshal.FreeHGlobal(slot);
            return r;
        }

        void Check(int err)
        {
            if (0 != err) throw new AplError(err, engine.LastMessage);
        }

        /// <summary>
        /// ⎕NEW: a .NET object of the type with the constructor the arguments fit.
        /// </summary>
        public Arr New(TypeRef type, Arr args)
        {
            return Arr.Scalar(engine.Track(Construct(type, args)));
        }

        /// <summary>
        /// The handle of a new object: the constructor's exception becomes an APL error with its
        /// message; a null object (no constructor fits) is refused.
        /// </summary>
        IntPtr Construct(TypeRef type, Arr args)
        {
            IntPtr slot = ArgSlot(args);
            int raised = engine.Exceptions;
            IntPtr obj = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, IntPtr, IntPtr, IntPtr>)engine.Callback(CB_LOAD))(engine.PThis, S, IntPtr.Zero, null, type.Type.Handle, slot);
            Take(slot);
            if (raised != engine.Exceptions) throw new AplError(90, engine.LastMessage);
            if (IntPtr.Zero == obj || 0 == ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)engine.Callback(CB_INUSE))(engine.PThis, S, obj))
            {
                engine.DestroyHandle(obj);
                throw new AplError(11, "DOMAIN ERROR: no constructor of " + type.Name + " takes these arguments");
            }
            return obj;
        }

        /// <summary>
        /// A new System.Object that stands for an APL object in .NET.
        /// </summary>
        public IntPtr NewObject()
        {
            return Construct(FindType(new List<string>(), "Object"), null);
        }

        /// <summary>
        /// What a member of an object (or, with a type, a static member) is: 1 field, 2 property,
        /// 3 method, 0 none; list gets the bridge's member list. A cast object is looked up in the
        /// type it was cast to; nonPublic adds the object's own protected and private members.
        /// </summary>
        public int Member(Ref obj, TypeRef type, string name, out IntPtr list, bool nonPublic = false)
        {
            int syn;
            IntPtr l;
            int kind;
            if (null == type && null != obj) type = obj.As;
            fixed (char* n = name)
                kind = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, int*, IntPtr*, int, int>)engine.Callback(CB_ISMEMBER))(engine.PThis, S, null == obj ? IntPtr.Zero : obj.Handle, null == type ? IntPtr.Zero : type.Type.Handle, n, &syn, &l, (null == obj ? 0 : 8) | (nonPublic ? 4 : 0));
            list = l;
            return kind;
        }

        public Arr Get(Ref obj, TypeRef type, string name, bool nonPublic = false)
        {
            IntPtr list;
            int kind = Member(obj, type, name, out list, nonPublic);
            if (1 != kind && 2 != kind) { engine.DestroyHandle(list); throw new AplError(6, "VALUE ERROR: " + name); }
            IntPtr slot = Slot();
            int err = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)engine.Callback(1 == kind ? CB_GETFIELD : CB_GETPROPERTY))(engine.PThis, S, null == obj ? IntPtr.Zero : obj.Handle, list, slot);
            engine.DestroyHandle(list);
            Arr r = Take(slot);
            Check(err);
            return r;
        }

        public void Set(Ref obj, TypeRef type, string name, Arr value)
        {
            IntPtr list;
            int kind = Member(obj, type, name, out list);
            if (1 != kind && 2 != kind) { engine.DestroyHandle(list); throw new AplError(6, "VALUE ERROR: " + name); }
            IntPtr slot = ArgSlot(value);
            IntPtr h = null == obj ? IntPtr.Zero : obj.Handle;
            int err = 1 == kind
                ? ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)engine.Callback(CB_SETFIELD))(engine.PThis, S, h, list, slot)
                : ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, int>)engine.Callback(CB_SETPROPERTY))(engine.PThis, S, h, list, slot, 0);
            engine.DestroyHandle(list);
            Take(slot);
            Check(err);
        }

        /// <summary>
        /// obj.onName←'fn': when the object has event Name, APL function fn of the instance (or
        /// of the class) handles it, with the sender and the event's arguments; '' detaches it.
        /// The bridge keeps the handlers in one Hashtable for each object and owner. False when
        /// the object has no such event.
        /// </summary>
        public bool SetHandler(Ref obj, string member, object owner, int idx, Arr fn)
        {
            if (!member.StartsWith("on") || member.Length < 3) return false;
            string name = member.Substring(2);
            int isEvent;
            fixed (char* n = name)
                isEvent = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, int>)engine.Callback(CB_NAMEISEVENT))(engine.PThis, S, obj.Handle, IntPtr.Zero, n);
            if (0 == isEvent) return false;
            List<KeyValuePair<Ref, Ref>> tables = engine.EventTables(owner);
            Ref table = null;
            foreach (KeyValuePair<Ref, Ref> t in tables)
                if (0 != ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, int>)engine.Callback(CB_SAMEREFERENCE))(engine.PThis, S, t.Key.Handle, obj.Handle)) table = t.Value;
            if (null == table)
            {
                table = engine.Track(Construct(FindType(new List<string>(), "Collections.Hashtable"), null));
                tables.Add(new KeyValuePair<Ref, Ref>(obj, table));
            }
            byte[] ev = Encoding.UTF8.GetBytes(name + "\0"), handler = Encoding.UTF8.GetBytes((fn.AsItem() is FnRef ? fn.AsItem().ToString() : fn.Text()) + "\0");
            int raised = engine.Exceptions, done;
            fixed (byte* e = ev)
            fixed (byte* h = handler)
                done = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int, IntPtr, long, long, byte*, byte*, int>)engine.Callback(CB_SETEVENTHANDLER))(engine.PThis, S, obj.Handle, idx, table.Handle, 0, 0, e, h);
            if (raised != engine.Exceptions) throw new AplError(90, engine.LastMessage);
            if (0 == done) throw new AplError(11, "DOMAIN ERROR: " + member);
            return true;
        }

        /// <summary>
        /// A scalar primitive (its glyph) on items of which one or both are .NET objects, through
        /// the bridge's operator entries (l null: monadic); an item that is no object goes as an
        /// APL value. A null reference equals nothing but another one.
        /// </summary>
        public object Operator(char glyph, object l, object r)
        {
            Ref lr = l as Ref, rr = r as Ref;
            if (null != lr && IntPtr.Zero == lr.Handle || null != rr && IntPtr.Zero == rr.Handle)
            {
                if ('=' != glyph && '≠' != glyph) throw new AplError(11, "DOMAIN ERROR");
                return (null != lr && null != rr && lr.Handle == rr.Handle) == ('=' == glyph) ? 1.0 : 0.0;
            }
            object value = null != l && null == lr ? l : null == rr ? r : null;
            IntPtr args = ArgSlot(null == value ? null : Arr.Scalar(value)), result = Slot();
            int err = null == l
                ? ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, int, int>)engine.Callback(CB_RUNMOPERATOR))(engine.PThis, S, args, rr.Handle, glyph)
                : ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, int>)engine.Callback(CB_RUNOPERATOR))(engine.PThis, S, args, null == lr ? IntPtr.Zero : lr.Handle, null == rr ? IntPtr.Zero : rr.Handle, result, glyph);
            Arr monadic = Take(args), dyadic = Take(result), got = null == l ? monadic : dyadic;
            // 11: no operator fits the operands.
            if (11 == err || 0 == err && null == got) throw new AplError(11, "DOMAIN ERROR");
            Check(err);
            return got.AsItem();
        }

        /// <summary>
        /// Raises event name of the object with the arguments (a vector, one item a parameter of
        /// the event's delegate); nothing happens when no handler is attached.
        /// </summary>
        public void Raise(Ref obj, string name, Arr args)
        {
            IntPtr slot = ArgSlot(args);
            int err;
            fixed (char* n = name)
                err = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, IntPtr, int>)engine.Callback(CB_RAISEEVENT))(engine.PThis, S, obj.Handle, n, slot);
            Take(slot);
            Check(err);
        }

        /// <summary>
        /// ⍕ of an item: a .NET object's ToString through the bridge (in the type it was cast
        /// to); a decimal float as the .NET number it stands for.
        /// </summary>
        public string Text(object item)
        {
            Ref obj = item as Ref;
            if (item is Decf)
            {
                IntPtr args = ArgSlot(Arr.Scalar(item));
                obj = engine.Track(((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int, IntPtr, IntPtr, IntPtr, IntPtr>)engine.Callback(CB_CAST))(engine.PThis, S, 0, FindType(new List<string>(), "Object").Type.Handle, IntPtr.Zero, args));
                Take(args);
            }
            if (null == obj) return item.ToString();
            IntPtr slot = Slot();
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)engine.Callback(CB_TOSTRING))(engine.PThis, S, obj.Handle, null == obj.As ? IntPtr.Zero : obj.As.Type.Handle, slot);
            return Take(slot).Text();
        }

        /// <summary>
        /// Calls the method (an overload the arguments fit) with args (null: none); its result, or
        /// null for void.
        /// </summary>
        public Arr Call(Ref obj, TypeRef type, IntPtr list, Arr args)
        {
            IntPtr block = Marshal.AllocHGlobal(168);
            for (int i = 0; i < 168; i += 8) Marshal.WriteInt64(block, i, 0);
            IntPtr argSlot = ArgSlot(args), result = Slot();
            Marshal.WriteIntPtr(block, 0, null == obj ? IntPtr.Zero : obj.Handle);
            if (null == type && null != obj) type = obj.As;
            Marshal.WriteIntPtr(block, 8, null == type ? IntPtr.Zero : type.Type.Handle);
            Marshal.WriteIntPtr(block, 16, list);
            Marshal.WriteIntPtr(block, 24, argSlot);
            Marshal.WriteIntPtr(block, 32, result);
            int err = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)engine.Callback(CB_EXECUTEMETHOD))(engine.PThis, S, block);
            Marshal.FreeHGlobal(block);
            Take(argSlot);
            Arr r = Take(result);
            Check(err);
            return r;
        }
    }

    /// <summary>
    /// A .NET method as an APL function (no argument when called niladically).
    /// </summary>
    public sealed class NetMethod : Fn
    {
        readonly Net net;
        readonly Ref obj;
        readonly TypeRef type;
        readonly Ref list;

        public NetMethod(Net net, Ref obj, TypeRef type, Ref list)
        {
            this.net = net;
            this.obj = obj;
            this.type = type;
            this.list = list;
        }

        public Arr Niladic() { return net.Call(obj, type, list.Handle, null) ?? Arr.Empty; }
        public override Arr Monadic(Arr r) { return net.Call(obj, type, list.Handle, r) ?? Arr.Empty; }
    }
}
