// Stand-in for the APL interpreter engine: its arrays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TelsalinEngine
{
    /// <summary>
    /// An APL array: a shape and its items in ravel order. An item is a double, a char, a
    /// nested Arr, a Ref (a .NET object the bridge keeps), an Instance (an APL object), or a
    /// Decf (a decimal float kept as its 128 bits).
    /// </summary>
    public sealed class Arr
    {
        public readonly int[] Shape;
        public readonly object[] Items;
        readonly object proto;

        public Arr(int[] shape, object[] items, object proto = null)
        {
            Shape = shape;
            Items = items;
            this.proto = proto;
        }

        /// <summary>
        /// The prototype: blank for a character first item, else 0; an empty array keeps the one
        /// it was made with (numeric unless said).
        /// </summary>
        public object Proto { get { return Items.Length > 0 ? (Items[0] is char ? ' ' : (object)0.0) : proto ?? 0.0; } }

        public static Arr Scalar(object item) { return new Arr(new int[0], new object[] { item }); }
        public static Arr Vector(params object[] items) { return new Arr(new int[] { items.Length }, items); }
        public static Arr Number(double d) { return Scalar(d); }
        public static Arr String(string s) { return new Arr(new int[] { s.Length }, Array.ConvertAll(s.ToCharArray(), c => (object)c), ' '); }
        /// <summary>
        /// A vector of these items with the prototype of a.
        /// </summary>
        public static Arr Like(Arr a, IEnumerable<object> items)
        {
            object[] all = new List<object>(items).ToArray();
            return new Arr(new int[] { all.Length }, all, a.Proto);
        }
        public static readonly Arr Empty = new Arr(new int[] { 0 }, new object[0]);

        public int Rank { get { return Shape.Length; } }
        public int Count { get { return Items.Length; } }
        public bool IsScalar { get { return 0 == Shape.Length; } }

        /// <summary>
        /// An item as an array: a nested one as it is, a simple one as a scalar.
        /// </summary>
        public static Arr Enclosed(object item) { return item as Arr ?? Scalar(item); }

        /// <summary>
        /// The value as an item of another array: a simple scalar is its item, anything else is
        /// nested.
        /// </summary>
        public object AsItem() { return IsScalar && !(Items[0] is Arr) ? Items[0] : this; }

        public double Num(int i)
        {
            if (Items[i] is double) return (double)Items[i];
            throw new AplError(11, "DOMAIN ERROR");
        }

        public int Int(int i)
        {
            double d = Num(i);
            if (d != Math.Floor(d)) throw new AplError(11, "DOMAIN ERROR");
            return (int)d;
        }

        public string Text()
        {
            StringBuilder sb = new StringBuilder();
            foreach (object o in Items)
            {
                if (!(o is char)) throw new AplError(11, "DOMAIN ERROR");
                sb.Append((char)o);
            }
            return sb.ToString();
        }

        public bool IsText()
        {
            return Rank <= 1 && Array.TrueForAll(Items, o => o is char) && Proto is char;
        }

        /// <summary>
        /// APL display of a simple array (as ⍕ gives it, rows on lines); text gives the text of
        /// an item that is no number, character or array.
        /// </summary>
        public string Format(Func<object, string> text = null)
        {
            if (IsText()) return new string(Array.ConvertAll(Items, o => (char)o));
            List<string> parts = new List<string>();
            foreach (object o in Items) parts.Add(FormatItem(o, text));
            if (Rank <= 1) return string.Join(" ", parts);
            int cols = Shape[Rank - 1];
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < parts.Count; i += Math.Max(cols, 1))
            {
                if (i > 0) sb.Append('\n');
                sb.Append(string.Join(" ", parts.GetRange(i, Math.Min(cols, parts.Count - i))));
            }
            return sb.ToString();
        }

        public static string FormatItem(object o, Func<object, string> text = null)
        {
            if (o is double)
            {
                double d = (double)o;
                string s = d.ToString("G10", CultureInfo.InvariantCulture);
                return s.Replace('-', '¯').Replace("E+", "E");
            }
            if (o is char) return o.ToString();
            if (o is Arr)
            {
                Arr a = (Arr)o;
                return a.IsText() ? a.Format() : "(" + a.Format(text) + ")";
            }
            return null == text ? o.ToString() : text(o);
        }
    }

    /// <summary>
    /// A .NET object the bridge keeps for the engine, held by its handle.
    /// </summary>
    public sealed class Ref
    {
        public readonly IntPtr Handle;
        /// <summary>
        /// The type a cast (T ⎕DR obj) names: members are looked up there.
        /// </summary>
        public TypeRef As;
        public Ref(IntPtr handle) { Handle = handle; }
        public override string ToString() { return "#.[.NET object]"; }
    }

    /// <summary>
    /// A reference to an APL function (⎕OR name): a .NET delegate or event handler runs it.
    /// </summary>
    public sealed class FnRef
    {
        public readonly string Name;
        public FnRef(string name) { Name = name; }
        public override string ToString() { return Name; }
    }

    /// <summary>
    /// A decimal float passed through APL as its 128 bits.
    /// </summary>
    public struct Decf
    {
        public ulong Lo, Hi;
        public override string ToString() { return "[decimal]"; }
    }

    /// <summary>
    /// An APL error: its number and message (⎕DM).
    /// </summary>
    public sealed class AplError : Exception
    {
        public readonly int En;
        /// <summary>
        /// The line of the script where a workspace failed to load (0: not known).
        /// </summary>
        public int Line;
        public AplError(int en, string message) : base(message) { En = en; }
    }
}
