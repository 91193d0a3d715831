/*
 * Collects native-facing helpers of Module1. These include per-type converters that turn an engine
 * pocket element into a .NET value, thin wrappers over wide-character C runtime and Win32 calls,
 * handle-based enumeration of .NET collections, editing of machine.config files to register a
 * compiler, WinForms helpers, and decimal128 arithmetic over the bid128_ routines. The enumerator
 * functions work in sequence: _EnumeratorCreate turns a saved collection handle into a saved
 * enumerator handle, which _EnumeratorGetNext or _EnumeratorGetAll then drain. The decimal helpers
 * share the global rounding mode _IDEC_glbround and status flags _IDEC_glbflags, so a mode set by
 * fe_dec_setround carries into later operations. The config helpers create missing elements as
 * they walk, so a lookup may also grow the document.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static unsafe object APLPNTRToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t){
		return null;
	}

	internal static unsafe object APLPNTRToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return null;
	}

	internal static unsafe object APLPNTRToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t){
		return null;
	}

	/// <summary>
	/// Reads the element through the Boolean converter and maps that value onto enum type t with
	/// Enum.ToObject; a null from the Boolean converter is passed through rather than turned into
	/// an enum.
	/// </summary>
	internal static unsafe object APLBOOLToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object o = APLBOOLToBoolean(sdyalog, p, el, t);
		if(o != null){
			o = Enum.ToObject(t, o);
		}
		return o;
	}

	/// <summary>
	/// Same pattern as the Boolean case, with the element read through the Int32 converter before
	/// Enum.ToObject maps it onto t.
	/// </summary>
	internal static unsafe object APLSINTToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object o = APLSINTToInt32(sdyalog, p, el, t);
		if (o != null) {
			o = Enum.ToObject(t, o);
		}
		return o;
	}

	internal static unsafe object APLINTGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object o = APLINTGToInt32(sdyalog, p, el, t);
		if (o != null) {
			o = Enum.ToObject(t, o);
		}
		return o;
	}

	/// <summary>
	/// The long element also goes through an Int32 converter, so the enum value is whatever that
	/// conversion yields for the element.
	/// </summary>
	internal static unsafe object APLLONGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object o = APLLONGToInt32(sdyalog, p, el, t);
		if (o != null) {
			o = Enum.ToObject(t, o);
		}
		return o;
	}

	/// <summary>
	/// Ignores el and t and converts the whole pocket through PockToObject.
	/// </summary>
	internal static unsafe object APLDECFToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return PockToObject(sdyalog, p);
	}

	/// <summary>
	/// The narrow and all wide character kinds share APLCHARToObject, so any change to character
	/// conversion belongs there.
	/// </summary>
	internal static unsafe object APLNCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t){
		return APLCHARToObject(sdyalog, p, el, t);
	}
	internal static unsafe object APLWCHAR8ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t){
		return APLCHARToObject(sdyalog, p, el, t);
	}
	internal static unsafe object APLWCHAR16ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t){
		return APLCHARToObject(sdyalog, p, el, t);
	}
	internal static unsafe object APLWCHAR32ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t){
		return APLCHARToObject(sdyalog, p, el, t);
	}
    /// <summary>
    /// len counts bytes, not characters, and the buffer need not be zero-terminated. The bytes are
    /// copied into a managed array and then decoded, and the default UTF8Encoding turns an invalid
    /// or cut-off sequence into replacement characters.
    /// </summary>
    internal static unsafe string PtrToStringUTF8(byte* ptr, int  len) {
        byte[] bytes = new byte[len];
        Marshal.Copy((IntPtr)ptr, bytes, 0, len);
        return new System.Text.UTF8Encoding().GetString(bytes, 0, len);
    }

	/// <summary>
	/// Decodes a file that starts with a UTF-8 mark (EF BB) or a UTF-16 little-endian mark (FF FE)
	/// into chars; bytes_to_read of -1 means the rest of the file after the mark. Example: a
	/// 10-byte file starting EF BB BF reads three mark bytes, leaves flen at 7, and decodes those 7
	/// bytes.
	/// </summary>
	internal static char[] __ReadUnicodeFile(string file, int bytes_to_read) {
		byte[] buf;
		char[] ch;
		int flen;
		byte[] bom = new byte[2] { 0, 0 };
		ch = null;
        try {
            using System.IO.Stream f = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			if (null != f) {
				buf = null;
				flen = (int)f.Length;
				// Files under two bytes leave bom as zeros, so they, and files with neither
				// byte-order mark, return null. Any I/O exception also returns null, and the file
				// is closed either way.
				if (flen >= 2) {
					f.Read(bom, 0, 2);
				}
				if ((bom[0] == 0xEF) && (bom[1] == 0xBB)) {
					// Consumes the third byte of the UTF-8 mark so decoding starts right after it.
					f.Read(bom, 0, 1);
					flen -= 3;
					if (bytes_to_read == -1) {
						bytes_to_read = flen;
					}
					buf = new byte[bytes_to_read];
					f.Read(buf, 0, bytes_to_read);
					System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
					// Counts chars first so the array is sized exactly before GetChars fills it.
					int n = utf8.GetCharCount(buf, 0, bytes_to_read);
					ch = new char[n];
					utf8.GetChars(buf, 0, bytes_to_read, ch, 0);
				} else if ((bom[0] == 0xFF) && (bom[1] == 0xFE)) {
					// The UTF-16 mark is two bytes, so only two are subtracted; UnicodeEncoding
					// defaults to little-endian, matching FF FE.
					flen -= 2;
					if (bytes_to_read == -1) {
						bytes_to_read = flen;
					}
					buf = new byte[bytes_to_read];
					f.Read(buf, 0, bytes_to_read);
					System.Text.UnicodeEncoding ee = new System.Text.UnicodeEncoding();
					int n = ee.GetCharCount(buf, 0, bytes_to_read);
					ch = new char[n];
					ee.GetChars(buf, 0, bytes_to_read, ch, 0);
				}
				f.Close();
			}
        } catch (Exception) {
        }
		return ch;
	}

	/// <summary>
	/// Forwards to FormatMessageW, so lpBuffer receives UTF-16 text and nSize is measured in chars.
	/// </summary>
	internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId,
		char* lpBuffer, uint nSize, byte** Arguments) {
		return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
	}

	/// <summary>
	/// The int is cast to ushort before the wide-character call, so only its low 16 bits count:
	/// 0x10041 is tested as 0x0041.
	/// </summary>
	internal static int gisalpha(int c) {
		return iswalpha((ushort)c);
	}
	internal static int gisdigit(int c) {
		// Only ASCII '0' to '9' (48 to 57) count as digits, independent of locale: 53 gives 1 and
		// 0x0660 gives 0.
		return 48 <= c & c <= 57 ? 1 : 0;
	}

	internal static int gtolower(int c) {
		return towlower((ushort)c);
	}

	internal static int gtoupper(int c) {
		return towupper((ushort)c);
	}

	/// <summary>
	/// The g-prefixed string wrappers from here on map one-to-one onto the wide-character C runtime
	/// routines, so counts are in chars and strings are zero-terminated UTF-16.
	/// </summary>
	internal static unsafe int gstrnicmp(char* s0, char* s1, ulong count) {
		return wcsnicmp(s0, s1, count);
	}

	internal static unsafe int gstrncmp(char* s1, char* s2, ulong count) {
		return wcsncmp(s1, s2, count);
	}

	internal static unsafe char* gstrchr(char* s1, [MarshalAs(UnmanagedType.U2)] char ch) {
		return wcschr(s1, ch);
	}
	internal static unsafe char* gstrrchr(char* s1, [MarshalAs(UnmanagedType.U2)] char ch) {
		return wcsrchr(s1, ch);
	}
	internal static unsafe ulong gstrspn(char* s1, char* s2) {
		return wcsspn(s1, s2);
	}
	internal static unsafe ulong gstrcspn(char* s1, char* s2) {
		return wcscspn(s1, s2);
	}

	internal static unsafe char* gstrpbrk(char* s1, char* s2) {
		return wcspbrk(s1, s2);
	}
 
	internal static unsafe char* gstrstr(char* s1, char* s2) {
		return wcsstr(s1, s2);
	}

	/// <summary>
	/// ptr holds the tokenizer's position between calls, so a caller passes s1 on the first call
	/// and null afterwards with the same ptr.
	/// </summary>
	internal static unsafe char* gstrtok(char* s1, char* s2, char** ptr){
		return wcstok(s1, s2, ptr);
	}

	internal static unsafe char* gstrncat(char* s1, char* s2, ulong count) {
		return wcsncat(s1, s2, count);
	}
	internal static unsafe char* gstrncpy(char* s1, char* s2, ulong count) {
		return wcsncpy(s1, s2, count);
	}

	/// <summary>
	/// Sorts a printf-style format character: conversion letters and '%' give DYAL_QUALIFY, length
	/// modifiers give BIGINT, and anything else gives 0. Example: in "%ld", 'l' yields BIGINT and
	/// 'd' yields DYAL_QUALIFY.
	/// </summary>
	internal static QUALIFIER ClassifyFormatChar([MarshalAs(UnmanagedType.U2)] char gc) {
		switch (gc) {
			case '%':
			case 'A':
			case 'E':
			case 'F':
			case 'G':
			case 'X':
			case 'a':
			case 'c':
			case 'd':
			case 'e':
			case 'f':
			case 'g':
			case 'i':
			case 'n':
			case 'o':
			case 'p':
			case 's':
			case 'u':
			case 'x':
				return QUALIFIER.DYAL_QUALIFY;
			case 'L':
			case 'h':
			case 'j':
			case 'l':
			case 't':
			case 'z':
				return QUALIFIER.BIGINT;
		}
		return 0; /* do not qualify */
	}

	/// <summary>
	/// Both gatol and gatoi parse base 10 through wcstol with no end pointer, so trailing text is
	/// ignored and an unparsable string gives 0.
	/// </summary>
	internal static unsafe int gatol(char* cp) {
		return wcstol(cp, null, 10);
	}
	internal static unsafe int gatoi(char* cp) {
		return wcstol(cp, null, 10);
	}

	internal static unsafe char* gitoa(int value, char* str, int  radix) {
	 	return _itow(value, str, radix);
	}

	internal static unsafe char* gltoa(int value, char* str, int  radix) {
	 	return _ltow(value, str, radix);
	}
	/// <summary>
	/// ep receives the position where parsing stopped, which lets callers detect trailing text; the
	/// strtoul, strtol and strtoumax wrappers below share this contract.
	/// </summary>
	internal static unsafe double gstrtod(char* cp, char** ep) {
		return wcstod(cp, ep);
	}
	internal static unsafe uint gstrtoul(char* cp, char** ep, int  @base) {
		return wcstoul(cp, ep, @base);
	}
	internal static unsafe int gstrtol(char* cp, char** ep, int  @base) {
		return wcstol(cp, ep, @base);
	}
	internal static unsafe ulong gstrtoumax(char* cp, char** ep, int  @base) {
		return wcstoumax(cp, ep, @base);
	}

	internal static void NoOperation1() {
	}
	internal static void NoOperation2() {
	}

	internal static void dummy()
	{
		return;
	}

	/// <summary>
	/// Returns the native thread id from GetCurrentThreadId, not the managed thread id.
	/// </summary>
	internal static uint CurrentThreadId() {
		return GetCurrentThreadId();
	}

	/// <summary>
	/// When the saved object implements IEnumerable, its enumerator is saved and the new handle
	/// returned; a non-enumerable object or an exception from GetEnumerator gives null. Each call
	/// yields a fresh enumerator positioned before the first element.
	/// </summary>
	internal static unsafe tagGCHANDLE* _EnumeratorCreate(tagGCHANDLE* handle) {
		object o = Module1.GetSavedObject(handle);
		tagGCHANDLE* retVal = null;
		Type mytype = typeof(System.Collections.IEnumerable);
		try {
			if (mytype.IsInstanceOfType(o)) {
				System.Collections.IEnumerable ie = (System.Collections.IEnumerable)o;
				retVal = Module1.SaveObject(((System.Collections.IEnumerable)o).GetEnumerator());
			}
		} catch (Exception) {
		}
		return retVal;
	}

	/// <summary>
	/// Advances the saved enumerator once; an element is converted with ObjectToPock and stored as
	/// a 64-bit value at lp, and at the end of the sequence lp is left unchanged. The return is 0
	/// unless MoveNext, Current or the conversion throws, in which case it is ReturnException's
	/// result.
	/// </summary>
	internal static unsafe int _EnumeratorGetNext(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp) {
		System.Collections.IEnumerator ie;
		int size = 0;
		try {
			ie = (System.Collections.IEnumerator)Module1.GetSavedObject(handle);
			if (ie.MoveNext()) {
				object m = ie.Current;
				*((long*)lp) = Module1.ObjectToPock(sdyalog, m);
			}
		} catch (Exception e2) {
			size = Module1.ReturnException(sdyalog, e2);
		}
		return size;
	}

	/// <summary>
	/// Drains whatever remains of the saved enumerator into an object array, starting from its
	/// current position, so calling it after _EnumeratorGetNext omits elements already taken. *err
	/// is zeroed first and set from ReturnException if enumeration throws.
	/// </summary>
	internal static unsafe Array _EnumeratorGetAll(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int* err) {
		System.Collections.IEnumerator ie = (System.Collections.IEnumerator)Module1.GetSavedObject(handle);
		System.Collections.ArrayList a = new System.Collections.ArrayList(16);
		*err = 0;
		try {
			while (ie.MoveNext()) {
				object item = ie.Current;
				a.Add(item);
			}
		} catch (Exception e) {
			*err = Module1.ReturnException(sdyalog, e);
		}
		// The partial list gathered before an exception is dropped; null comes back only when err
		// is nonzero.
		return (*err == 0)
		? ((Array)a.ToArray())
		: null;
	}

	/// <summary>
	/// Returns the first child of top whose name matches exactly with a case-sensitive compare. If
	/// none does, a new empty element with that name is created and appended, so a lookup always
	/// returns a node and may change the document.
	/// </summary>
	internal static System.Xml.XmlNode GetSubNode(System.Xml.XmlDocument Doc, System.Xml.XmlNode top, string name) {
		int i;
		System.Xml.XmlNodeList nl;
		nl = top.ChildNodes;
		i = 0;
		if (0 < nl.Count) {
			do {
				if (0 == String.Compare(nl.Item(i).Name, name))
					break;
				++i;
			} while (i < nl.Count);
			if (i < nl.Count)
				return nl.Item(i);
		}
		System.Xml.XmlNode child = Doc.CreateElement(name);
		top.AppendChild(child);
		return child;
	}

	internal static System.Xml.XmlAttribute GetAttribute(System.Xml.XmlNode node, string name) {
		return node.Attributes[name];
	}

	/// <summary>
	/// Resolves configuration/name from the document root, creating either level when absent.
	/// </summary>
	internal static System.Xml.XmlNode GetConfigurationNode(System.Xml.XmlDocument Doc, string name) {
		System.Xml.XmlNode root = GetSubNode(Doc, Doc, "configuration");
		return GetSubNode(Doc, root, name);
	}

	/// <summary>
	/// For system.web the compilers list sits under an extra compilation element, giving
	/// configuration/system.web/compilation/compilers; any other root gives
	/// configuration/root/compilers.
	/// </summary>
	internal static System.Xml.XmlNode GetCompilersNode(System.Xml.XmlDocument Doc, string root) {
		System.Xml.XmlNode cn = GetConfigurationNode(Doc, root);
		if (0 == String.Compare(root, "system.web")) {
			cn = GetSubNode(Doc, cn, "compilation");
		}
		return GetSubNode(Doc, cn, "compilers");
	}

	/// <summary>
	/// Fills a compiler element with language, extension and type attributes and appends it to
	/// compilers. When an existing element is passed, appending attributes with the same names
	/// replaces the old ones, and AppendChild moves the element to the end of the list instead of
	/// adding a copy. Always returns 1.
	/// </summary>
	internal static int AddCompilerNode(System.Xml.XmlDocument Doc, System.Xml.XmlNode compilers, System.Xml.XmlNode compiler, string extension) {
		if (null == compiler)
			compiler = Doc.CreateElement("compiler");
		System.Xml.XmlAttribute m, n, o;
		System.Xml.XmlAttribute aa = Doc.CreateAttribute("language");
		aa.Value = "telsalin";
		compiler.Attributes.Append(aa);
		o = Doc.CreateAttribute("extension");
		o.Value = extension;
		compiler.Attributes.Append(o);
        m = Doc.CreateAttribute("type");
		m.Value = "Telsalin.Compiler.TelsalinCodeProvider,zendavia,Version=11.0.1.0,Culture=neutral,PublicKeyToken=eb5ebc232de94dcf";
		compiler.Attributes.Append(m);
		compilers.AppendChild(compiler);
		return 1;
	}

	/// <summary>
	/// Finds a compiler entry with language "telsalin" and the same extension. If there is none,
	/// node stays null and a new element is created.
	/// </summary>
	internal static int AddCompiler(System.Xml.XmlDocument Doc, string root, string ext) {
		int i;
		System.Xml.XmlNodeList nl;
		System.Xml.XmlNode node;
		System.Xml.XmlNode compilers = GetCompilersNode(Doc, root);
		nl = compilers.ChildNodes;
		node = null;
		i = 0;
		if (0 < nl.Count) {
            string j;
			// Children that are not compiler elements are skipped, and the search stops at the
			// first match, so when duplicates already exist only the first is rewritten.
			while (null == node) {
				if (0 == String.Compare(nl.Item(i).Name, "compiler")) {
					System.Xml.XmlAttribute m, e;
					string k;
					j = "language";
					m = nl.Item(i).Attributes[j];
					k = "extension";
					e = nl.Item(i).Attributes[k];
					if (0 == string.Compare(m.Value, "telsalin") && 0 == string.Compare(e.Value, ext))
						node = nl.Item(i);
				}
				++i;
				if (i >= nl.Count) break;
			}
		}
		// node is still null here when nothing matched, which makes AddCompilerNode create a fresh
		// element.
		AddCompilerNode(Doc, compilers, node, ext);
		return 1;
	}

	internal static int SetDebug(System.Xml.XmlDocument Doc) {
		System.Xml.XmlAttribute debug;
		// The parent of the compilers node is the compilation element, so debug is set on
		// compilation rather than on system.web itself; the walk creates that path if it is
		// missing.
		System.Xml.XmlNode system_web = GetCompilersNode(Doc, "system.web").ParentNode;
		string i = "debug";
		debug = system_web.Attributes[i];
		if (null == debug) {
			debug = Doc.CreateAttribute("debug");
			system_web.Attributes.Append(debug);
		}
		// An existing debug attribute is overwritten, so the result is "true" whatever value it
		// held before.
		debug.Value = "true";
		return 1;
	}

	internal static int SetProcessModelUser(System.Xml.XmlDocument Doc) {
		System.Xml.XmlAttribute pm;
		System.Xml.XmlNode processModel; string c;
		// Walks to configuration/system.web/processModel, creating any missing level, and sets its
		// userName attribute to "SYSTEM" whether or not one existed.
		System.Xml.XmlNode system_web = GetConfigurationNode(Doc, "system.web");
		processModel = GetSubNode(Doc, system_web, "processModel");
        c = "userName";
		pm = processModel.Attributes[c];
		if (null == pm) {
			pm = Doc.CreateAttribute("userName");
			processModel.Attributes.Append(pm);
		}
		pm.Value = "SYSTEM";
		return 1;
	}

	/// <summary>
	/// Loads the file, registers the .apl and .dws extensions under both system.web and
	/// system.codedom, and writes the result back over the same file. Nothing is saved if Load or
	/// an edit throws, since exceptions propagate to the caller.
	/// </summary>
	internal static int AddSupportToConfigFile(string file, int debug) {
		System.Xml.XmlDocument Doc = new System.Xml.XmlDocument();
		// With no resolver, external resources referenced by the document are not fetched during
		// Load.
		Doc.XmlResolver = null;
		Doc.Load(file);
		AddCompiler(Doc, "system.web", ".apl");
		AddCompiler(Doc, "system.web", ".dws");
		AddCompiler(Doc, "system.codedom", ".apl");
		AddCompiler(Doc, "system.codedom", ".dws");
		// Any nonzero debug also sets the debug flag and the processModel user.
		if (debug != 0) {
			SetDebug(Doc);
			SetProcessModelUser(Doc);
		}
        Doc.Save(file);
		return 1;
	}

	/// <summary>
	/// Hands the runtime's machine configuration file path to CopyString together with the caller's
	/// buffer and its length in chars.
	/// </summary>
	internal static unsafe int GetNetConfigFile(char* cp, int len) {
		return CopyString(System.Runtime.InteropServices.RuntimeEnvironment.SystemConfigurationFile, cp, len);
	}

	/// <summary>
	/// Looks in each directory under the install root whose name starts with v2 and keeps
	/// config/machine.config only when exactly one config directory and exactly one such file
	/// exist. The array grows by a copy per hit, so two matching versions give length 2, and none
	/// gives an empty array rather than null.
	/// </summary>
	internal static System.IO.FileInfo[] GetInstalledConfigFiles(int is64bit) {
		var found = new System.IO.FileInfo[0];
        System.IO.FileInfo[] v;
		foreach (System.IO.DirectoryInfo vdir in GetNetInstallDir(is64bit).GetDirectories("v2*")) {
            System.IO.DirectoryInfo[] config;
			config = vdir.GetDirectories("config");
			if (1 == config.Length) {
                System.IO.FileInfo[] machineConfigs = config[0].GetFiles("machine.config");
                if (machineConfigs.Length == 1) {
					// we've found one :-)
					v = new System.IO.FileInfo[found.Length + 1];
					found.CopyTo(v, 0);
					v[found.Length] = machineConfigs[0];
					found = v;
				}
			}
		}
		return found;
	}

	/// <summary>
	/// Every found file is updated with debug set to 1. The first exception stops the loop and
	/// returns 0, but files already saved keep their changes; 1 means every file was processed.
	/// </summary>
	internal static int _AddAPLSupport(int is64bit){
		try {
			System.IO.FileInfo[] configs = GetInstalledConfigFiles(is64bit);
			for(int i = 0; i < configs.Length; ++i){
				AddSupportToConfigFile(configs[i].FullName, 1);
				
			}
		} catch (Exception) {
			return 0;
		}
		return 1;
	}

	/// <summary>
	/// hInstall is not used; the two entry points differ only in the is64bit flag passed on, 0 here
	/// and 1 in AddAPLSupport64.
	/// </summary>
	internal static unsafe int AddAPLSupport(void* hInstall) {
		return _AddAPLSupport(0);
	}

	internal static unsafe int AddAPLSupport64(void* hInstall) {
		return _AddAPLSupport(1);
	}

	/// <summary>
	/// Returns 0 for null or any object that is not a Control. Reading Handle creates the window
	/// handle if the control has none yet.
	/// </summary>
	internal static long WinFormsGetControlHandle(object o) {
		var c = o as System.Windows.Forms.Control;
		if (c != null)
		{
			return c.Handle.ToInt64();
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// With ThrowException mode, unhandled exceptions on WinForms threads are raised rather than
	/// sent to the Application.ThreadException event.
	/// </summary>
	internal static void WinForms_Init() {
		System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.ThrowException);
	}

	internal static void MBox(string s) {
		System.Windows.Forms.MessageBox.Show(s);
	}

	/// <summary>
	/// Finds the type through _IsType, picks a constructor with FindMatch against args, coerces the
	/// arguments and invokes it. Two handles result: the return value holds a
	/// TelsalinControlContainer wrapping the object, and *pInner holds the object itself. *pInner
	/// is cleared first, so on an unknown type or any exception it stays null and the return is
	/// null.
	/// </summary>
	internal static unsafe tagGCHANDLE* _NetControlLoad(sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, LOCALP* args, tagGCHANDLE** pInner) {
		int match;
		object o = null;
		object[] parms = null;
		System.Reflection.ConstructorInfo[] c;
		tagGCHANDLE* result = null;
		Type t = _IsType(ac, name);
		*((tagGCHANDLE**)pInner) = null;
		if (t != null)
		{
			try
			{
				parms = null;
				c = null;
				match = -1;
				c = t.GetConstructors();
				match = Module1.FindMatch(sdyalog, c, args, /*immediate*/ 1);
				// When no constructor matches, o stays null, and the container and inner handle
				// are still created around that null.
				if (match >= 0)
				{
					parms = Module1.CoerceParameters(sdyalog, c[match], args);
					o = c[match].Invoke(parms);
				}
				var control_container = new TelsalinControlContainer(o as System.Windows.Forms.Control);
				var inner = Module1.SaveObject(o);
				result = Module1.SaveObject(control_container);
				*((tagGCHANDLE**)pInner) = inner;
			}
			catch (Exception ex)
			{
				// The inner exception goes to the engine, and the result stays null.
				Module1.ReturnException(sdyalog, Module1.GetInnerException(ex));
			}
		}
		return result;
	}

	internal static uint decf_iszero(BID_UINT128 x) {
		return (uint)bid128_isZero(x);
	}

	internal static uint decf_signbit(BID_UINT128 x) {
		return (uint)bid128_isSigned(x);
	}

	/// <summary>
	/// Zero is neither negative nor positive here: -0 has its sign bit set but gives 0, while
	/// decf_signbit gives 1 for it.
	/// </summary>
	internal static uint decf_isnegative(BID_UINT128 x){
		return ((bid128_isSigned(x) != 0) && bid128_isZero(x)==0) ? 1u : 0u;
	}

	internal static uint decf_ispositive(BID_UINT128 x){
		return ((bid128_isSigned(x) == 0) && bid128_isZero(x)==0) ? 1u : 0u;
	}

	internal static uint decf_isnan(BID_UINT128 x) {
		return (uint)bid128_isNaN(x);
	}

	internal static uint decf_isinf(BID_UINT128 x) {
		return (uint)bid128_isInf(x);
	}

	internal static uint decf_isfinite(BID_UINT128 x) {
		return (uint)bid128_isFinite(x);
	}
	
	/// <summary>
	/// Accepts modes 0 through 4 and stores them in the global _IDEC_glbround read by later decimal
	/// operations; any other value leaves the mode unchanged and returns -1.
	/// </summary>
	internal static int fe_dec_setround(int newmode) {
		if (newmode < 0 || newmode > 4) {
			return -1;
		}

		_IDEC_glbround = (uint)newmode;
		return 0;
	}

	internal static int fe_dec_getround() {
		return (int)_IDEC_glbround;
	}

    /// <summary>
    /// Masks the global flags with 13 and then clears all of them, so each call reports only what
    /// accrued since the previous call.
    /// </summary>
    internal static uint decf_accrued_exception()
    {
        uint eflags = _IDEC_glbflags & 13u;
        _IDEC_glbflags = 0u; // clear in our implementation.
        return eflags;
    }

	internal static int decf_to_int32(BID_UINT128 x) {
		return bid128_to_int32_xint(x);
	}

	internal static BID_UINT128 decf_from_int32(int x) {
		return bid128_from_int32(x);
	}

	internal static uint decf_to_uint32(BID_UINT128 x) {
		return (uint)bid128_to_uint32_xint(x);
	}

	internal static BID_UINT128 decf_from_uint32(uint x) {
		return bid128_from_uint32((int)x);
	}

	internal static long decf_to_int64(BID_UINT128 x) {
		return bid128_to_int64_xint(x);
	}

	internal static BID_UINT128 decf_from_int64(long x) {
		return bid128_from_int64(x);
	}

	internal static ulong decf_to_uint64(BID_UINT128 x) {
		return (ulong)bid128_to_uint64_xint(x);
	}

	internal static BID_UINT128 decf_from_uint64(ulong x) {
		return bid128_from_uint64((long)x);
	}

	internal static double decf_to_double(BID_UINT128 x) {
		return bid128_to_binary64(x);
	}

	internal static BID_UINT128 decf_add(BID_UINT128 a, BID_UINT128 b) {
		return bid128_add(a, b);
	}

	internal static BID_UINT128 decf_sub(BID_UINT128 a, BID_UINT128 b) {
		return bid128_sub(a, b);
	}

	internal static BID_UINT128 decf_mul(BID_UINT128 a, BID_UINT128 b) {
		return bid128_mul(a, b);
	}

	internal static BID_UINT128 decf_div(BID_UINT128 a, BID_UINT128 b) {
		return bid128_div(a, b);
	}

	internal static BID_UINT128 decf_negate(BID_UINT128 x) {
		return bid128_negate(x);
	}

	internal static uint decf_eq(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_equal(a, b);
	}

	internal static uint decf_eq_tolerant(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_equal_tolerant(a, b);
	}

	internal static uint decf_neq(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_not_equal(a, b);
	}

	internal static uint decf_gt(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_greater(a, b);
	}

	internal static uint decf_gte(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_greater_equal(a, b);
	}

	internal static uint decf_lt(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_less(a, b);
	}

	internal static uint decf_lte(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_less_equal(a, b);
	}

	internal static uint decf_lte_tolerant(BID_UINT128 a, BID_UINT128 b) {
		return (uint)bid128_quiet_less_equal_tolerant(a, b);
	}

	/// <summary>
	/// A negative nonzero input sets errno to 33 and still returns whatever bid128_sqrt yields; -0
	/// leaves errno alone because decf_isnegative excludes zero.
	/// </summary>
	internal static unsafe BID_UINT128 sqrtd128(BID_UINT128 x) {
		if (decf_isnegative(x)!=0) {
			*_errno() = 33; /* EDOM */
		}
		return bid128_sqrt(x);
	}

	internal static BID_UINT128 fmind128(BID_UINT128 a, BID_UINT128 b) {
		return bid128_minnum(a, b);
	}

	internal static BID_UINT128 fmaxd128(BID_UINT128 a, BID_UINT128 b) {
		return bid128_maxnum(a, b);
	}

	internal static BID_UINT128 fabsd128(BID_UINT128 x) {
		return bid128_abs(x);
	}

	internal static BID_UINT128 copysignd128(BID_UINT128 a, BID_UINT128 b) {
		return bid128_copySign(a, b);
	}

	internal static BID_UINT128 ceild128(BID_UINT128 x) {
		return bid128_round_integral_positive(x);
	}

	internal static BID_UINT128 floord128(BID_UINT128 x) {
		return bid128_round_integral_negative(x);
	}

	internal static BID_UINT128 rintd128(BID_UINT128 x) {
		return bid128_round_integral_exact(x);
	}

	internal static BID_UINT128 truncd128(BID_UINT128 x) {
		return bid128_round_integral_zero(x);
	}

    internal static BID_UINT128 roundd128(BID_UINT128 x)
    {
        return bid128_round_integral_nearest_away(x);
    }

    /// <summary>
    /// Example: x = -5, y = 3 gives a remainder of -5 - 3 × (-2) = 1, positive for a negative x, so
    /// 1 - 3 = -2 is returned. With x = 5, y = 3 the remainder is -1, giving -1 + 3 = 2.
    /// </summary>
    internal static BID_UINT128 fmodd128(BID_UINT128 x, BID_UINT128 y)
    {
        BID_UINT128 mymod = bid128_rem(x, y);

        // While remainder() is similar to fmod() with default rounding, they do not always provide the same result.
        // fmod() returns a number whose sign is that of the dividend.
        if ((bid128_isSigned(x) != 0) && (decf_ispositive(mymod) != 0))
        {
            return bid128_sub(mymod, bid128_abs(y));
        }
        else if ((bid128_isSigned(x) == 0) && (decf_isnegative(mymod) != 0))
        {
            return bid128_add(mymod, bid128_abs(y));
        }
        // Otherwise the results are the same
        return mymod;
    }

    internal static BID_UINT128 quantized128(BID_UINT128 x, BID_UINT128 y)
    {
        return bid128_quantize(x, y);
    }

    internal static int ilogbd128(BID_UINT128 x)
    {
        return bid128_ilogb(x);
    }

    internal static BID_UINT128 scalbnd128(BID_UINT128 x, int n)
    {
        return bid128_scalbn(x, n);
    }

    /// <summary>
    /// Re-expresses x with the quantum 10^(ilogb(x) - 33), so equal values come back with the same
    /// exponent. Example: x = 1.5 has ilogb 0, so it is quantized to 10^-33. Zero skips this and
    /// returns DecfZero.
    /// </summary>
    internal static BID_UINT128 decf_canonise(BID_UINT128 x)
    {
        if (bid128_isZero(x) != 0)
            return DecfZero;
        int nx = bid128_ilogb(x) - 33;
        BID_UINT128 qx = bid128_scalbn(DecfOne, nx);
        return bid128_quantize(x, qx);
    }

    /// <summary>
    /// Starts like decf_canonise, but while quantizing does not reproduce x, the quantum is made
    /// ten times coarser and tried again; the first quantized value that compares equal to x is
    /// returned. Zero is not special-cased here.
    /// </summary>
    internal static BID_UINT128 decf_canonise_safe(BID_UINT128 x)
    {
        int nx = bid128_ilogb(x) - 33;
        BID_UINT128 qx = bid128_scalbn(DecfOne, nx), rx = bid128_quantize(x, qx);
        if (bid128_quiet_equal(x, rx) == 0) do
            {
                ++nx;
                qx = bid128_scalbn(DecfOne, nx);
                rx = bid128_quantize(x, qx);
            } while (bid128_quiet_equal(x, rx) == 0);
        return rx;
    }

    /// <summary>
    /// True only when x has no fractional part and lies within DecfInt32Min to DecfInt32Max, and
    /// only then is *p written. Example: 3.0 writes 3 and returns true, while 3.5 truncates to 3,
    /// fails the equality test and leaves *p untouched.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool decf_is_int32(BID_UINT128 x, int* p)
    {
        BID_UINT128 y = bid128_round_integral_zero(x);
        if (bid128_quiet_equal(x, y) != 0 && bid128_quiet_greater_equal(x, DecfInt32Min) != 0 && bid128_quiet_less_equal(x, DecfInt32Max) != 0)
        {
            BID_UINT128 z = x;
            *p = bid128_to_int32_xint(z);
            return true;
        }
        return false;
    }

    /*
	 * Returns whether the big integer 'left' is less than or equal to 'right'. 
	 */
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool BignumLessEqual(double_conversion.Bignum* left, double_conversion.Bignum* right)
    {
        return Module1.BignumCompare(left, right) <= 0;
    }

    internal static unsafe void BignumClamp(double_conversion.Bignum* this_ptr, int size)
    {
        // size is the count of bigits in use; leading zero bigits are dropped from it.
        this_ptr->used_digits_ = size;
        BignumClampUsed(this_ptr);
    }

    /// <summary>
    /// c must be a hex digit; anything outside '0' to '9' and 'a' to 'f' is read as an uppercase
    /// letter, so 'F' gives 15.
    /// </summary>
    internal static int HexCharValue(byte c)
    {
        if ('0' <= c && c <= '9') return c - '0';
        else if ('a' <= c && c <= 'f') return 10 + c - 'a';
        else return 10 + c - 'A';
    }
    /// <summary>
    /// Expects 0 to 15 and emits uppercase letters: 11 gives 'B'.
    /// </summary>
    internal static byte HexCharOfValue(int value)
    {
        if (value < 10) return (byte)(value + '0');
        else return (byte)(value - 10 + 'A');
    }
    /// <summary>
    /// Offsets by element index from start_, so the caller keeps index within the vector.
    /// </summary>
    internal static unsafe uint* RawBigit(double_conversion.Vector* v, int index)
    {
        return ((uint*)(v->start_)) + index;
    }
    internal static unsafe byte* RawDigit(double_conversion.StringBuilder* v, int index)
    {
        return ((byte*)(v->buffer_start_)) + index;
    }
    internal static int Max(int a, int b)
    {
        return a >= b ? a : b;
    }
    /// <summary>
    /// Counts the 4-bit groups needed to write the number: 0 gives 0, 0x1A3 gives 3 and 0xFFFFFFFF
    /// gives 8.
    /// </summary>
    internal static int HexDigitsIn(uint number)
    {
        int count = 0;
        if (number != 0) do
            {
                number >>= 4;
                ++count;
            } while (number != 0);
        return count;
    }
    internal static int Min(int a, int b)
    {
        return a <= b ? a : b;
    }
    /// <summary>
    /// Multiplies the bignum in place by 10.
    /// </summary>
    internal static unsafe void BignumTimes10(double_conversion.Bignum* this_ptr)
    {
        BignumMultiplyByUInt32(this_ptr, 10u);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool BignumEquals(double_conversion.Bignum* left, double_conversion.Bignum* right)
    {
        return Module1.BignumCompare(left, right) == 0;
    }
}
