// Stand-in for the APL interpreter engine: workspaces as APL class scripts.
using System;
using System.Collections.Generic;
using System.Text;

namespace TelsalinEngine
{
    public sealed class FieldDef
    {
        public string Name;
        public string Type;
        public string Init;
        public bool Shared;
        public bool Public;
    }

    public sealed class FnDef
    {
        public string Name;
        public string Result;
        public bool ShyResult;
        public string Left;
        public string Right;
        public List<string> Locals = new List<string>();
        public List<string> Body = new List<string>();
        public bool Public;
        public bool Shared;
        public bool Constructor;
        public string Signature;
        public ClassDef Owner;
    }

    public sealed class ClassDef
    {
        public string Name;
        public string BaseName;
        public List<string> Interfaces = new List<string>();
        public ClassDef Base;
        public Workspace Workspace;
        public List<FieldDef> Fields = new List<FieldDef>();
        /// <summary>
        /// The events: their names and delegate types (Type null: System.EventHandler).
        /// </summary>
        public List<FieldDef> Events = new List<FieldDef>();
        public Dictionary<string, FnDef> Functions = new Dictionary<string, FnDef>();
        public List<string> Using = new List<string>();
        public int Index;

        /// <summary>
        /// A function of this class or of its APL base classes.
        /// </summary>
        public FnDef FindFunction(string name)
        {
            for (ClassDef c = this; null != c; c = c.Base)
            {
                FnDef f;
                if (c.Functions.TryGetValue(name, out f)) return f;
            }
            return null;
        }

        public FieldDef FindField(string name)
        {
            for (ClassDef c = this; null != c; c = c.Base)
                foreach (FieldDef f in c.Fields)
                    if (f.Name == name) return f;
            return null;
        }

        public IEnumerable<FnDef> Constructors()
        {
            foreach (FnDef f in Functions.Values)
                if (f.Constructor) yield return f;
        }
    }

    /// <summary>
    /// A loaded workspace: the classes of one script, by full (dotted) name.
    /// </summary>
    public sealed class Workspace
    {
        public Dictionary<string, ClassDef> Classes = new Dictionary<string, ClassDef>();
        public List<string> Using = new List<string>();

        /// <summary>
        /// Reads a class script: :Namespace/:EndNamespace, :Class Name : Base,Interfaces/:EndClass,
        /// :Using, :Field [Public|Private] [Shared] [Type] Name[←expr], :Event [Public] [Type] Name,
        /// and ∇ functions with
        /// :Access, :Implements Constructor and :Signature. A class's own :Access line and
        /// comments after a field are passed over.
        /// </summary>
        public static Workspace Parse(string text)
        {
            Workspace ws = new Workspace();
            List<string> ns = new List<string>();
            Stack<ClassDef> classes = new Stack<ClassDef>();
            FnDef fn = null;
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int n = 0; n < lines.Length; n++)
            try
            {
                string line = lines[n].Trim();
                if (null != fn)
                {
                    if (line == "∇")
                    {
                        fn = null;
                        continue;
                    }
                    if (!FunctionDeclaration(fn, line) && line.Length > 0)
                        fn.Body.Add(line);
                    continue;
                }
                if (line.Length == 0 || line.StartsWith("⍝")) continue;
                string word = FirstWord(line).ToLowerInvariant();
                string rest = line.Substring(FirstWord(line).Length).Trim();
                ClassDef cls = classes.Count > 0 ? classes.Peek() : null;
                switch (word)
                {
                    case ":namespace":
                        ns.Add(rest);
                        break;
                    case ":endnamespace":
                        ns.RemoveAt(ns.Count - 1);
                        break;
                    case ":class":
                        ClassDef c = new ClassDef();
                        c.Workspace = ws;
                        string[] parts = rest.Split(new char[] { ':' }, 2);
                        string simple = parts[0].Trim();
                        List<string> path = new List<string>(ns);
                        if (null != cls) path = new List<string>(cls.Name.Split('.'));
                        path.Add(simple);
                        c.Name = string.Join(".", path);
                        if (parts.Length > 1)
                        {
                            string[] bases = parts[1].Split(',');
                            c.BaseName = bases[0].Trim();
                            for (int i = 1; i < bases.Length; i++) c.Interfaces.Add(bases[i].Trim());
                        }
                        c.Using.AddRange(ws.Using);
                        ws.Classes[c.Name] = c;
                        classes.Push(c);
                        break;
                    case ":endclass":
                        classes.Pop();
                        break;
                    case ":using":
                        if (null != cls) cls.Using.Add(rest); else ws.Using.Add(rest);
                        break;
                    case ":field":
                        cls.Fields.Add(ParseField(rest));
                        break;
                    case ":event":
                        cls.Events.Add(ParseField(rest));
                        break;
                    case ":access":
                        break;
                    default:
                        if (line.StartsWith("∇"))
                        {
                            fn = ParseHeader(line.Substring(1).Trim());
                            fn.Owner = cls;
                            cls.Functions[fn.Name] = fn;
                        }
                        else
                            throw new AplError(2, "SYNTAX ERROR: " + line);
                        break;
                }
            }
            catch (AplError e)
            {
                if (0 == e.Line) e.Line = n + 1;
                throw;
            }
            catch (Exception e)
            {
                throw new AplError(2, "SYNTAX ERROR: " + e.Message) { Line = n + 1 };
            }
            foreach (ClassDef c in ws.Classes.Values)
            {
                if (null == c.BaseName) continue;
                foreach (ClassDef b in ws.Classes.Values)
                    if (b.Name == c.BaseName || b.Name.EndsWith("." + c.BaseName)) c.Base = b;
            }
            return ws;
        }

