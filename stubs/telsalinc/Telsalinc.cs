// Stand-in for the APL script compiler executable that TelsalinCodeGenerator runs. It reads the
// APL script with the engine stand-in's workspace reader (which checks it), takes the classes,
// functions and fields from what it read, and drives the bridge's emit callbacks to write the
// assembly, with the script embedded as its workspace. Errors go to the /e: file as
// "file(line): error CODE: text".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Telsalin;
using TelsalinEngine;

unsafe static class Telsalinc
{
    static IntPtr s, thunks, pThis;

    static IntPtr Fn(int slot) { return Marshal.ReadIntPtr(thunks, 8 * slot); }

    static int Main(string[] args)
    {
        string output = null, errors = null;
        List<string> refs = new List<string>(), files = new List<string>();
        foreach (string a in args)
        {
            if (a.EndsWith(".apl", StringComparison.OrdinalIgnoreCase)) files.Add(a);
            else if (a.StartsWith("/o:")) output = a.Substring(3);
            else if (a.StartsWith("/e:")) errors = a.Substring(3);
            else if (a.StartsWith("/r:")) refs.Add(a.Substring(3));
        }
        List<string> found = new List<string>();
        StringBuilder script = new StringBuilder();
        foreach (string file in files)
        {
            string text = File.ReadAllText(file).TrimStart('\uFEFF');
            Check(file, text, found);
            script.Append(text).Append('\n');
        }
        if (0 == found.Count)
        {
            try
            {
                Emit(output, script.ToString(), refs);
            }
            catch (Exception e)
            {
                Exception inner = e.InnerException ?? e;
                found.Add(files.FirstOrDefault() + "(1): error 90: " + inner.Message);
            }
        }
        if (null != errors) File.WriteAllLines(errors, found);
        else found.ForEach(Console.WriteLine);
        return 0 == found.Count ? 0 : 1;
    }

    /// <summary>
    /// The script's errors: what the workspace reader refuses, and statements that do not read
    /// as APL. A line inside a ⍝:Pragma Line block is reported at its place in the page.
    /// </summary>
    static void Check(string file, string text, List<string> found)
    {
        string[] lines = text.Replace("\r\n", "\n").Split('\n');
        try
        {
            Workspace.Parse(text);
        }
        catch (AplError e)
        {
            found.Add(Where(file, lines, Math.Max(1, e.Line)) + ": error " + e.En + ": " + e.Message);
            return;
        }
        bool inFunction = false;
        for (int n = 0; n < lines.Length; n++)
        {
            string line = lines[n].Trim();
            if (line.StartsWith("∇")) { inFunction = line != "∇"; continue; }
            if (!inFunction || 0 == line.Length || line.StartsWith("⍝")) continue;
            string word = line.Split(' ')[0].ToLowerInvariant();
            if (word == ":access" || word == ":signature" || word == ":implements") continue;
            try
            {
                Lexer.Read(line.StartsWith(":") ? line.Substring(word.Length) : line);
            }
            catch (AplError e)
            {
                found.Add(Where(file, lines, n + 1) + ": error " + e.En + ": " + e.Message);
            }
        }
    }

    /// <summary>
    /// file(line) of a line of the script: the page's file and line when a pragma names them.
    /// </summary>
    static string Where(string file, string[] lines, int line)
    {
        for (int k = line - 2; k >= 0; k--)
        {
            string l = lines[k].Trim();
            if (l.StartsWith("⍝:Pragma Line End")) break;
            if (l.StartsWith("⍝:Pragma Line "))
            {
                string[] parts = l.Substring(14).Split(new[] { ' ' }, 2);
                return parts[1].Trim().Trim('"') + "(" + (int.Parse(parts[0]) + line - k - 2) + ")";
            }
        }
        return file + "(" + line + ")";
    }

    static IntPtr Slot(Arr a)
    {
        IntPtr lp = Marshal.AllocHGlobal(64);
        for (int i = 0; i < 64; i += 8) Marshal.WriteInt64(lp, i, 0);
        if (null != a) Marshal.WriteIntPtr(lp, Pockets.FromArr(null, a));
        return lp;
    }

