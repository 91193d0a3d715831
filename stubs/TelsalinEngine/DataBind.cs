// Stand-in for the APL interpreter engine: APL data bound for .NET (⎕BIND, the objects table's
// DataBind requests, and APL-side changes reported to the bridge's handlers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace TelsalinEngine
{
    /// <summary>
    /// One bound item: a variable (a matrix of rows, or a vector) or an instance's fields as a
    /// namespace, and the bridge's handler for it.
    /// </summary>
    public sealed class Binding
    {
        public int Id, Token, Kind;
        public Dictionary<string, Arr> Store;
        public string Field;
        public string[] Props;
        /// <summary>
        /// The TypeCodes reported for the properties.
        /// </summary>
        public int[] Types;
        public Ref Handler;
    }

    public sealed unsafe class DataBinder
    {
        const int CB_NEWDATABOUNDHANDLER = 90, CB_DATABOUNDSENDCHANGED = 91;
        const int FixShallowCopy = 1, Insert = 2, Remove = 3, GetItem = 4, SetItem = 5, IndexOf = 6,
            AddRow = 7, RemoveRow = 8, GetCell = 9, SetCell = 10, Proxy = 12, FunctionRef = 13;

        readonly Engine engine;
        public readonly List<Binding> Bindings = new List<Binding>();
        int nextToken = 1;

        public DataBinder(Engine engine) { this.engine = engine; }

        static int TypeCodeOf(object item)
        {
            if (item is double) return (int)TypeCode.Double;
            if (item is char || item is Arr && ((Arr)item).IsText()) return (int)TypeCode.String;
            return (int)TypeCode.Object;
        }

        /// <summary>
        /// A new handler from the bridge for a binding (kind 0 namespace, 1 list, 2 rows).
        /// </summary>
        public Ref Bind(Dictionary<string, Arr> store, string field, string[] props, int kind)
        {
            Arr value = null == field ? null : store[field];
            int[] types = props.Select((p, k) => TypeCodeOf(0 == kind ? store[p].AsItem() : value.Count > k ? value.Items[k] : null)).ToArray();
            Binding b = new Binding { Id = Bindings.Count + 1, Token = nextToken++, Kind = kind, Store = store, Field = field, Props = props, Types = types };
            IntPtr info = Marshal.AllocHGlobal(64);
            for (int i = 0; i < 64; i += 8) Marshal.WriteInt64(info, i, 0);
            Marshal.WriteInt32(info, 16, b.Id);
            Marshal.WriteInt32(info, 20, b.Token);
            Marshal.WriteInt32(info, 24, null == value ? 0 : 0 == value.Rank ? 1 : value.Shape[0]);
            Marshal.WriteInt32(info, 28, null != value && 2 == value.Rank ? value.Shape[1] : 0);
            Marshal.WriteInt32(info, 32, kind);
            Marshal.WriteInt32(info, 36, props.Length);
            IntPtr name = Marshal.StringToHGlobalUni(field ?? "");
            IntPtr names = Marshal.StringToHGlobalUni(string.Join("\0", props) + "\0");
            IntPtr typeCodes = Marshal.AllocHGlobal(4 * Math.Max(1, types.Length));
            Marshal.Copy(types, 0, typeCodes, types.Length);
            Marshal.WriteIntPtr(info, 40, name);
            Marshal.WriteIntPtr(info, 48, names);
            Marshal.WriteIntPtr(info, 56, typeCodes);
            int ok = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)engine.Callback(CB_NEWDATABOUNDHANDLER))(engine.PThis, engine.CurrentS, info);
            IntPtr handler = Marshal.ReadIntPtr(info, 8);
            Marshal.FreeHGlobal(info);
            Marshal.FreeHGlobal(name);
            Marshal.FreeHGlobal(names);
            Marshal.FreeHGlobal(typeCodes);
            if (0 == ok) throw new AplError(11, "DOMAIN ERROR: " + engine.LastMessage);
            b.Handler = engine.Track(handler);
            Bindings.Add(b);
            return b.Handler;
        }

        /// <summary>
        /// A field of a bound store was assigned in APL: its handlers hear of it (a collection or
        /// list through its new count, a namespace through the changed name).
        /// </summary>
        public void Changed(Dictionary<string, Arr> store, string name)
        {
            foreach (Binding b in Bindings.ToArray())
            {
                if (b.Store != store || (0 == b.Kind ? !b.Props.Contains(name) : b.Field != name)) continue;
                Arr v = store[name];
                if (0 != b.Kind) Send(b, 1, -1, 0 == v.Rank ? 1 : v.Shape[0], null);
                if (0 == b.Kind || 1 == b.Kind) Send(b, 0, -1, 0, name);
            }
        }

        void Send(Binding b, int what, int index, int count, string name)
        {
            IntPtr update = Marshal.AllocHGlobal(40);
            for (int i = 0; i < 40; i += 8) Marshal.WriteInt64(update, i, 0);
            Marshal.WriteInt32(update, 4, what);
            Marshal.WriteInt32(update, 8, index);
            Marshal.WriteInt32(update, 12, count);
            IntPtr n = null == name ? IntPtr.Zero : Marshal.StringToHGlobalUni(name);
            Marshal.WriteIntPtr(update, 32, n);
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, int>)engine.Callback(CB_DATABOUNDSENDCHANGED))(engine.PThis, engine.CurrentS, b.Handler.Handle, update);
            Marshal.FreeHGlobal(update);
            if (IntPtr.Zero != n) Marshal.FreeHGlobal(n);
        }

        /// <summary>
        /// The rows of a matrix as vectors, and back.
        /// </summary>
        static List<object[]> Rows(Arr m)
        {
            List<object[]> rows = new List<object[]>();
            int cols = 2 == m.Rank ? m.Shape[1] : m.Count;
            for (int r = 0; cols > 0 && r < m.Count / cols; r++) rows.Add(m.Items.Skip(r * cols).Take(cols).ToArray());
            return rows;
        }

        static Arr Matrix(List<object[]> rows, int cols, object proto)
        {
            return new Arr(new[] { rows.Count, cols }, rows.SelectMany(r => r).ToArray(), proto);
        }

        /// <summary>
        /// The index of a cell of a matrix: row pick[k], column pick[k+1].
        /// </summary>
        static int At(Arr m, int* pick, int k)
        {
            if (2 != m.Rank || pick[k] < 0 || pick[k] >= m.Shape[0] || pick[k + 1] < 0 || pick[k + 1] >= m.Shape[1])
                throw new AplError(3, "INDEX ERROR");
            return pick[k] * m.Shape[1] + pick[k + 1];
        }

        /// <summary>
        /// The cell at a pick path (row, column, then row and column inside a nested matrix, …).
        /// </summary>
        static object CellOf(Arr m, int* pick, int npick)
        {
            object cell = m;
            for (int k = 0; k + 1 < npick; k += 2)
                cell = Arr.Enclosed(cell).Items[At(Arr.Enclosed(cell), pick, k)];
            return cell;
        }

        /// <summary>
        /// The matrix with the cell at the pick path (from pick[k] on) replaced.
        /// </summary>
        static Arr WithCell(Arr m, int* pick, int npick, int k, object item)
        {
            object[] items = (object[])m.Items.Clone();
            int at = At(m, pick, k);
            items[at] = k + 2 < npick ? WithCell(Arr.Enclosed(items[at]), pick, npick, k + 2, item) : item;
            return new Arr(m.Shape, items, m.Proto);
        }

        /// <summary>
        /// A request from a handler (the objects table): the answer goes into *value; returns the
        /// request's result.
        /// </summary>
        public int Serve(int op, int* id, int* token, string name, int i, int* pick, int npick, IntPtr value)
        {
            IntPtr given = Marshal.ReadIntPtr(value);
            Arr v = IntPtr.Zero == given ? null : Pockets.ToArr(engine, given);
            if (IntPtr.Zero != given) Pockets.Release(engine, given);
            Marshal.WriteIntPtr(value, IntPtr.Zero);
            if (Proxy == op || FunctionRef == op)
                return ByName(op, name, value);
            Binding b = Bindings.Find(x => x.Id == *id && x.Token == *token);
            if (null == b) throw new AplError(6, "VALUE ERROR: no bound item " + *id);
            if (FixShallowCopy == op) return 0;
            if (0 == b.Kind)
            {
                if (GetItem == op) { AnswerAs(value, b.Store[name], b.Types[Array.IndexOf(b.Props, name)]); return 0; }
                if (SetItem == op) { b.Store[name] = v ?? Arr.Empty; return 1; }
                throw new AplError(11, "DOMAIN ERROR: request " + op);
            }
            Arr data = b.Store[b.Field];
            List<object> items = data.Items.ToList();
            switch (op)
            {
                case GetCell:
                    Answer(value, Arr.Enclosed(CellOf(data, pick, npick)));
                    return 0;
                case SetCell:
                    b.Store[b.Field] = WithCell(data, pick, npick, 0, v.AsItem());
                    return 1;
                case AddRow:
                case RemoveRow:
                    {
                        List<object[]> rows = Rows(data);
                        int cols = 2 == data.Rank ? data.Shape[1] : data.Count;
                        if (i < 0 || i > rows.Count || (RemoveRow == op && i == rows.Count)) return -1;
                        if (AddRow == op)
                        {
                            if (null == v || v.Count != cols) return -1;
                            rows.Insert(i, v.Items);
                        }
                        else rows.RemoveAt(i);
                        b.Store[b.Field] = Matrix(rows, cols, data.Proto);
                        return AddRow == op ? i : 0;
                    }
                case GetItem:
                    if (i < 0) { Answer(value, data); return 0; }
                    Answer(value, Arr.Enclosed(items[i]));
                    return 0;
                case SetItem:
                    if (i < 0)
                    {
                        b.Store[b.Field] = null == v ? Arr.Empty : 1 == v.Rank ? v : Arr.Vector(v.AsItem());
                        return b.Store[b.Field].Count;
                    }
                    items[i] = v.AsItem();
                    break;
                case Insert:
                    i = i < 0 ? items.Count : i;
                    items.Insert(i, null == v ? new Ref(IntPtr.Zero) : v.AsItem());
                    b.Store[b.Field] = Arr.Like(data, items);
                    return i;
                case Remove:
                case IndexOf:
                    int k = i >= 0 ? i : items.FindIndex(x => Prim.Match(Arr.Enclosed(x), v, engine.Net));
                    if (IndexOf == op || k < 0) return k;
                    items.RemoveAt(k);
                    break;
                default:
                    throw new AplError(11, "DOMAIN ERROR: request " + op);
            }
            b.Store[b.Field] = Arr.Like(data, items);
            return SetItem == op ? 1 : 0;
        }

        void Answer(IntPtr value, Arr a)
        {
            Marshal.WriteIntPtr(value, Pockets.FromArr(engine, a));
        }

        /// <summary>
        /// A namespace's value in the type reported for its property: numbers as doubles, a
        /// character as text.
        /// </summary>
        void AnswerAs(IntPtr value, Arr a, int typeCode)
        {
            if ((int)TypeCode.String == typeCode && a.IsScalar && a.Items[0] is char) a = Arr.String(a.Items[0].ToString());
            Marshal.WriteIntPtr(value, Pockets.FromArr(engine, a, (int)TypeCode.Double == typeCode));
        }

        /// <summary>
        /// The markup's requests by name, in the classes of the workspaces loaded through the
        /// requesting block: 12 binds the shared field of that name (a matrix as rows, a nested
        /// vector as a list, any other value as a namespace whose one property it is), 13 refers
        /// to the function of that name.
        /// </summary>
        int ByName(int op, string name, IntPtr value)
        {
            foreach (ClassDef c in engine.Classes())
            {
                if (Proxy == op && c.Fields.Exists(f => f.Name == name && f.Shared))
                {
                    Dictionary<string, Arr> store = engine.SharedOf(c);
                    Arr data = store[name];
                    int kind = 2 == data.Rank ? 2 : 1 == data.Rank && !data.IsText() && data.Items.Any(x => x is Arr) ? 1 : 0;
                    Binding old = Bindings.Find(x => x.Store == store && (x.Field == name || 0 == x.Kind && x.Props.SequenceEqual(new[] { name })));
                    Ref h = null != old ? old.Handler : 0 == kind ? Bind(store, null, new[] { name }, 0) : Bind(store, name, new string[0], kind);
                    Answer(value, Arr.Scalar(h));
                    return 0;
                }
                if (FunctionRef == op && null != c.FindFunction(name))
                {
                    Marshal.WriteIntPtr(value, Pockets.FunctionRef(name));
                    return 0;
                }
            }
            throw new AplError(6, "VALUE ERROR: " + name);
        }
    }

    /// <summary>
    /// ⎕BIND name props: binds the variable name (a matrix, as rows with the properties props; a
    /// vector, as a list) for .NET; ⎕BIND ⎕THIS props binds the instance's fields props as a
    /// namespace. The result is the bridge's handler.
    /// </summary>
    public sealed class BindFn : Fn
    {
        readonly Engine engine;
        readonly Frame frame;
        public BindFn(Engine engine, Frame frame) { this.engine = engine; this.frame = frame; }

        public override Arr Monadic(Arr r)
        {
            if (2 != r.Count) throw new AplError(5, "LENGTH ERROR");
            object target = Arr.Enclosed(r.Items[0]).AsItem();
            Arr props = Arr.Enclosed(r.Items[1]);
            string[] names = props.IsText() ? new[] { props.Text() } : props.Items.Select(p => Arr.Enclosed(p).Text()).ToArray();
            if (target is Instance) return Arr.Scalar(engine.Binder.Bind(((Instance)target).Fields, null, names, 0));
            string field = Arr.Enclosed(target).Text();
            FieldDef f = null == frame.Class ? null : frame.Class.FindField(field);
            if (null == f) throw new AplError(6, "VALUE ERROR: " + field);
            Dictionary<string, Arr> store = f.Shared || null == frame.Self ? frame.I.SharedFields(frame.Class, field) : frame.Self.Fields;
            Arr value;
            if (!store.TryGetValue(field, out value)) throw new AplError(6, "VALUE ERROR: " + field);
            return Arr.Scalar(engine.Binder.Bind(store, field, names, 2 == value.Rank ? 2 : 1));
        }
    }
}