        static string FirstWord(string line)
        {
            int i = 0;
            while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
            return line.Substring(0, i);
        }

        static bool FunctionDeclaration(FnDef fn, string line)
        {
            string word = FirstWord(line).ToLowerInvariant();
            string rest = line.Substring(FirstWord(line).Length).Trim();
            switch (word)
            {
                case ":access":
                    foreach (string w in rest.Split(' '))
                    {
                        string a = w.ToLowerInvariant();
                        if (a == "public") fn.Public = true;
                        if (a == "private") fn.Public = false;
                        if (a == "shared") fn.Shared = true;
                        if (a == "instance") fn.Shared = false;
                    }
                    return true;
                case ":implements":
                    if (rest.ToLowerInvariant().StartsWith("constructor")) fn.Constructor = true;
                    return true;
                case ":signature":
                    fn.Signature = rest;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A line without its comment (a ⍝ outside quotes).
        /// </summary>
        static string Uncommented(string line)
        {
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '\'') quoted = !quoted;
                else if (line[i] == '⍝' && !quoted) return line.Substring(0, i).Trim();
            }
            return line;
        }

        static FieldDef ParseField(string rest)
        {
            FieldDef f = new FieldDef();
            rest = Uncommented(rest);
            int arrow = rest.IndexOf('←');
            if (arrow >= 0)
            {
                f.Init = rest.Substring(arrow + 1).Trim();
                rest = rest.Substring(0, arrow).Trim();
            }
            List<string> words = new List<string>();
            foreach (string w in rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (w.ToLowerInvariant())
                {
                    case "public": f.Public = true; break;
                    case "private": f.Public = false; break;
                    case "shared": f.Shared = true; break;
                    case "instance": case "readonly": case "overridable": case "override": case "final": case "internal": case "abstract": break;
                    default: words.Add(w); break;
                }
            }
            f.Name = words[words.Count - 1];
            if (words.Count > 1) f.Type = words[0];
            return f;
        }

        /// <summary>
        /// A header: [r←|{r}←][left] name [right][;local;…].
        /// </summary>
        static FnDef ParseHeader(string header)
        {
            FnDef fn = new FnDef();
            string[] parts = header.Split(';');
            for (int i = 1; i < parts.Length; i++)
                if (parts[i].Trim().Length > 0) fn.Locals.Add(parts[i].Trim());
            string h = parts[0].Trim();
            int arrow = h.IndexOf('←');
            if (arrow >= 0)
            {
                string r = h.Substring(0, arrow).Trim();
                fn.ShyResult = r.StartsWith("{");
                fn.Result = r.Trim('{', '}');
                h = h.Substring(arrow + 1).Trim();
            }
            string[] words = h.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1) fn.Name = words[0];
            else if (words.Length == 2) { fn.Name = words[0]; fn.Right = words[1]; }
            else { fn.Left = words[0]; fn.Name = words[1]; fn.Right = words[2]; }
            return fn;
        }
    }
}
