// Stand-in for the APL interpreter engine: the primitive functions it evaluates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelsalinEngine
{
    /// <summary>
    /// Something that can be applied: a primitive, a user function, a system function or a
    /// derived function.
    /// </summary>
    public abstract class Fn
    {
        public virtual Arr Monadic(Arr r) { throw new AplError(2, "SYNTAX ERROR"); }
        public virtual Arr Dyadic(Arr l, Arr r) { throw new AplError(2, "SYNTAX ERROR"); }
    }

    public sealed class Prim : Fn
    {
        readonly char glyph;
        readonly Frame frame;

        public Prim(char glyph, Frame frame)
        {
            this.glyph = glyph;
            this.frame = frame;
        }

        static object Num(object o)
        {
            if (o is double) return o;
            throw new AplError(11, "DOMAIN ERROR");
        }

        static double D(object o) { return (double)Num(o); }
        static object B(bool b) { return b ? 1.0 : 0.0; }

        static bool Bool(object o)
        {
            double d = D(o);
            if (d != 0 && d != 1) throw new AplError(11, "DOMAIN ERROR");
            return d == 1;
        }

        Net Net { get { return frame.I.Engine.Net; } }

        /// <summary>
        /// The shape two arguments agree on: a scalar or one-item argument is extended to the
        /// other's.
        /// </summary>
        public static Arr Agreed(Arr l, Arr r)
        {
            bool lOne = 1 == l.Count, rOne = 1 == r.Count;
            if (!lOne && !rOne && !l.Shape.SequenceEqual(r.Shape))
                throw new AplError(l.Rank == r.Rank ? 5 : 4, l.Rank == r.Rank ? "LENGTH ERROR" : "RANK ERROR");
            return lOne && (!rOne || r.Rank > l.Rank) ? r : l;
        }

        /// <summary>
        /// A scalar function applied item by item, into nested items, with scalar extension; a
        /// .NET object as an item goes through the bridge's operator for the glyph.
        /// </summary>
        Arr Pervade(Arr l, Arr r, Func<object, object, object> f)
        {
            Arr shape = Agreed(l, r);
            object[] items = new object[shape.Count];
            for (int i = 0; i < items.Length; i++)
            {
                object a = l.Items[1 == l.Count ? 0 : i];
                object b = r.Items[1 == r.Count ? 0 : i];
                items[i] = (a is Arr || b is Arr) ? Pervade(Arr.Enclosed(a), Arr.Enclosed(b), f).AsItem() : a is Ref || b is Ref ? Net.Operator(glyph, a, b) : f(a, b);
            }
            return new Arr(shape.Shape, items);
        }

        Arr Pervade1(Arr r, Func<object, object> f)
        {
            return new Arr(r.Shape, Array.ConvertAll(r.Items, o => o is Arr ? Pervade1((Arr)o, f).AsItem() : o is Ref ? Net.Operator(glyph, null, o) : f(o)));
        }

        /// <summary>
        /// Two numbers equal within the comparison tolerance (relative, 1E¯14).
        /// </summary>
        static bool Tolerant(double a, double b)
        {
            return a == b || Math.Abs(a - b) <= 1e-14 * Math.Max(Math.Abs(a), Math.Abs(b));
        }

        /// <summary>
        /// Two items alike: numbers within the tolerance, .NET objects by the bridge's =, nested
        /// arrays when they match.
        /// </summary>
        static bool Same(object a, object b, Net net)
        {
            if (a is Arr || b is Arr) return Match(Arr.Enclosed(a), Arr.Enclosed(b), net);
            if (a is Ref || b is Ref) return 1.0.Equals(net.Operator('=', a, b));
            if (a is double && b is double) return Tolerant((double)a, (double)b);
            return Equals(a, b);
        }

        /// <summary>
        /// Same shape and alike items; empty arrays match when their prototypes do.
        /// </summary>
        public static bool Match(Arr a, Arr b, Net net)
        {
            if (!a.Shape.SequenceEqual(b.Shape)) return false;
            if (0 == a.Count) return Same(a.Proto, b.Proto, net);
            for (int i = 0; i < a.Count; i++)
                if (!Same(a.Items[i], b.Items[i], net)) return false;
            return true;
        }

        public override Arr Monadic(Arr r)
        {
            switch (glyph)
            {
                case '+': return Pervade1(r, o => Num(o));
                case '-': return Pervade1(r, o => -D(o));
                case '×': return Pervade1(r, o => (double)Math.Sign(D(o)));
                case '÷': return Pervade1(r, o => { if (D(o) == 0) throw new AplError(11, "DOMAIN ERROR"); return 1 / D(o); });
                // Floor and ceiling round exactly in this stub. APL's are tolerant, so ⌊ of a
                // number within the comparison tolerance below a whole number gives that whole
                // number there.
                case '⌈': return Pervade1(r, o => Math.Ceiling(D(o)));
                case '⌊': return Pervade1(r, o => Math.Floor(D(o)));
                case '|': return Pervade1(r, o => Math.Abs(D(o)));
                case '*': return Pervade1(r, o => Math.Exp(D(o)));
                case '~': return Pervade1(r, o => B(!Bool(o)));
                case '⍳':
                    {
                        if (1 != r.Count) throw new AplError(5, "LENGTH ERROR");
                        int n = r.Int(0);
                        if (n < 0) throw new AplError(11, "DOMAIN ERROR");
                        object[] items = new object[n];
                        for (int i = 0; i < n; i++) items[i] = (double)(i + frame.IO);
                        return Arr.Vector(items);
                    }
                case '⍴': return Arr.Vector(Array.ConvertAll(r.Shape, n => (object)(double)n));
                case ',': return Arr.Like(r, r.Items);
                case '⊂': return r.IsScalar && !(r.Items[0] is Arr) ? r : Arr.Scalar(r);
                case '⊃': return Arr.Enclosed(0 == r.Count ? r.Proto : r.Items[0]);
                case '≢': return Arr.Number(r.IsScalar ? 1 : r.Shape[0]);
                case '≡': return Arr.Number(Depth(r));
                case '∊':
                    {
                        List<object> all = new List<object>();
                        Enlist(r, all);
                        return Arr.Vector(all.ToArray());
                    }
                case '⌽':
                    {
                        // Along the last axis.
                        int n = r.IsScalar ? 1 : r.Shape[r.Rank - 1];
                        object[] items = new object[r.Count];
                        for (int i = 0; i < items.Length; i++) items[i] = r.Items[i - i % n + n - 1 - i % n];
                        return new Arr(r.Shape, items, r.Proto);
                    }
                case '↑': return Arr.Enclosed(0 == r.Count ? r.Proto : r.Items[0]);
                case '⍕': return Arr.String(r.Format(Net.Text));
                case '⊢': case '⊣': return r;
            }
            throw new AplError(2, "SYNTAX ERROR: monadic " + glyph);
        }

        static int Depth(Arr a)
        {
            int d = 0;
            foreach (object o in a.Items) if (o is Arr) d = Math.Max(d, Depth((Arr)o));
            return a.IsScalar && !(a.Items[0] is Arr) ? 0 : d + 1;
        }

        static void Enlist(Arr a, List<object> all)
        {
            foreach (object o in a.Items)
                if (o is Arr) Enlist((Arr)o, all); else all.Add(o);
        }

        public override Arr Dyadic(Arr l, Arr r)
        {
            switch (glyph)
            {
                case '+': return Pervade(l, r, (a, b) => D(a) + D(b));
                case '-': return Pervade(l, r, (a, b) => D(a) - D(b));
                case '×': return Pervade(l, r, (a, b) => D(a) * D(b));
                case '÷': return Pervade(l, r, (a, b) => { if (D(b) == 0) { if (D(a) == 0) return 1.0; throw new AplError(11, "DOMAIN ERROR"); } return D(a) / D(b); });
                case '⌈': return Pervade(l, r, (a, b) => Math.Max(D(a), D(b)));
                case '⌊': return Pervade(l, r, (a, b) => Math.Min(D(a), D(b)));
                case '|': return Pervade(l, r, (a, b) => D(a) == 0 ? D(b) : D(b) - D(a) * Math.Floor(D(b) / D(a)));
                case '*': return Pervade(l, r, (a, b) => Math.Pow(D(a), D(b)));
                case '=': return Pervade(l, r, (a, b) => B(Same(a, b, Net)));
                case '≠': return Pervade(l, r, (a, b) => B(!Same(a, b, Net)));
                // These four compare exactly in this stub, unlike = and ≠. APL compares them with
                // the same tolerance as =, so 1≤1-1E¯15 gives 1 there and 0 here.
                case '<': return Pervade(l, r, (a, b) => B(D(a) < D(b)));
                case '≤': return Pervade(l, r, (a, b) => B(D(a) <= D(b)));
                case '>': return Pervade(l, r, (a, b) => B(D(a) > D(b)));
                case '≥': return Pervade(l, r, (a, b) => B(D(a) >= D(b)));
                case '∧': return Pervade(l, r, (a, b) => B(Bool(a) && Bool(b)));
                case '∨': return Pervade(l, r, (a, b) => B(Bool(a) || Bool(b)));
                case '≡': return Arr.Number(Match(l, r, Net) ? 1 : 0);
                case '≢': return Arr.Number(Match(l, r, Net) ? 0 : 1);
                case '∊': return new Arr(l.Shape, Array.ConvertAll(l.Items, a => B(r.Items.Any(b => Same(a, b, Net)))));
                case '~': return Arr.Like(l, l.Items.Where(a => !r.Items.Any(b => Same(a, b, Net))));
                case '⍳': return new Arr(r.Shape, Array.ConvertAll(r.Items, b => { int k = Array.FindIndex(l.Items, a => Same(a, b, Net)); return (object)(double)((k < 0 ? l.Count : k) + frame.IO); }));
                case ',': return Catenate(l, r);
                case '⍴':
                    {
                        int[] shape = Array.ConvertAll(l.Items, o => (int)D(o));
                        int n = shape.Aggregate(1, (x, y) => x * y);
                        object[] items = new object[n];
                        for (int i = 0; i < n; i++) items[i] = 0 == r.Count ? r.Proto : r.Items[i % r.Count];
                        return new Arr(shape, items, r.Proto);
                    }
                case '⊃':
                    {
                        Arr a = r;
                        foreach (object k in l.Items)
                        {
                            int at = (int)D(k) - frame.IO;
                            if (at < 0 || at >= a.Count) throw new AplError(3, "INDEX ERROR");
                            a = Arr.Enclosed(a.Items[at]);
                        }
                        return a;
                    }
                // Take works on r's items in ravel order and always returns a vector. For a
                // matrix, 1↑ gives its first item here, where APL gives its first row as a one-row
                // matrix.
                case '↑':
                    {
                        int n = l.Int(0), c = r.Count;
                        object fill = r.Proto;
                        object[] items = new object[Math.Abs(n)];
                        for (int i = 0; i < items.Length; i++)
                        {
                            int k = n >= 0 ? i : c + n + i;
                            items[i] = k >= 0 && k < c ? r.Items[k] : fill;
                        }
                        return new Arr(new int[] { items.Length }, items, fill);
                    }
                // Drop skips or keeps items of r in ravel order, where APL drops whole major cells
                // of a matrix.
                case '↓':
                    {
                        int n = l.Int(0);
                        return Arr.Like(r, n >= 0 ? r.Items.Skip(n) : r.Items.Take(Math.Max(0, r.Count + n)));
                    }
                // Replicate repeats items of r in ravel order, and a left argument must match r's
                // total item count. APL replicates along the last axis, with the left length
                // matching that axis.
                case '/':
                    {
                        if (1 != l.Count && l.Count != r.Count) throw new AplError(5, "LENGTH ERROR");
                        List<object> items = new List<object>();
                        for (int i = 0; i < r.Count; i++)
                            for (int k = 0, n = l.Int(1 == l.Count ? 0 : i); k < n; k++) items.Add(r.Items[i]);
                        return Arr.Like(r, items);
                    }
                case '⊢': return r;
                case '⊣': return l;
            }
            throw new AplError(2, "SYNTAX ERROR: dyadic " + glyph);
        }

        /// <summary>
        /// Catenation along the last axis; a scalar, or an array of rank one less, is extended
        /// along it.
        /// </summary>
        static Arr Catenate(Arr l, Arr r)
        {
            Arr big = l.Rank >= r.Rank ? l : r;
            if (big.Rank <= 1) return Arr.Like(l.Count > 0 ? l : r, l.Items.Concat(r.Items));
            int[] lead = big.Shape.Take(big.Rank - 1).ToArray();
            foreach (Arr a in new[] { l, r })
                if (!a.IsScalar && !(a.Rank == big.Rank ? a.Shape.Take(a.Rank - 1) : a.Shape).SequenceEqual(lead))
                    throw new AplError(a.Rank == big.Rank || a.Rank == big.Rank - 1 ? 5 : 4, a.Rank == big.Rank || a.Rank == big.Rank - 1 ? "LENGTH ERROR" : "RANK ERROR");
            Func<Arr, int> cols = a => a.Rank == big.Rank ? a.Shape[a.Rank - 1] : 1;
            Func<Arr, int, int, object> at = (a, row, j) => a.IsScalar ? a.Items[0] : a.Items[a.Rank == big.Rank ? row * cols(a) + j : row];
            int rows = big.Count / Math.Max(1, big.Shape[big.Rank - 1]), lc = cols(l), rc = cols(r);
            if (0 == big.Shape[big.Rank - 1]) rows = lead.Aggregate(1, (x, y) => x * y);
            List<object> items = new List<object>();
            for (int row = 0; row < rows; row++)
            {
                for (int j = 0; j < lc; j++) items.Add(at(l, row, j));
                for (int j = 0; j < rc; j++) items.Add(at(r, row, j));
            }
            return new Arr(lead.Concat(new[] { lc + rc }).ToArray(), items.ToArray(), l.Proto);
        }

        /// <summary>
        /// The identity of a scalar function: what its reduction of an empty vector gives.
        /// </summary>
        public Arr Identity()
        {
            switch (glyph)
            {
                case '+': case '-': case '|': case '∨': case '≠': case '<': case '>': return Arr.Number(0);
                case '×': case '÷': case '*': case '∧': case '=': case '≤': case '≥': return Arr.Number(1);
                case '⌈': return Arr.Number(-double.MaxValue);
                case '⌊': return Arr.Number(double.MaxValue);
            }
            throw new AplError(11, "DOMAIN ERROR");
        }
    }

    /// <summary>
    /// f/ (reduce along the last axis) and f¨ (each).
    /// </summary>
    public sealed class Derived : Fn
    {
        readonly Fn f;
        readonly char op;

        public Derived(Fn f, char op)
        {
            this.f = f;
            this.op = op;
        }

        public override Arr Monadic(Arr r)
        {
            if (op == '/')
            {
                // Each row along the last axis reduces to one item (an empty one to the identity).
                int n = r.IsScalar ? 1 : r.Shape[r.Rank - 1];
                int[] shape = r.Shape.Take(Math.Max(0, r.Rank - 1)).ToArray();
                object[] items = new object[0 == n ? shape.Aggregate(1, (x, y) => x * y) : r.Count / n];
                for (int row = 0; row < items.Length; row++)
                {
                    if (0 == n && !(f is Prim)) throw new AplError(11, "DOMAIN ERROR");
                    Arr acc = 0 == n ? ((Prim)f).Identity() : Arr.Enclosed(r.Items[row * n + n - 1]);
                    for (int i = n - 2; i >= 0; i--)
                        acc = f.Dyadic(Arr.Enclosed(r.Items[row * n + i]), acc);
                    items[row] = acc.AsItem();
                }
                return new Arr(shape, items);
            }
            return new Arr(r.Shape, Array.ConvertAll(r.Items, o => f.Monadic(Arr.Enclosed(o)).AsItem()));
        }

        public override Arr Dyadic(Arr l, Arr r)
        {
            if (op == '/') throw new AplError(2, "SYNTAX ERROR");
            Arr shape = Prim.Agreed(l, r);
            object[] items = new object[shape.Count];
            for (int i = 0; i < items.Length; i++)
                items[i] = f.Dyadic(Arr.Enclosed(l.Items[1 == l.Count ? 0 : i]), Arr.Enclosed(r.Items[1 == r.Count ? 0 : i])).AsItem();
            return new Arr(shape.Shape, items);
        }
    }
}
