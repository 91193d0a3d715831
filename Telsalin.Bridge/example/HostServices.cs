using System;
using System.Runtime.InteropServices;
using System.Threading;
using Telsalin;
using TelsalinEngine;

/// <summary>
/// Plays the engine's part toward the bridge: starts it through a TelsalinInterpreter, calls
/// entries of its callback table with arguments in pockets (the engine stand-in's pocket code)
/// and prints what comes back.
/// </summary>
unsafe static class HostServices
{
    /// <summary>
    /// All four are set once at the start of Main and read by every helper, so no helper may run
    /// before they are set.
    /// </summary>
    static IntPtr s, thunks, pThis, ac;
    static Engine engine;

    /// <summary>
    /// Slots are 8 bytes apart, so slot 15 is read at byte offset 120. This stride holds only where
    /// pointers are 8 bytes.
    /// </summary>
    static IntPtr Fn(int slot) { return Marshal.ReadIntPtr(thunks, 8 * slot); }

    /// <summary>
    /// A zeroed block: a LOCALP, a thread map or an argument block.
    /// </summary>
    static IntPtr Block(int bytes)
    {
        IntPtr b = Marshal.AllocHGlobal(bytes);
        // Zeroes in 8-byte steps, so bytes must be a multiple of 8. Every caller here passes 24,
        // 32, 64 or 168.
        for (int i = 0; i < bytes; i += 8) Marshal.WriteInt64(b, i, 0);
        return b;
    }

    static IntPtr Value(Arr a)
    {
        // The value's pocket pointer goes in the first 8 bytes of a fresh, zeroed 64-byte LOCALP.
        IntPtr lp = Block(64);
        Marshal.WriteIntPtr(lp, Pockets.FromArr(engine, a));
        return lp;
    }

    static string Show(IntPtr lp) { return Pockets.ToArr(engine, Marshal.ReadIntPtr(lp)).Format(); }

