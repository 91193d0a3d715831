// Stand-in for the APL interpreter engine: evaluating statements and running functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelsalinEngine
{
    /// <summary>
    /// An instance of an APL class: its fields, and the .NET object that stands for it (a weak
    /// handle the bridge made).
    /// </summary>
    public sealed class Instance
    {
        public int Index;
        public ClassDef Class;
        public Dictionary<string, Arr> Fields = new Dictionary<string, Arr>();
        public IntPtr Weak;
        public override string ToString() { return "#." + Class.Name; }
    }

    /// <summary>
    /// One running function (or a field initialiser): its local names, its object and ⎕IO.
    /// </summary>
    public sealed class Frame
    {
        public Interpreter I;
        public Instance Self;
        public ClassDef Class;
        public Dictionary<string, Arr> Vars = new Dictionary<string, Arr>();
        public HashSet<string> Localized = new HashSet<string>();
        public int IO = 1;
        public List<string> Using;

        public bool TryGet(string name, out Arr v)
        {
            if (Vars.TryGetValue(name, out v)) return true;
            if (null != Self && Self.Fields.TryGetValue(name, out v)) return true;
            Dictionary<string, Arr> shared = I.SharedFields(Class, name);
            return null != shared && shared.TryGetValue(name, out v);
        }

        /// <summary>
        /// A variable or field; else an APL class of the workspace, or a .NET type through ⎕USING.
        /// </summary>
        public Arr Get(string name)
        {
            Arr v;
            if (TryGet(name, out v)) return v;
            object r = I.ClassOrType(this, name);
            if (null != r) return Arr.Scalar(r);
            throw new AplError(6, "VALUE ERROR: " + name);
        }

        public void Set(string name, Arr value)
        {
            if (Localized.Contains(name) || Vars.ContainsKey(name)) { Vars[name] = value; return; }
            FieldDef f = null == Class ? null : Class.FindField(name);
            if (null != f && !f.Shared && null != Self) { Self.Fields[name] = value; I.Engine.Binder.Changed(Self.Fields, name); return; }
            if (null != f && f.Shared) { I.SharedFields(Class, name)[name] = value; I.Engine.Binder.Changed(I.SharedFields(Class, name), name); return; }
            Vars[name] = value;
        }

        public FnDef Function(string name)
        {
            return null == Class ? null : Class.FindFunction(name);
        }
    }

    public sealed class UserFn : Fn
    {
        readonly Interpreter I;
        readonly FnDef def;
        readonly Instance self;
        readonly int io;

        public UserFn(Interpreter I, FnDef def, Instance self, int io)
        {
            this.I = I;
            this.def = def;
            this.self = self;
            this.io = io;
        }

        public override Arr Monadic(Arr r) { return I.Run(def, self, null, r, io); }
        public override Arr Dyadic(Arr l, Arr r)
        {
            if (null == def.Left) throw new AplError(2, "SYNTAX ERROR: " + def.Name + " takes no left argument");
            return I.Run(def, self, l, r, io);
        }
    }

    /// <summary>
    /// ⎕SIGNAL, ⎕UCS and ⎕OR (a reference to the function named).
    /// </summary>
    public sealed class SysFn : Fn
    {
        readonly string name;
        public SysFn(string name) { this.name = name; }

        public static string Message(int en)
        {
            switch (en)
            {
                case 1: return "WS FULL";
                case 2: return "SYNTAX ERROR";
                case 3: return "INDEX ERROR";
                case 4: return "RANK ERROR";
                case 5: return "LENGTH ERROR";
                case 6: return "VALUE ERROR";
                case 11: return "DOMAIN ERROR";
                case 16: return "NONCE ERROR";
                case 90: return "EXCEPTION";
            }
            return "ERROR " + en;
        }

        public override Arr Monadic(Arr r)
        {
            if (name == "⎕SIGNAL")
            {
                if (0 == r.Count || 0 == r.Int(0)) return Arr.Empty;
                throw new AplError(r.Int(0), Message(r.Int(0)));
            }
            if (name == "⎕UCS")
                return new Arr(r.Shape, Array.ConvertAll(r.Items, o => o is char ? (object)(double)(char)o : (object)(char)(int)(double)o));
            if (name == "⎕OR")
                return Arr.Scalar(new FnRef(r.Text()));
            throw new AplError(2, "SYNTAX ERROR: " + name);
        }

        public override Arr Dyadic(Arr l, Arr r)
        {
            if (name == "⎕SIGNAL")
            {
                if (0 == r.Count || 0 == r.Int(0)) return Arr.Empty;
                throw new AplError(r.Int(0), l.Text());
            }
            throw new AplError(2, "SYNTAX ERROR: " + name);
        }
    }

    public sealed class Interpreter
    {
        readonly Engine engine;
        public Interpreter(Engine engine) { this.engine = engine; }

        public Engine Engine { get { return engine; } }

        public Dictionary<string, Arr> SharedFields(ClassDef cls, string name)
        {
            for (ClassDef c = cls; null != c; c = c.Base)
            {
                FieldDef f = c.Fields.Find(x => x.Name == name && x.Shared);
                if (null != f) return engine.SharedOf(c);
            }
            return null;
        }

        abstract class Item { }
        /// <summary>
        /// A value; Spread marks a numeric literal, whose numbers are items of a strand each.
        /// Run, for a niladic function, calls it where it may give no result (alone in a
        /// statement).
        /// </summary>
        sealed class ValItem : Item { public Func<Arr> Eval; public bool Spread; public Func<Arr> Run; }
        sealed class FnItem : Item { public Fn F; }
        /// <summary>
        /// name←, name[index]←, or (target).name← when Target is given.
        /// </summary>
        sealed class AssignItem : Item { public string Name; public List<Tok> Index; public List<Tok> Target; }

        static int Match(List<Tok> toks, int i, T open, T close)
        {
            int depth = 0;
            for (int j = i; j < toks.Count; j++)
            {
                if (toks[j].Kind == open) depth++;
                else if (toks[j].Kind == close && 0 == --depth) return j;
            }
            throw new AplError(2, "SYNTAX ERROR: unbalanced " + open);
        }

        static readonly HashSet<string> sysFns = new HashSet<string> { "⎕SIGNAL", "⎕UCS", "⎕OR" };

        /// <summary>
        /// Type ⎕DR obj: the object seen as that .NET type (its members are looked up there).
        /// </summary>
        sealed class CastFn : Fn
        {
            readonly Engine engine;
            public CastFn(Engine engine) { this.engine = engine; }

            public override Arr Dyadic(Arr l, Arr r)
            {
                object o = r.AsItem();
                IntPtr h = o is Ref ? ((Ref)o).Handle : o is Instance ? ((Instance)o).Weak : IntPtr.Zero;
                if (!(l.AsItem() is TypeRef) || IntPtr.Zero == h) return r;
                Ref cast = engine.Track(engine.DupHandle(h));
                cast.As = (TypeRef)l.AsItem();
                return Arr.Scalar(cast);
            }
        }

        /// <summary>
        /// ⎕NQ obj 'Name' arg…: raises event Name of the object (of an instance, its .NET object)
        /// with the arguments that follow, as the parameters of the event's delegate.
        /// </summary>
        sealed class NqFn : Fn
        {
            readonly Engine engine;
            public NqFn(Engine engine) { this.engine = engine; }

            public override Arr Monadic(Arr r)
            {
                if (r.Count < 2) throw new AplError(5, "LENGTH ERROR");
                object target = Arr.Enclosed(r.Items[0]).AsItem();
                Ref obj = target as Ref ?? (target is Instance ? engine.Track(engine.DupHandle(((Instance)target).Weak)) : null);
                if (null == obj) throw new AplError(11, "DOMAIN ERROR: ⎕NQ needs an object");
                engine.Net.Raise(obj, Arr.Enclosed(r.Items[1]).Text(), Arr.Vector(r.Items.Skip(2).ToArray()));
                return Arr.Empty;
            }
        }

        /// <summary>
        /// An APL class of the workspace or a .NET type (through ⎕USING) by name, else null.
        /// </summary>
        public object ClassOrType(Frame f, string name)
        {
            if (null != f.Class)
                foreach (ClassDef c in f.Class.Workspace.Classes.Values)
                    if (c.Name == name || c.Name.EndsWith("." + name)) return new ClassRef(c);
            return engine.Net.FindType(f.Using ?? new List<string>(), name);
        }

        /// <summary>
        /// ⎕NEW class or ⎕NEW (class args): an instance of an APL class or a .NET object.
        /// </summary>
        sealed class NewFn : Fn
        {
            readonly Engine engine;
            public NewFn(Engine engine) { this.engine = engine; }

            public override Arr Monadic(Arr r)
            {
                object cls = r.Items.Length > 0 ? r.Items[0] : null;
                Arr args = null;
                if (!r.IsScalar)
                {
                    if (2 != r.Count) throw new AplError(5, "LENGTH ERROR");
                    args = Arr.Enclosed(r.Items[1]);
                    if (args.IsScalar && args.Items[0] is Arr) args = (Arr)args.Items[0];
                }
                if (cls is Arr) cls = ((Arr)cls).AsItem();
                if (cls is TypeRef) return engine.Net.New((TypeRef)cls, args);
                if (cls is ClassRef) return Arr.Scalar(engine.NewInstance(((ClassRef)cls).Class, engine.Net.NewObject(), args));
                throw new AplError(11, "DOMAIN ERROR: ⎕NEW needs a class");
            }
        }

        /// <summary>
        /// The target of a dotted name (all but its last part) and that last part: a variable's
        /// value, or a class or type, followed by members.
        /// </summary>
        object Target(string dotted, Frame f, out string member)
        {
            string[] parts = dotted.Split('.');
            member = parts[parts.Length - 1];
            object target = null;
            int used = 0;
            Arr v;
            if (parts[0][0] == '⎕') { target = GetSys(parts[0], f).AsItem(); used = 1; }
            else if (f.TryGet(parts[0], out v)) { target = v.AsItem(); used = 1; }
            else
                for (int k = parts.Length - 1; k >= 1 && null == target; k--)
                {
                    target = ClassOrType(f, string.Join(".", parts, 0, k));
                    used = k;
                }
            if (null == target && null != f.Self && IntPtr.Zero != f.Self.Weak)
            {
                target = engine.Net.Get(engine.Track(engine.DupHandle(f.Self.Weak)), null, parts[0], true).AsItem();
                used = 1;
            }
            if (null == target) throw new AplError(6, "VALUE ERROR: " + dotted);
            for (int i = used; i < parts.Length - 1; i++)
                target = MemberValue(target, parts[i], f).AsItem();
            return target;
        }

        Arr MemberValue(object target, string name, Frame f)
        {
            Instance inst = target as Instance;
            if (null != inst && !ByNet(inst, name))
            {
                Frame g = new Frame { I = this, Self = inst, Class = inst.Class, Using = f.Using };
                return g.Get(name);
            }
            if (null != inst) target = engine.Track(engine.DupHandle(inst.Weak));
            if (target is ClassRef)
            {
                Arr v;
                if (!engine.SharedOf(((ClassRef)target).Class).TryGetValue(name, out v)) throw new AplError(6, "VALUE ERROR: " + name);
                return v;
            }
            return engine.Net.Get(target as Ref, target as TypeRef, name);
        }

        /// <summary>
        /// A member the APL class of an instance does not have is one of the .NET object that
        /// stands for the instance.
        /// </summary>
        static bool ByNet(Instance inst, string member)
        {
            return IntPtr.Zero != inst.Weak && null == inst.Class.FindFunction(member) && null == inst.Class.FindField(member);
        }

        /// <summary>
        /// A dotted name as an item: a method (a function), else a field or property (a value).
        /// </summary>
        Item Dotted(string name, Frame f)
        {
            object whole = ClassOrType(f, name);
            if (null != whole) return new ValItem { Eval = () => Arr.Scalar(whole) };
            // ⎕BASE.Name: the base class's implementation, which the emitted class offers as
            // __base_Name.
            if (name.StartsWith("⎕BASE.", StringComparison.Ordinal) && null != f.Self && IntPtr.Zero != f.Self.Weak)
                return MemberItem(engine.Track(engine.DupHandle(f.Self.Weak)), "__base_" + name.Substring(6), f, name);
            string member;
            return MemberItem(Target(name, f, out member), member, f, name);
        }

        /// <summary>
        /// A member of a target as an item: an APL function or field of an instance or class, else
        /// a .NET method (a function) or field or property (a value).
        /// </summary>
        Item MemberItem(object target, string member, Frame f, string name)
        {
            ClassRef cls = target as ClassRef;
            if (null != cls)
            {
                FnDef fn = cls.Class.FindFunction(member);
                if (null != fn && null != fn.Right) return new FnItem { F = new UserFn(this, fn, null, f.IO) };
                if (null != fn) return Niladic(fn, null, f);
                return new ValItem { Eval = () => MemberValue(cls, member, f) };
            }
            Instance inst = target as Instance;
            if (null != inst)
            {
                FnDef def = inst.Class.FindFunction(member);
                if (null != def && null != def.Right) return new FnItem { F = new UserFn(this, def, inst, f.IO) };
                if (null != def) return Niladic(def, inst, f);
                if (!ByNet(inst, member)) return new ValItem { Eval = () => MemberValue(inst, member, f) };
                target = engine.Track(engine.DupHandle(inst.Weak));
            }
            IntPtr list;
            int kind = engine.Net.Member(target as Ref, target as TypeRef, member, out list);
            if (3 == kind) return new FnItem { F = new NetMethod(engine.Net, target as Ref, target as TypeRef, engine.Track(list)) };
            engine.DestroyHandle(list);
            if (0 == kind) throw new AplError(6, "VALUE ERROR: " + name);
            return new ValItem { Eval = () => engine.Net.Get(target as Ref, target as TypeRef, member) };
        }

        /// <summary>
        /// A niladic function of an instance (null: of its class) as a value.
        /// </summary>
        ValItem Niladic(FnDef def, Instance self, Frame f)
        {
            Func<Arr> run = () => Run(def, self, null, null, f.IO);
            return new ValItem { Run = run, Eval = () => run() ?? throw new AplError(6, "VALUE ERROR: " + def.Name + " gives no result") };
        }

        /// <summary>
        /// A name that is no variable, APL function, class or type: a member of the .NET object
        /// of the running instance (its protected members too), else null.
        /// </summary>
        Item OwnMember(string name, Frame f)
        {
            if (null == f.Self || IntPtr.Zero == f.Self.Weak || f.Localized.Contains(name) || null != f.Class.FindField(name)) return null;
            Arr v;
            if (f.TryGet(name, out v) || null != ClassOrType(f, name)) return null;
            Ref self = engine.Track(engine.DupHandle(f.Self.Weak));
            IntPtr list;
            int kind = engine.Net.Member(self, null, name, out list, true);
            if (3 == kind) return new FnItem { F = new NetMethod(engine.Net, self, null, engine.Track(list)) };
            engine.DestroyHandle(list);
            if (0 == kind) return null;
            return new ValItem { Eval = () => engine.Net.Get(self, null, name, true) };
        }

        List<Item> Build(List<Tok> toks, Frame f)
        {
            List<Item> items = new List<Item>();
            int i = 0;
            while (i < toks.Count)
            {
                Tok t = toks[i];
                if ((t.Kind == T.Name || t.Kind == T.Sys) && i + 1 < toks.Count && toks[i + 1].Kind == T.Assign)
                {
                    items.Add(new AssignItem { Name = t.Text });
                    i += 2;
                    continue;
                }
                if (t.Kind == T.Name && i + 1 < toks.Count && toks[i + 1].Kind == T.LBrk)
                {
                    int close = Match(toks, i + 1, T.LBrk, T.RBrk);
                    if (close + 1 < toks.Count && toks[close + 1].Kind == T.Assign)
                    {
                        items.Add(new AssignItem { Name = t.Text, Index = toks.GetRange(i + 2, close - i - 2) });
                        i = close + 2;
                        continue;
                    }
                }
                switch (t.Kind)
                {
                    case T.Num:
                    case T.Str:
                        items.Add(new ValItem { Eval = () => t.Value, Spread = t.Kind == T.Num && t.Value.Count > 0 });
                        i++;
                        break;
                    case T.LPar:
                        {
                            int close = Match(toks, i, T.LPar, T.RPar);
                            List<Tok> sub = toks.GetRange(i + 1, close - i - 1);
                            // (expr).Name: a member of the value; (expr).Name←value sets it.
                            if (close + 2 < toks.Count && toks[close + 1].Kind == T.Prim && toks[close + 1].Text == "." && toks[close + 2].Kind == T.Name)
                            {
                                string member = toks[close + 2].Text;
                                if (close + 3 < toks.Count && toks[close + 3].Kind == T.Assign)
                                {
                                    items.Add(new AssignItem { Name = member, Target = sub });
                                    i = close + 4;
                                }
                                else
                                {
                                    items.Add(MemberItem(Eval(sub, f).AsItem(), member, f, member));
                                    i = close + 3;
                                }
                                break;
                            }
                            items.Add(new ValItem { Eval = () => Eval(sub, f) });
                            i = close + 1;
                            break;
                        }
                    case T.Name:
                        if (t.Text.IndexOf('.') > 0)
                        {
                            items.Add(Dotted(t.Text, f));
                            i++;
                            break;
                        }
                        {
                            FnDef def = f.Function(t.Text);
                            Item own = null == def ? OwnMember(t.Text, f) : null;
                            if (null != own)
                                items.Add(own);
                            else if (null == def)
                            {
                                string name = t.Text;
                                items.Add(new ValItem { Eval = () => f.Get(name) });
                            }
                            else if (null == def.Right)
                                items.Add(Niladic(def, f.Self, f));
                            else
                                items.Add(new FnItem { F = new UserFn(this, def, f.Self, f.IO) });
                            i++;
                            break;
                        }
                    case T.Sys:
                        if (t.Text == "⎕NEW")
                            items.Add(new FnItem { F = new NewFn(engine) });
                        else if (t.Text == "⎕DR")
                            items.Add(new FnItem { F = new CastFn(engine) });
                        else if (t.Text == "⎕BIND")
                            items.Add(new FnItem { F = new BindFn(engine, f) });
                        else if (t.Text == "⎕NQ")
                            items.Add(new FnItem { F = new NqFn(engine) });
                        else if (sysFns.Contains(t.Text))
                            items.Add(new FnItem { F = new SysFn(t.Text) });
                        else
                        {
                            string name = t.Text;
                            items.Add(new ValItem { Eval = () => GetSys(name, f) });
                        }
                        i++;
                        break;
                    case T.Prim:
                        {
                            char g = t.Text[0];
                            FnItem last = items.Count > 0 ? items[items.Count - 1] as FnItem : null;
                            if ((g == '/' || g == '¨') && null != last)
                                last.F = new Derived(last.F, g);
                            else
                                items.Add(new FnItem { F = new Prim(g, f) });
                            i++;
                            break;
                        }
                    case T.LBrk:
                        {
                            int close = Match(toks, i, T.LBrk, T.RBrk);
                            ValItem target = items.Count > 0 ? items[items.Count - 1] as ValItem : null;
                            if (null == target) throw new AplError(2, "SYNTAX ERROR");
                            List<Tok> index = toks.GetRange(i + 1, close - i - 1);
                            Func<Arr> array = target.Eval;
                            target.Eval = () => Index(array(), index, f);
                            i = close + 1;
                            break;
                        }
                    default:
                        throw new AplError(2, "SYNTAX ERROR: " + t.Text);
                }
            }
            return items;
        }

        Arr GetSys(string name, Frame f)
        {
            switch (name)
            {
                case "⎕IO": return Arr.Number(f.IO);
                case "⎕NULL": return Arr.Scalar(new Ref(IntPtr.Zero));
                case "⎕USING": return Arr.Vector((f.Using ?? new List<string>()).ConvertAll(u => (object)Arr.String(u)).ToArray());
                case "⎕THIS":
                    if (null == f.Self) throw new AplError(6, "VALUE ERROR: ⎕THIS");
                    return Arr.Scalar(f.Self);
            }
            throw new AplError(6, "VALUE ERROR: " + name);
        }

        void Assign(AssignItem a, Arr value, Frame f)
        {
            if (a.Name == "⎕IO")
            {
                int io = value.Int(0);
                if (io != 0 && io != 1) throw new AplError(11, "DOMAIN ERROR");
                f.IO = io;
                return;
            }
            if (a.Name == "⎕USING")
            {
                f.Using = new List<string>();
                if (value.IsText()) f.Using.Add(value.Text());
                else foreach (object u in value.Items) f.Using.Add(Arr.Enclosed(u).Text());
                return;
            }
            if (null == a.Index && (null != a.Target || a.Name.IndexOf('.') > 0 && !f.Localized.Contains(a.Name)))
            {
                string member = a.Name;
                object target = null != a.Target ? Eval(a.Target, f).AsItem() : Target(a.Name, f, out member);
                if (target is ClassRef)
                {
                    Dictionary<string, Arr> store = engine.SharedOf(((ClassRef)target).Class);
                    store[member] = value;
                    engine.Binder.Changed(store, member);
                }
                else if (target is Instance && !ByNet((Instance)target, member))
                {
                    ((Instance)target).Fields[member] = value;
                    engine.Binder.Changed(((Instance)target).Fields, member);
                }
                else if (target is Instance) engine.Net.Set(engine.Track(engine.DupHandle(((Instance)target).Weak)), null, member, value);
                else if (!(target is Ref && engine.Net.SetHandler((Ref)target, member, (object)f.Self ?? f.Class, null == f.Self ? f.Class.Index : f.Self.Index, value)))
                    engine.Net.Set(target as Ref, target as TypeRef, member, value);
                return;
            }
            if (null == a.Index)
            {
                f.Set(a.Name, value);
                return;
            }
            Arr old = f.Get(a.Name);
            Arr idx = Eval(a.Index, f);
            object[] items = (object[])old.Items.Clone();
            for (int k = 0; k < idx.Count; k++)
            {
                int p = (int)(double)idx.Items[k] - f.IO;
                if (p < 0 || p >= items.Length) throw new AplError(3, "INDEX ERROR");
                items[p] = value.IsScalar ? value.Items[0] : value.Items[k];
            }
            f.Set(a.Name, new Arr(old.Shape, items));
        }

        /// <summary>
        /// a[i] for a vector, a[i;j] for a matrix (an empty index takes the whole axis).
        /// </summary>
        Arr Index(Arr a, List<Tok> index, Frame f)
        {
            List<List<Tok>> axes = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            foreach (Tok t in index)
            {
                if (t.Kind == T.LBrk || t.Kind == T.LPar) depth++;
                if (t.Kind == T.RBrk || t.Kind == T.RPar) depth--;
                if (t.Kind == T.Semi && 0 == depth) axes.Add(new List<Tok>()); else axes[axes.Count - 1].Add(t);
            }
            if (axes.Count != Math.Max(a.Rank, 1)) throw new AplError(4, "RANK ERROR");
            int[][] picks = new int[axes.Count][], shapes = new int[axes.Count][];
            int[] strides = new int[axes.Count];
            for (int ax = axes.Count - 1, stride = 1; ax >= 0; ax--)
            {
                int len = a.Rank == 0 ? 1 : a.Shape[ax];
                strides[ax] = stride;
                stride *= len;
                if (0 == axes[ax].Count) { picks[ax] = Enumerable.Range(0, len).ToArray(); shapes[ax] = new int[] { len }; continue; }
                Arr v = Eval(axes[ax], f);
                picks[ax] = Array.ConvertAll(v.Items, o => (int)(double)o - f.IO);
                shapes[ax] = v.Shape;
                foreach (int p in picks[ax]) if (p < 0 || p >= len) throw new AplError(3, "INDEX ERROR");
            }
            // The result's shape is the index arrays' shapes joined: a scalar index drops its axis.
            List<object> r = new List<object>();
            Action<int, int> pick = null;
            pick = (ax, offset) =>
            {
                if (ax == picks.Length) { r.Add(a.Items[offset]); return; }
                foreach (int p in picks[ax]) pick(ax + 1, offset + p * strides[ax]);
            };
            pick(0, 0);
            return new Arr(shapes.SelectMany(x => x).ToArray(), r.ToArray(), a.Proto);
        }

        /// <summary>
        /// Consecutive values left of position p (inclusive) as one array, evaluated right to left;
        /// p moves to the item before them. Null when items[p] is not a value.
        /// </summary>
        static Arr Strand(List<Item> items, ref int p)
        {
            List<Arr> parts = new List<Arr>();
            List<bool> spread = new List<bool>();
            while (p >= 0 && items[p] is ValItem)
            {
                parts.Add(((ValItem)items[p]).Eval());
                spread.Add(((ValItem)items[p]).Spread);
                p--;
            }
            if (0 == parts.Count) return null;
            if (1 == parts.Count) return parts[0];
            parts.Reverse();
            spread.Reverse();
            return Arr.Vector(parts.SelectMany((x, k) => spread[k] ? x.Items : new object[] { x.AsItem() }).ToArray());
        }

        /// <summary>
        /// An expression, right to left: functions apply to the value on their right and, when a
        /// value stands on their left, to that too; name← assigns and passes the value on.
        /// </summary>
        public Arr Eval(List<Tok> toks, Frame f)
        {
            return Eval(Build(toks, f), f);
        }

        Arr Eval(List<Item> items, Frame f)
        {
            // A .NET method with neither a value nor a function on its right is called without
            // arguments.
            for (int k = 0; k < items.Count; k++)
            {
                FnItem m = items[k] as FnItem;
                if (null != m && m.F is NetMethod && (k + 1 == items.Count || items[k + 1] is AssignItem))
                {
                    NetMethod method = (NetMethod)m.F;
                    items[k] = new ValItem { Eval = () => method.Niladic() };
                }
            }
            int p = items.Count - 1;
            Arr right = Strand(items, ref p);
            if (null == right) throw new AplError(2, "SYNTAX ERROR");
            while (p >= 0)
            {
                Item item = items[p];
                if (item is AssignItem)
                {
                    Assign((AssignItem)item, right, f);
                    p--;
                    continue;
                }
                Fn fn = ((FnItem)item).F;
                p--;
                Arr left = (p >= 0) ? Strand(items, ref p) : null;
                right = null == left ? fn.Monadic(right) : fn.Dyadic(left, right);
            }
            return right;
        }

        enum K { Expr, If, ElseIf, Else, EndIf, While, EndWhile, Return }

        sealed class Stmt
        {
            public K Kind;
            public List<Tok> Toks;
            public int Next;
            public int End;
        }

        /// <summary>
        /// The statements of a body with their control words, and for each control word where its
        /// structure continues and ends.
        /// </summary>
        static List<Stmt> Compile(List<string> body)
        {
            List<Stmt> stmts = new List<Stmt>();
            foreach (string line in body)
            {
                if (line.StartsWith("⍝")) continue;
                if (line.StartsWith(":"))
                {
                    int sp = line.IndexOf(' ');
                    string word = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
                    string rest = sp < 0 ? "" : line.Substring(sp + 1);
                    K k;
                    switch (word)
                    {
                        case ":if": k = K.If; break;
                        case ":elseif": k = K.ElseIf; break;
                        case ":else": k = K.Else; break;
                        case ":endif": case ":end": k = K.EndIf; break;
                        case ":while": k = K.While; break;
                        case ":endwhile": k = K.EndWhile; break;
                        case ":return": k = K.Return; break;
                        default: throw new AplError(2, "SYNTAX ERROR: " + word);
                    }
                    stmts.Add(new Stmt { Kind = k, Toks = Lexer.Read(rest) });
                    continue;
                }
                List<Tok> toks = Lexer.Read(line);
                List<Tok> cur = new List<Tok>();
                foreach (Tok t in toks)
                {
                    if (t.Kind == T.Diamond) { if (cur.Count > 0) stmts.Add(new Stmt { Kind = K.Expr, Toks = cur }); cur = new List<Tok>(); }
                    else cur.Add(t);
                }
                if (cur.Count > 0) stmts.Add(new Stmt { Kind = K.Expr, Toks = cur });
            }
            Stack<List<int>> open = new Stack<List<int>>();
            for (int i = 0; i < stmts.Count; i++)
            {
                switch (stmts[i].Kind)
                {
                    case K.If: case K.While: open.Push(new List<int> { i }); break;
                    case K.ElseIf: case K.Else: open.Peek().Add(i); break;
                    case K.EndIf: case K.EndWhile:
                        List<int> s = open.Pop();
                        s.Add(i);
                        for (int k = 0; k < s.Count - 1; k++) { stmts[s[k]].Next = s[k + 1]; stmts[s[k]].End = i; }
                        stmts[i].End = s[0];
                        break;
                }
            }
            if (open.Count > 0) throw new AplError(2, "SYNTAX ERROR: unclosed control structure");
            return stmts;
        }

        bool Cond(Stmt s, Frame f)
        {
            Arr c = Eval(s.Toks, f);
            if (1 != c.Count || !(c.Items[0] is double) || ((double)c.Items[0] != 0 && (double)c.Items[0] != 1))
                throw new AplError(11, "DOMAIN ERROR");
            return 1 == (double)c.Items[0];
        }

        void Exec(List<string> body, Frame f)
        {
            List<Stmt> stmts = Compile(body);
            int pc = 0;
            while (pc < stmts.Count)
            {
                Stmt s = stmts[pc];
                switch (s.Kind)
                {
                    case K.Expr:
                        {
                            // A niladic function alone may give no result.
                            List<Item> items = Build(s.Toks, f);
                            ValItem alone = 1 == items.Count ? items[0] as ValItem : null;
                            if (null != alone && null != alone.Run) alone.Run(); else Eval(items, f);
                            pc++;
                            break;
                        }
                    case K.If:
                        {
                            int k = pc;
                            while (true)
                            {
                                Stmt b = stmts[k];
                                if (b.Kind == K.If || b.Kind == K.ElseIf)
                                {
                                    if (Cond(b, f)) { pc = k + 1; break; }
                                    k = b.Next;
                                }
                                else { pc = k + 1; break; }
                            }
                            break;
                        }
                    case K.ElseIf: case K.Else: pc = s.End + 1; break;
                    case K.EndIf: pc++; break;
                    case K.While: pc = Cond(s, f) ? pc + 1 : s.End + 1; break;
                    case K.EndWhile: pc = s.End; break;
                    case K.Return: return;
                }
            }
        }

        /// <summary>
        /// Runs a function of an instance (null: of its class) with its arguments; its result, or
        /// null when it has none.
        /// </summary>
        public Arr Run(FnDef def, Instance self, Arr left, Arr right, int io)
        {
            Frame f = new Frame { I = this, Self = self, Class = def.Owner, IO = io, Using = new List<string>(def.Owner.Using) };
            foreach (string n in new string[] { def.Result, def.Left, def.Right })
                if (null != n) f.Localized.Add(n);
            foreach (string n in def.Locals) f.Localized.Add(n);
            if (null != def.Right && null != right) f.Vars[def.Right] = right;
            if (null != def.Left && null != left) f.Vars[def.Left] = left;
            Exec(def.Body, f);
            if (null == def.Result) return null;
            Arr r;
            if (f.Vars.TryGetValue(def.Result, out r)) return r;
            if (def.ShyResult) return null;
            throw new AplError(6, "VALUE ERROR: " + def.Name + " did not set its result");
        }

        /// <summary>
        /// Evaluates a field's initial value for an instance (or its class).
        /// </summary>
        public Arr Initial(FieldDef field, ClassDef cls, Instance self)
        {
            Frame f = new Frame { I = this, Self = self, Class = cls, Using = new List<string>(cls.Using) };
            return Eval(Lexer.Read(field.Init), f);
        }
    }
}
