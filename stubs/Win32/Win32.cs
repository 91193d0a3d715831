// Replacement for the C runtime and Windows functions the bridge called (kernel32, msvcrt).
// This runs on Mono/Linux, where neither exists: each function does its work in managed code.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
	[ThreadStatic] static uint lastError;
	[ThreadStatic] static int errnoValue;
	static readonly IntPtr processHeap = Marshal.AllocHGlobal(1);

	/// <summary>
	/// The heap is the process's unmanaged memory; the handle only names it.
	/// </summary>
	internal static unsafe void* GetProcessHeap()
	{
		return (void*)processHeap;
	}

	/// <summary>
	/// Flag 8 (HEAP_ZERO_MEMORY) clears the block.
	/// </summary>
	internal static unsafe void* HeapAlloc(void* heap, uint flags, ulong size)
	{
		// The heap handle and every flag but zero-memory are ignored, and AllocHGlobal throws
		// OutOfMemoryException where HeapAlloc without HEAP_GENERATE_EXCEPTIONS returns null.
		byte* p = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
		if (0 != (flags & 8))
		{
			for (ulong i = 0; i < size; i++) p[i] = 0;
		}
		return p;
	}

	internal static unsafe int HeapFree(void* heap, uint flags, void* mem)
	{
		// Always reports success, where HeapFree can return 0.
		Marshal.FreeHGlobal((IntPtr)mem);
		return 1;
	}

	internal static uint GetCurrentThreadId()
	{
		// A managed thread id, not the operating-system id the Windows call gives.
		return (uint)Thread.CurrentThread.ManagedThreadId;
	}

	internal static uint GetLastError()
	{
		return lastError;
	}

	static int Win32Result(Action action)
	{
		try
		{
			action();
			lastError = 0;
			return 1;
		}
		catch (FileNotFoundException) { lastError = 2; }
		catch (DirectoryNotFoundException) { lastError = 3; }
		catch (UnauthorizedAccessException) { lastError = 5; }
		catch (IOException) { lastError = 80; }
		return 0;
	}

	internal static unsafe int DeleteFileW(char* name)
	{
		string path = new string(name);
		if (!File.Exists(path))
		{
			lastError = 2;
			return 0;
		}
		return Win32Result(() => File.Delete(path));
	}

	internal static unsafe int CopyFileW(char* from, char* to, int failIfExists)
	{
		string src = new string(from), dst = new string(to);
		return Win32Result(() => File.Copy(src, dst, 0 == failIfExists));
	}

	/// <summary>
	/// Formats the system message for id into buffer (at most size chars, NUL included); returns
	/// the length written.
	/// </summary>
	internal static unsafe uint FormatMessageW(uint flags, void* source, uint id, uint language, char* buffer, uint size, byte** arguments)
	{
		// Flags, source, language and arguments are ignored, so no buffer is allocated and no
		// inserts are filled, unlike FormatMessageW.
		string msg = new System.ComponentModel.Win32Exception((int)id).Message;
		return (uint)CopyString(msg, buffer, (int)size);
	}

	/// <summary>
	/// Copies s and a terminating NUL into buf, at most len chars in all; returns the chars copied
	/// before the NUL.
	/// </summary>
	internal static unsafe int CopyString(string s, char* buf, int len)
	{
		int n = Math.Min(s.Length, len - 1);
		if (n < 0)
		{
			return 0;
		}
		for (int i = 0; i < n; i++)
		{
			buf[i] = s[i];
		}
		buf[n] = '\0';
		return n;
	}

	internal static string ExeFilePath()
	{
		System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
		if (null != entry)
			return Path.GetDirectoryName(entry.Location);
		return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
	}

	/// <summary>
	/// The directory that holds the runtime's version directories (Framework or Framework64).
	/// </summary>
	internal static DirectoryInfo GetNetInstallDir(int is64bit)
	{
		return new DirectoryInfo(RuntimeEnvironment.GetRuntimeDirectory()).Parent;
	}

	internal static unsafe int* _errno()
	{
		fixed (int* p = &errnoValue)
		{
			return p;
		}
	}

	internal static unsafe char* gstrcpy(char* dst, char* src)
	{
		char* d = dst;
		while ((*d++ = *src++) != '\0') { }
		return dst;
	}

	internal static int iswalpha(ushort c)
	{
		return char.IsLetter((char)c) ? 1 : 0;
	}

	internal static int towlower(ushort c)
	{
		return char.ToLowerInvariant((char)c);
	}

	internal static int towupper(ushort c)
	{
		return char.ToUpperInvariant((char)c);
	}

	internal static unsafe int wcsnicmp(char* a, char* b, ulong n)
	{
		for (ulong i = 0; i < n; i++)
		{
			int d = towlower(a[i]) - towlower(b[i]);
			if (0 != d || '\0' == a[i])
			{
				return d;
			}
		}
		return 0;
	}

	internal static unsafe int wcsncmp(char* a, char* b, ulong n)
	{
		for (ulong i = 0; i < n; i++)
		{
			int d = a[i] - b[i];
			if (0 != d || '\0' == a[i])
			{
				return d;
			}
		}
		return 0;
	}

	internal static unsafe char* wcschr(char* s, char c)
	{
		for (; ; s++)
		{
			if (*s == c)
			{
				return s;
			}
			if ('\0' == *s)
			{
				return null;
			}
		}
	}

	internal static unsafe char* wcsrchr(char* s, char c)
	{
		char* found = null;
		for (; ; s++)
		{
			if (*s == c)
			{
				found = s;
			}
			if ('\0' == *s)
			{
				return found;
			}
		}
	}

	static unsafe bool InSet(char c, char* set)
	{
		for (; '\0' != *set; set++)
		{
			if (*set == c)
			{
				return true;
			}
		}
		return false;
	}

	internal static unsafe ulong wcsspn(char* s, char* set)
	{
		ulong n = 0;
		while ('\0' != s[n] && InSet(s[n], set)) n++;
		return n;
	}

	internal static unsafe ulong wcscspn(char* s, char* set)
	{
		ulong n = 0;
		while ('\0' != s[n] && !InSet(s[n], set)) n++;
		return n;
	}

	internal static unsafe char* wcspbrk(char* s, char* set)
	{
		char* p = s + wcscspn(s, set);
		return '\0' == *p ? null : p;
	}

	internal static unsafe char* wcsstr(char* s, char* find)
	{
		ulong n = 0;
		while ('\0' != find[n]) n++;
		for (; ; s++)
		{
			if (0 == wcsncmp(s, find, n))
			{
				return s;
			}
			if ('\0' == *s)
			{
				return null;
			}
		}
	}

	internal static unsafe char* wcstok(char* s, char* delim, char** context)
	{
		if (null == s)
		{
			s = *context;
		}
		if (null == s)
		{
			return null;
		}
		s += wcsspn(s, delim);
		if ('\0' == *s)
		{
			*context = null;
			return null;
		}
		char* end = s + wcscspn(s, delim);
		if ('\0' == *end)
		{
			*context = null;
		}
		else
		{
			*end = '\0';
			*context = end + 1;
		}
		return s;
	}

	internal static unsafe char* wcsncat(char* dst, char* src, ulong n)
	{
		char* d = dst;
		while ('\0' != *d) d++;
		for (ulong i = 0; i < n && '\0' != src[i]; i++)
		{
			*d++ = src[i];
		}
		*d = '\0';
		return dst;
	}

	internal static unsafe char* wcsncpy(char* dst, char* src, ulong n)
	{
		ulong i = 0;
		for (; i < n && '\0' != src[i]; i++)
		{
			dst[i] = src[i];
		}
		for (; i < n; i++)
		{
			dst[i] = '\0';
		}
		return dst;
	}

	/// <summary>
	/// Parses an optionally signed integer in base radix (0: from the prefix) after leading
	/// blanks; *end, when given, is set past the last digit used (or to s when there is none).
	/// </summary>
	static unsafe ulong ParseInteger(char* s, char** end, int radix, out bool negative)
	{
		char* p = s;
		while (' ' == *p || '\t' == *p || '\n' == *p || '\r' == *p) p++;
		negative = '-' == *p;
		if ('-' == *p || '+' == *p) p++;
		if ((0 == radix || 16 == radix) && '0' == p[0] && ('x' == p[1] || 'X' == p[1]))
		{
			p += 2;
			radix = 16;
		}
		else if (0 == radix)
		{
			radix = '0' == *p ? 8 : 10;
		}
		ulong value = 0;
		char* digits = p;
		for (; ; p++)
		{
			int c = *p, d;
			if ('0' <= c && c <= '9') d = c - '0';
			else if ('a' <= c && c <= 'z') d = c - 'a' + 10;
			else if ('A' <= c && c <= 'Z') d = c - 'A' + 10;
			else break;
			if (d >= radix) break;
			value = unchecked(value * (ulong)radix + (ulong)d);
		}
		if (null != end)
		{
			*end = p == digits ? s : p;
		}
		return value;
	}

	internal static unsafe int wcstol(char* s, char** end, int radix)
	{
		bool negative;
		ulong v = ParseInteger(s, end, radix, out negative);
		if (negative)
		{
			return v > 0x80000000uL ? int.MinValue : unchecked(-(int)v);
		}
		return v > int.MaxValue ? int.MaxValue : (int)v;
	}

	internal static unsafe uint wcstoul(char* s, char** end, int radix)
	{
		bool negative;
		ulong v = ParseInteger(s, end, radix, out negative);
		uint r = v > uint.MaxValue ? uint.MaxValue : (uint)v;
		return negative ? unchecked((uint)-(int)r) : r;
	}

	internal static unsafe ulong wcstoumax(char* s, char** end, int radix)
	{
		bool negative;
		ulong v = ParseInteger(s, end, radix, out negative);
		return negative ? unchecked(0 - v) : v;
	}

	internal static unsafe double wcstod(char* s, char** end)
	{
		string text = new string(s);
		int start = 0;
		while (start < text.Length && char.IsWhiteSpace(text[start])) start++;
		// Longest prefix that parses as a number.
		for (int len = text.Length - start; len > 0; len--)
		{
			double d;
			// NumberStyles.Float allows trailing blanks, so for "1.5 x" end lands past the blank,
			// where wcstod stops after the 5.
			if (double.TryParse(text.Substring(start, len), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
			{
				if (null != end)
				{
					*end = s + start + len;
				}
				return d;
			}
		}
		if (null != end)
		{
			*end = s;
		}
		return 0.0;
	}

	static unsafe char* WriteRadix(long value, char* str, int radix)
	{
		// Convert.ToString takes only bases 2, 8, 10 and 16 and throws for others, where _itow
		// accepts 2 to 36.
		string digits = radix == 10 ? value.ToString(System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(value, radix);
		CopyString(digits, str, digits.Length + 1);
		return str;
	}

	internal static unsafe char* _itow(int value, char* str, int radix)
	{
		return WriteRadix(radix == 10 ? value : (long)(uint)value, str, radix);
	}

	internal static unsafe char* _ltow(int value, char* str, int radix)
	{
		return WriteRadix(radix == 10 ? value : (long)(uint)value, str, radix);
	}
}