    static IntPtr Type(string name)
    {
        IntPtr h;
        fixed (char* n = name)
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, IntPtr*, int>)Fn(15))(pThis, s, ac, n, &h);
        return h;
    }

    static IntPtr Members(IntPtr obj, IntPtr type, string name)
    {
        int syn;
        IntPtr list;
        // The last argument is 8 when an object is given and 0 when only the type is.
        fixed (char* n = name)
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, int*, IntPtr*, int, int>)Fn(5))(pThis, s, obj, type, n, &syn, &list, IntPtr.Zero == obj ? 0 : 8);
        return list;
    }

    /// <summary>
    /// A new object of the type, from the constructor the arguments fit.
    /// </summary>
    static IntPtr New(string type, Arr args)
    {
        // With no arguments a zero pointer is passed here, whereas Call passes an empty LOCALP.
        return ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, IntPtr, IntPtr, IntPtr>)Fn(1))(pThis, s, IntPtr.Zero, null, Type(type), null == args ? IntPtr.Zero : Value(args));
    }

    /// <summary>
    /// Calls a method (of the object, or a static one of the type); its result's LOCALP.
    /// </summary>
    static IntPtr Call(IntPtr obj, IntPtr type, string name, Arr args)
    {
        // Layout is object at 0, type at 8, member list at 16, arguments at 24 and result LOCALP
        // at 32. The rest of the 168 bytes stays zero.
        IntPtr block = Block(168), result = Block(64);
        Marshal.WriteIntPtr(block, 0, obj);
        Marshal.WriteIntPtr(block, 8, type);
        Marshal.WriteIntPtr(block, 16, Members(obj, type, name));
        Marshal.WriteIntPtr(block, 24, null == args ? Block(64) : Value(args));
        Marshal.WriteIntPtr(block, 32, result);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)Fn(31))(pThis, s, block);
        return result;
    }

    /// <summary>
    /// A property's value: its LOCALP.
    /// </summary>
    static IntPtr Get(IntPtr obj, string name)
    {
        IntPtr lp = Block(64);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(9))(pThis, s, obj, Members(obj, IntPtr.Zero, name), lp);
        return lp;
    }

    /// <summary>
    /// The LOCALP holds a pocket pointer at 0, and the handle sits 32 bytes into that pocket.
    /// </summary>
    static IntPtr Handle(IntPtr lp) { return Marshal.ReadIntPtr(Marshal.ReadIntPtr(lp), 32); }

    static Arr Text(string t) { return Arr.String(t); }

    [STAThread]
    static void Main()
    {
        // Must come first, because s is passed to every callback below.
        s = new TelsalinInterpreter().Load();
        thunks = (IntPtr)AppDomainThunks.Thunks;
        pThis = Fn(97);
        // Value and Show convert through this engine, so it has to exist before either is used.
        engine = new Engine(thunks) { CurrentS = s };
        fixed (char* names = "mscorlib.dll,System.dll,System.Data.dll,System.Windows.Forms.dll")
            ac = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, IntPtr>)Fn(34))(pThis, s, IntPtr.Zero, IntPtr.Zero, names);

        // Member lists and descriptions.
        IntPtr str = Type("System.String"), lp = Block(64);
        // int.MinValue | 8 keeps the top bit and adds 8, giving 0x80000008.
        fixed (char* prefix = "To")
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, int, char*, int>)Fn(73))(pThis, s, IntPtr.Zero, str, lp, int.MinValue | 8, 0, prefix);
        Console.WriteLine("String members To*: " + Show(lp));
        IntPtr form = Block(32);
        // Stack memory stays put for the rest of Main, so the native side can write into buf. Its
        // 200-character capacity goes at offset 16.
        char* buf = stackalloc char[200];
        Marshal.WriteIntPtr(form, 0, Members(IntPtr.Zero, str, "Join"));
        Marshal.WriteIntPtr(form, 8, (IntPtr)buf);
        Marshal.WriteInt32(form, 16, 200);
        int n = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)Fn(30))(pThis, s, form);
        Console.WriteLine("Display form: " + new string(buf, 0, n));

        fixed (char* name = "System.Text.StringBuilder")
            n = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, char*, int>)Fn(38))(pThis, s, name);
        Console.WriteLine("Metadata installed for StringBuilder: " + (n > 0));
        uint flags;
        fixed (char* name = "Join")
            flags = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, ulong, uint>)Fn(79))(pThis, s, str, name, 4);
        Console.WriteLine("Member flags of String.Join (0x40 static, 0x1 public): " + flags);

        // A class tree: each class from the type down to Object, with the interfaces it adds.
        lp = Block(64);
        n = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(78))(pThis, s, IntPtr.Zero, Type("System.Collections.ArrayList"), lp);
        Console.WriteLine("Class tree of ArrayList, " + n + " levels: " + Pockets.ToArr(engine, Marshal.ReadIntPtr(lp)).Format(engine.Net.Text));

        // Autocomplete.
        lp = Block(64);
        int bare;
        fixed (char* usings = "")
        fixed (char* part = "System.Collections.Gen")
        {
            n = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, char*, int>)Fn(88))(pThis, s, ac, lp, usings, part);
            // Uses the same prefix, but passes null in place of the namespace list and a throwaway
            // LOCALP, so only the count is kept.
            bare = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, char*, int>)Fn(88))(pThis, s, ac, Block(64), null, part);
        }
        Arr hits = Pockets.ToArr(engine, Marshal.ReadIntPtr(lp));
        Console.WriteLine("Autocomplete: " + n + " names, first " + Arr.FormatItem(hits.Items[0]));
        Console.WriteLine("Autocomplete with no namespace list: " + bare + " names");

        // A DataTable filled from an APL matrix and read back.
        IntPtr table = New("System.Data.DataTable", null), columns = Get(table, "Columns");
        Call(Handle(columns), IntPtr.Zero, "Add", Arr.Vector(Text("City"), new Arr(new int[0], new object[] { new Ref(Type("System.String")) })));
        Call(Handle(columns), IntPtr.Zero, "Add", Arr.Vector(Text("Degrees"), new Arr(new int[0], new object[] { new Ref(Type("System.Double")) })));
        Arr matrix = new Arr(new[] { 2, 2 }, new object[] { Text("Oslo"), -3.5, Text("Rome"), 14.0 });
        int err = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(86))(pThis, s, table, Value(matrix), Block(64));
        IntPtr data = Block(64), nulls = Block(64);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(87))(pThis, s, table, data, nulls);
        Console.WriteLine("DataTable rows: " + Show(Call(Handle(Get(table, "Rows")), IntPtr.Zero, "get_Count", null)).Replace("\n", " ") + "; back as a matrix: " + Show(data).Replace("\n", "; "));
        // Three items cannot fill two columns. The row count printed next shows what the table
        // kept.
        err = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(86))(pThis, s, table, Value(Arr.Vector(1.0, 2.0, 3.0)), Block(64));
        Console.WriteLine("Three items for two columns: error " + err + ", rows kept: " + Show(Call(Handle(Get(table, "Rows")), IntPtr.Zero, "get_Count", null)));

        // Operators, casts and enumeration.
        IntPtr day = New("System.DateTime", Arr.Vector(2026.0, 12.0, 13.0)), span = New("System.TimeSpan", Arr.Vector(36.0, 0.0, 0.0));
        lp = Block(64);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, int>)Fn(56))(pThis, s, IntPtr.Zero, day, span, lp, '+');
        Console.WriteLine("DateTime + TimeSpan: " + Show(Call(Handle(lp), IntPtr.Zero, "ToString", Text("yyyy-MM-dd HH:mm"))));
        lp = Block(64);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, int>)Fn(56))(pThis, s, IntPtr.Zero, day, New("System.DateTime", Arr.Vector(2026.0, 12.0, 13.0)), lp, '=');
        Console.WriteLine("DateTime = DateTime: " + Show(lp));
        IntPtr dec = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int, IntPtr, IntPtr, IntPtr, IntPtr>)Fn(35))(pThis, s, 1, Type("System.Decimal"), IntPtr.Zero, Value(Arr.Number(2.75)));
        // The left operand here is a plain number passed as a LOCALP, with a zero left handle. 2 ×
        // 2.75 is 5.5.
        lp = Block(64);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, int>)Fn(56))(pThis, s, Value(Arr.Number(2)), IntPtr.Zero, dec, lp, '×');
        // Convert.ToString is called statically, with a zero object and System.Convert as the
        // type.
        Console.WriteLine("2 × (Decimal)2.75: " + Show(Call(IntPtr.Zero, Type("System.Convert"), "ToString", new Arr(new int[0], new object[] { Pockets.ToArr(engine, Marshal.ReadIntPtr(lp)).Items[0] }))));
        lp = Block(64);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, int>)Fn(56))(pThis, s, IntPtr.Zero, New("System.Object", null), New("System.Object", null), lp, '≠');
        Console.WriteLine("Object ≠ Object: " + Show(lp));
        IntPtr list = New("System.Collections.ArrayList", null);
        foreach (string w in new[] { "alpha", "beta", "gamma" }) Call(list, IntPtr.Zero, "Add", Text(w));
        IntPtr e = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr>)Fn(53))(pThis, s, list);
        Console.Write("Enumerated:");
        while (true)
        {
            // Each step gets a fresh zeroed LOCALP. When the step writes nothing, the pointer
            // stays zero and the loop ends.
            lp = Block(64);
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(54))(pThis, s, e, lp);
            if (IntPtr.Zero == Marshal.ReadIntPtr(lp)) break;
            Console.Write(" " + Show(lp));
        }
        Console.WriteLine();

        // A WinForms control in the container the engine's GUI hosts.
        IntPtr inner;
        IntPtr box;
        // inner receives a second handle, whose Width is read below.
        fixed (char* name = "System.Windows.Forms.TextBox")
            box = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, IntPtr, IntPtr*, IntPtr>)Fn(84))(pThis, s, ac, name, Block(64), &inner);
        long hwnd = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, long>)Fn(72))(pThis, s, box);
        Call(box, IntPtr.Zero, "SetBounds", Arr.Vector(0.0, 0.0, 120.0, 30.0));
        Console.WriteLine("TextBox in " + Show(Get(Handle(Call(box, IntPtr.Zero, "GetType", null)), "Name")) + ": window " + (0 != hwnd ? "created" : "missing") + ", inner width " + Show(Get(inner, "Width")));

        // A .NET thread for an APL thread, then aborted.
        IntPtr map = Block(24);
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)Fn(67))(pThis, s, map);
        // The 24-byte map is filled by the call above, and the thread object is read from offset
        // 16.
        IntPtr thread = Marshal.ReadIntPtr(map, 16);
        Console.Write("Thread alive: " + Show(Get(thread, "IsAlive")) + ", other than this one: " + (Show(Get(thread, "ManagedThreadId")) != Thread.CurrentThread.ManagedThreadId.ToString()));
        ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int, int>)Fn(68))(pThis, s, map, 0);
        // Join waits for the thread to end, so the IsAlive read next sees it finished.
        Call(thread, IntPtr.Zero, "Join", null);
        Console.WriteLine("; after abort alive: " + Show(Get(thread, "IsAlive")));
    }
}