    /// <summary>
    /// The result type, parameter types and names of a function from its :Signature
    /// ([Type←]Name [Type name[,Type name…]]), else from its header.
    /// </summary>
    static Arr Definition(FnDef fn)
    {
        string result = null == fn.Result ? "" : "System.Object";
        List<object> types = new List<object>(), names = new List<object>();
        if (null != fn.Signature)
        {
            string sig = fn.Signature.Trim();
            int arrow = sig.IndexOf('←');
            if (arrow >= 0) { result = sig.Substring(0, arrow).Trim(); sig = sig.Substring(arrow + 1).Trim(); }
            int space = sig.IndexOf(' ');
            foreach (string p in space < 0 ? new string[0] : sig.Substring(space + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] tn = p.Trim().Split(' ');
                types.Add(Arr.String(tn[0]));
                names.Add(Arr.String(tn[tn.Length - 1]));
            }
        }
        else if (null != fn.Right)
        {
            types.Add(Arr.String("System.Object"));
            names.Add(Arr.String(fn.Right));
        }
        int atts = (fn.Shared ? (int)System.Reflection.MethodAttributes.Static : 0) | (fn.Constructor ? (int)System.Reflection.MethodAttributes.RTSpecialName : 0);
        return Arr.Vector(Arr.String(fn.Name), Arr.String(result), new Arr(new[] { types.Count }, types.ToArray(), ' '), new Arr(new[] { names.Count }, names.ToArray(), ' '), (double)atts);
    }

    /// <summary>
    /// Writes the assembly: a workspace, then for each class its public functions and fields and
    /// its events.
    /// </summary>
    static void Emit(string output, string script, List<string> refs)
    {
        s = new TelsalinInterpreter().Load();
        thunks = (IntPtr)AppDomainThunks.Thunks;
        pThis = Fn(97);
        IntPtr ac;
        fixed (char* names = string.Join(",", refs.Count > 0 ? refs : new List<string> { "mscorlib.dll" }))
            ac = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, char*, IntPtr>)Fn(34))(pThis, s, IntPtr.Zero, IntPtr.Zero, names);
        string assembly = Path.GetFileNameWithoutExtension(output);
        byte[] image = new UTF8Encoding(false).GetBytes(script);
        IntPtr info = Marshal.AllocHGlobal(56), ws;
        fixed (char* asm = assembly)
        fixed (char* file = Path.GetFullPath(output))
        fixed (byte* bytes = image)
        {
            Marshal.WriteIntPtr(info, 0, (IntPtr)asm);
            Marshal.WriteIntPtr(info, 8, (IntPtr)file);
            Marshal.WriteIntPtr(info, 16, IntPtr.Zero);
            Marshal.WriteIntPtr(info, 24, IntPtr.Zero);
            Marshal.WriteIntPtr(info, 32, (IntPtr)bytes);
            Marshal.WriteInt64(info, 40, image.Length);
            Marshal.WriteInt64(info, 48, 0);
            ws = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, long, IntPtr>)Fn(18))(pThis, s, info, 0);
        }
        if (IntPtr.Zero == ws) throw new InvalidOperationException("The assembly " + output + " could not be started");
        Workspace parsed = Workspace.Parse(script);
        foreach (ClassDef c in parsed.Classes.Values)
        {
            IntPtr ns;
            fixed (char* name = c.Name)
            fixed (char* b = c.BaseName ?? "")
            fixed (char* ints = string.Join(",", c.Interfaces))
                ns = ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int, char*, char*, char*, char*, IntPtr, uint, IntPtr>)Fn(19))(pThis, s, ws, IntPtr.Zero, Slot(null), c.Index, name, b, ints, null, ac, 0);
            Arr[] defs = c.Functions.Values.Where(f => f.Public || f.Constructor).Select(Definition).ToArray();
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(20))(pThis, s, ws, ns, Slot(new Arr(new[] { defs.Length }, defs, 0.0)));
            foreach (FieldDef f in c.Fields.Where(x => x.Public))
                ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, ulong, int>)Fn(21))(pThis, s, ws, ns, Slot(Arr.Vector(Arr.String(f.Name), Arr.String(f.Type ?? "System.Object"))), f.Shared ? 1UL : 0UL);
            foreach (FieldDef e in c.Events)
                ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(22))(pThis, s, ws, ns, Slot(Arr.Vector(Arr.String(e.Name), Arr.String(e.Type ?? "System.EventHandler"))));
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, int>)Fn(25))(pThis, s, ns, Slot(null));
        }
        fixed (char* name = assembly)
            ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, char*, char*, char*, IntPtr>)Fn(26))(pThis, s, ws, name, null, null);
    }
}
