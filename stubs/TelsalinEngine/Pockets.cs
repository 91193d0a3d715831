// Stand-in for the APL interpreter engine: its pocket memory and the conversion of its arrays
// to and from pockets (layout in README.md).
using System;
using System.Runtime.InteropServices;

namespace TelsalinEngine
{
    public static class Pockets
    {
        const int KIND = 8, ELTYPE = 12, RANK = 16, COUNT = 24, SHAPE = 32;
        const int TYPESIMPLE = 15, XTRNID = 8, FPTR = 10;
        const int BOOL = 1, SINT = 2, INTG = 3, LONG = 4, DOUB = 5, PNTR = 6, WCHAR8 = 7, WCHAR16 = 8, WCHAR32 = 9, CMPX = 10, DECF = 14;

        public static IntPtr Alloc(long bytes)
        {
            IntPtr p = Marshal.AllocHGlobal((IntPtr)bytes);
            for (long i = 0; i < bytes; i += 8) Marshal.WriteInt64(p, (int)i, 0);
            Marshal.WriteInt64(p, 1);
            return p;
        }

        public static void AddRef(IntPtr p)
        {
            Marshal.WriteInt64(p, Marshal.ReadInt64(p) + 1);
        }

        static int Width(int et)
        {
            switch (et)
            {
                case BOOL: case SINT: case WCHAR8: return 1;
                case INTG: case WCHAR16: return 2;
                case LONG: case WCHAR32: return 4;
                case CMPX: case DECF: return 16;
            }
            return 8;
        }

        static IntPtr Data(IntPtr p) { return p + SHAPE + 8 * Marshal.ReadInt32(p, RANK); }

        /// <summary>
        /// Drops a reference; the last one frees the pocket, its nested pockets and its handle.
        /// </summary>
        public static void Release(Engine e, IntPtr p)
        {
            if (IntPtr.Zero == p) return;
            long refs = Marshal.ReadInt64(p) - 1;
            Marshal.WriteInt64(p, refs);
            if (refs > 0) return;
            int kind = Marshal.ReadInt32(p, KIND);
            if (kind == XTRNID)
                e.DestroyHandle(Marshal.ReadIntPtr(Data(p)));
            else if (kind == TYPESIMPLE && Marshal.ReadInt32(p, ELTYPE) == PNTR)
            {
                long n = Marshal.ReadInt64(p, COUNT);
                for (long i = 0; i < n; i++) Release(e, Marshal.ReadIntPtr(Data(p), (int)(8 * i)));
            }
            Marshal.FreeHGlobal(p);
        }

        /// <summary>
        /// A borrowed pocket as an array; .NET references get handles of their own.
        /// </summary>
        public static Arr ToArr(Engine e, IntPtr p)
        {
            int kind = Marshal.ReadInt32(p, KIND);
            if (kind == XTRNID)
                return Arr.Scalar(e.Track(e.DupHandle(Marshal.ReadIntPtr(Data(p)))));
            int et = Marshal.ReadInt32(p, ELTYPE);
            int rank = Marshal.ReadInt32(p, RANK);
            int n = (int)Marshal.ReadInt64(p, COUNT);
            int[] shape = new int[rank];
            for (int i = 0; i < rank; i++) shape[i] = (int)Marshal.ReadInt64(p, SHAPE + 8 * i);
            IntPtr d = Data(p);
            object[] items = new object[n];
            for (int i = 0; i < n; i++)
            {
                switch (et)
                {
                    case BOOL: items[i] = (double)Marshal.ReadByte(d, i); break;
                    case SINT: items[i] = (double)(sbyte)Marshal.ReadByte(d, i); break;
                    case INTG: items[i] = (double)Marshal.ReadInt16(d, 2 * i); break;
                    case LONG: items[i] = (double)Marshal.ReadInt32(d, 4 * i); break;
                    // Only the first 8 of a complex item's 16 bytes are read, so this stub keeps
                    // its real part and drops the imaginary part in the second 8 bytes.
                    case DOUB: case CMPX: items[i] = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(d, Width(et) * i)); break;
                    case WCHAR8: items[i] = (char)Marshal.ReadByte(d, i); break;
                    case WCHAR16: items[i] = (char)Marshal.ReadInt16(d, 2 * i); break;
                    case WCHAR32: items[i] = (char)Marshal.ReadInt32(d, 4 * i); break;
                    case DECF: items[i] = new Decf { Lo = (ulong)Marshal.ReadInt64(d, 16 * i), Hi = (ulong)Marshal.ReadInt64(d, 16 * i + 8) }; break;
                    case PNTR: items[i] = ToArr(e, Marshal.ReadIntPtr(d, 8 * i)).AsItem(); break;
                    default: throw new AplError(11, "DOMAIN ERROR: element type " + et);
                }
            }
            return new Arr(shape, items, et == WCHAR8 || et == WCHAR16 || et == WCHAR32 ? (object)' ' : null);
        }

