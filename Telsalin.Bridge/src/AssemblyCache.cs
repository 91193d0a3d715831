using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The assemblies an APL namespace's ⎕USING names, in order; slots of assemblies that failed to
/// load are null. Types are resolved in the first assembly that has them.
/// </summary>
internal class AssemblyCache
{
	readonly Assembly[] assemblies;

	public AssemblyCache(Assembly[] assemblies)
	{
		this.assemblies = assemblies;
	}

	/// <summary>
	/// The types of every loaded assembly; an assembly that cannot list its types is skipped.
	/// </summary>
	IEnumerable<Type> AllTypes()
	{
		foreach (Assembly a in assemblies)
		{
			if (null == a)
				continue;
			Type[] types;
			try
			{
				types = a.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			catch (NotSupportedException)
			{
				continue;
			}
			foreach (Type t in types)
				if (null != t)
					yield return t;
		}
	}

	public new Type GetType(string name)
	{
		foreach (Assembly a in assemblies)
		{
			Type t = null == a ? null : a.GetType(name, false);
			if (null != t)
				return t;
		}
		return null;
	}

	public bool ContainsNamespace(string ns)
	{
		foreach (Type t in AllTypes())
			if (null != t.Namespace && (t.Namespace == ns || t.Namespace.StartsWith(ns + ".")))
				return true;
		return false;
	}

	/// <summary>
	/// Adds the full names of the types, and the namespaces, that start with prefix.
	/// </summary>
	public void SearchPartialMatch(string prefix, List<string> hits)
	{
		foreach (Type t in AllTypes())
		{
			if (!t.IsPublic)
				continue;
			if (t.FullName.StartsWith(prefix, StringComparison.Ordinal) && !hits.Contains(t.FullName))
				hits.Add(t.FullName);
			if (null != t.Namespace && t.Namespace.StartsWith(prefix, StringComparison.Ordinal) && !hits.Contains(t.Namespace))
				hits.Add(t.Namespace);
		}
	}
}

/// <summary>
/// Member lists of an assembly's types, for autocompletion.
/// </summary>
public class AssemblyMetaDataCache
{
	readonly Assembly assembly;

	public AssemblyMetaDataCache(Assembly assembly)
	{
		this.assembly = assembly;
	}

	/// <summary>
	/// Adds the names of t's members of the given kinds that start with pattern, each once;
	/// accessor methods of properties and events are left out.
	/// </summary>
	public static void GetMembers(Type t, MemberTypes kinds, BindingFlags flags, string pattern, List<string> names)
	{
		foreach (MemberInfo m in t.GetMembers(flags))
		{
			if (0 == (m.MemberType & kinds))
				continue;
			if (m is MethodBase && ((MethodBase)m).IsSpecialName)
				continue;
			if (m.Name.StartsWith(pattern, StringComparison.Ordinal) && !names.Contains(m.Name))
				names.Add(m.Name);
		}
	}
}
