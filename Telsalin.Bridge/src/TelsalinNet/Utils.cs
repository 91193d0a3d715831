using System;
using System.Reflection;
using System.Threading;

namespace TelsalinNet
{
    /// <summary>
    /// Small type and exception tests the bridge uses when it converts and invokes.
    /// </summary>
    public static class Utils
    {
        public static readonly object[] EmptyObjectArray = new object[0];
        public static readonly Type[] EmptyTypeArray = new Type[0];

        /// <summary>
        /// The name given by [DefaultMember] on t or its bases, or null.
        /// </summary>
        public static string FindDefaultProperty(Type t)
        {
            for (; null != t; t = t.BaseType)
            {
                object[] attrs = t.GetCustomAttributes(typeof(DefaultMemberAttribute), false);
                if (attrs.Length > 0)
                    return ((DefaultMemberAttribute)attrs[0]).MemberName;
            }
            return null;
        }

        public static bool IsTargetInvocationException(Exception e) { return e is TargetInvocationException; }
        public static bool IsThreadAbortException(Exception e) { return e is ThreadAbortException; }
        public static bool IsVoid(Type t) { return t == typeof(void); }
        public static bool ObjectIsArray(object o) { return o is Array; }
        public static bool Type_IsArray(Type t) { return t.IsArray; }
        public static bool Type_IsSystemArray(Type t) { return t == typeof(Array); }
        public static Type typeof_Object() { return typeof(object); }

        /// <summary>
        /// The runtime's directory (where the framework assemblies are), with a trailing separator.
        /// </summary>
        public static string NetInstallDir()
        {
            string dir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            return dir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? dir : dir + System.IO.Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// An APL error raised to .NET: the APL error number, message, APL stack and source.
    /// </summary>
    [Serializable]
    public class TelsalinException : Exception
    {
        readonly int error;
        readonly string stack;

        public TelsalinException(int err, string msg, string stack, string source, Exception inner) : base(msg, inner)
        {
            this.error = err;
            this.stack = stack;
            this.Source = source;
        }

        public int ErrorNumber { get { return error; } }

        public override string StackTrace { get { return stack; } }
    }

    /// <summary>
    /// Assembly names as ⎕USING gives them: a name without an extension stands for its .dll.
    /// </summary>
    public static class AssemblyAlias
    {
        public static string ResolveAssemmblyAlias(string name)
        {
            string ext = System.IO.Path.GetExtension(name).ToLowerInvariant();
            return (ext == ".dll" || ext == ".exe") ? name : name + ".dll";
        }
    }
}