        static IntPtr New(int kind, int et, int[] shape, int count)
        {
            long bytes = SHAPE + 8 * shape.Length + ((count * (long)Width(et) + 7) & ~7L);
            IntPtr p = Alloc(bytes);
            Marshal.WriteInt32(p, KIND, kind);
            Marshal.WriteInt32(p, ELTYPE, et);
            Marshal.WriteInt32(p, RANK, shape.Length);
            Marshal.WriteInt64(p, COUNT, count);
            for (int i = 0; i < shape.Length; i++) Marshal.WriteInt64(p, SHAPE + 8 * i, shape[i]);
            return p;
        }

        /// <summary>
        /// The element type that holds every item: the narrowest integer type for whole numbers,
        /// doubles, characters, decimals, else nested (PNTR); numbers all as doubles when doubles is set.
        /// </summary>
        static int ElType(Arr a, bool doubles)
        {
            bool allNum = true, allChar = true, allDecf = true, whole = true;
            double min = 0, max = 0;
            foreach (object o in a.Items)
            {
                allNum &= o is double;
                allChar &= o is char;
                allDecf &= o is Decf;
                if (o is double)
                {
                    double d = (double)o;
                    whole &= d == Math.Floor(d) && Math.Abs(d) <= int.MaxValue;
                    min = Math.Min(min, d);
                    max = Math.Max(max, d);
                }
            }
            if (0 == a.Count) return a.Proto is char ? WCHAR16 : BOOL;
            if (allChar) return WCHAR16;
            if (allDecf) return DECF;
            if (!allNum) return PNTR;
            if (!whole || doubles) return DOUB;
            if (min >= 0 && max <= 1) return BOOL;
            if (min >= sbyte.MinValue && max <= sbyte.MaxValue) return SINT;
            if (min >= short.MinValue && max <= short.MaxValue) return INTG;
            return LONG;
        }

        /// <summary>
        /// A reference to the function of that name.
        /// </summary>
        public static IntPtr FunctionRef(string name)
        {
            IntPtr p = New(FPTR, WCHAR16, new int[] { name.Length }, name.Length);
            for (int i = 0; i < name.Length; i++) Marshal.WriteInt16(Data(p), 2 * i, (short)name[i]);
            return p;
        }

        /// <summary>
        /// A new pocket for an array (the receiver releases it); with doubles, its numbers are
        /// doubles whatever their values. .NET references in it get new handles from engine e
        /// (null will do for an array without them).
        /// </summary>
        public static IntPtr FromArr(Engine e, Arr a, bool doubles = false)
        {
            if (a.IsScalar && (a.Items[0] is Ref || a.Items[0] is TypeRef || a.Items[0] is Instance))
            {
                object o = a.Items[0];
                IntPtr h = o is Ref ? ((Ref)o).Handle : o is TypeRef ? ((TypeRef)o).Type.Handle : ((Instance)o).Weak;
                IntPtr r = New(XTRNID, PNTR, new int[0], 1);
                Marshal.WriteIntPtr(Data(r), e.DupHandle(h));
                return r;
            }
            if (a.IsScalar && a.Items[0] is FnRef) return FunctionRef(((FnRef)a.Items[0]).Name);
            if (a.IsScalar && !(a.Items[0] is double || a.Items[0] is char || a.Items[0] is Decf || a.Items[0] is Arr))
                throw new AplError(11, "DOMAIN ERROR: " + a.Items[0] + " cannot be passed to .NET");
            int et = ElType(a, doubles);
            IntPtr p = New(TYPESIMPLE, et, a.Shape, a.Count);
            IntPtr d = Data(p);
            for (int i = 0; i < a.Count; i++)
            {
                object o = a.Items[i];
                switch (et)
                {
                    case BOOL: case SINT: Marshal.WriteByte(d, i, (byte)(sbyte)(double)o); break;
                    case INTG: Marshal.WriteInt16(d, 2 * i, (short)(double)o); break;
                    case LONG: Marshal.WriteInt32(d, 4 * i, (int)(double)o); break;
                    case DOUB: Marshal.WriteInt64(d, 8 * i, BitConverter.DoubleToInt64Bits((double)o)); break;
                    case WCHAR16: Marshal.WriteInt16(d, 2 * i, (short)(char)o); break;
                    case DECF: Marshal.WriteInt64(d, 16 * i, (long)((Decf)o).Lo); Marshal.WriteInt64(d, 16 * i + 8, (long)((Decf)o).Hi); break;
                    case PNTR: Marshal.WriteIntPtr(d, 8 * i, FromArr(e, Arr.Enclosed(o))); break;
                }
            }
            return p;
        }
    }
}
