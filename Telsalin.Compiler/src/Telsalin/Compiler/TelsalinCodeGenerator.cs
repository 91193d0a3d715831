using System;
using TelsalinNet;
using System.Configuration;

using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Telsalin.Compiler
{

	public class TelsalinCodeGenerator :  CodeCompiler  {

		private int UsingInitted;

		// file(line[,column]): error CODE: text; the file may hold parentheses, the text colons.
		private static Regex outputReg = new Regex(@"^(.*)\((\d+)(?:,\d+)?\): error ([^:\s]*):(.*)$");

		private bool Is64Bit()
		{
			string clrLocation = typeof(int).Assembly.CodeBase;

			if(-1 == clrLocation.IndexOf("/Framework64/")) return false;
			else return true;
		}

		private uint CompilerVersion;

		private bool EmitPragmas;

		private uint GetCompilerVersion()
		{
			string path = System.Environment.GetEnvironmentVariable("PATH");

			string[] dirs = path.Split(new char[1]{';'});

			foreach(string dir in dirs) {
				string ffile = dir + "\\" + CompilerName;
				if(File.Exists(ffile))
				{
					try{
						FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(ffile);
						return (uint)((fileVersionInfo.ProductMajorPart<<16)+fileVersionInfo.ProductMinorPart);
					}catch(Exception)
					{
						continue;
					}
				};
			}
			return 0;
		}


		private int InCondition = 0;

		public TelsalinCodeGenerator() {
			CompilerVersion = GetCompilerVersion();
			string keyValue;
			keyValue = ConfigurationManager.AppSettings["TelsalinCompilerEmitPragmas"];
			EmitPragmas = true;
			if(!string.IsNullOrEmpty(keyValue)) EmitPragmas = bool.Parse(keyValue);
		}

		private int InsertedLineCount = 0;

		private static bool IsWorkspace(string file)
		{
			file = file.ToUpper();
			return file.EndsWith(".DWS");
		}


		protected override CompilerResults FromDom(CompilerParameters p,CodeCompileUnit e) {
			if(e is CodeSnippetCompileUnit) {
				CodeSnippetCompileUnit f = (CodeSnippetCompileUnit)e;
				if(null != f.LinePragma && IsWorkspace(f.LinePragma.FileName)) return FromFile(p,f.LinePragma.FileName);
			}

			return base.FromDom(p,e);
		}

		protected override CompilerResults FromDomBatch(CompilerParameters p,CodeCompileUnit[] e) {			
			return base.FromDomBatch(p,e);
		}

		// This is the quote snippet string used by the APL code generator.
		protected string QuoteSnippetStringAPLStyle(string value) {

			char[] cvalue = value.ToCharArray();

			StringBuilder b = new StringBuilder(value.Length+5);
			int nonAplStreakLen = 0;		// That is, > 0 if we have just encountered a non-APL character.
			int consecNonAPL = 0;
			int numChars = cvalue.Length;
			if(numChars == 0) {
				b.Append(AV.U(AV.KBD_SQUOTE));
				b.Append(AV.U(AV.KBD_SQUOTE));
			} else if (numChars == 1) {
				b.Append(AV.U(AV.KBD_R_LEFT_SQ_BRACKET));
				b.Append(AV.U(AV.KBD_COMMA));
			}
			for(int i = 0;i<numChars;i++) {
				switch(cvalue[i]) {
				case '\r':
					if(0 != (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
						b.Append(",");
					}
					else if(0 != nonAplStreakLen) b.Append(",");
					b.Append(AV.Indexed(AV.CR,true));
					nonAplStreakLen = 1;
					break;
				case '\t':
					if(0 != (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
						b.Append(",");
					}
					else if(0 != nonAplStreakLen) b.Append(",");
					b.Append(AV.Indexed(AV.TAB,true));
					nonAplStreakLen = 1;
					break;
				case '\0':
					if(0 != (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
						b.Append(",");
					}
					else if(0 != nonAplStreakLen) b.Append(",");
					b.Append(AV.Indexed(AV.NUL,true));
					nonAplStreakLen = 1;
					break;
				case '\n':
					if(0 != (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
						b.Append(",");
					}
					else if(0 != nonAplStreakLen) b.Append(",");
					b.Append(AV.Indexed(AV.LF,true));
					nonAplStreakLen = 1;
					break;
				case '\"':
					if(0 != nonAplStreakLen) b.Append(",");
					if(0 == (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
					}
					b.Append("\"");
					nonAplStreakLen = 0;
					break;
				case '\'':
					if(0 != nonAplStreakLen) b.Append(",");
					if(0 == (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
					}
					b.Append("''");
					nonAplStreakLen = 0;
					break;
				case '\\':
					if(0 != nonAplStreakLen) b.Append(",");
					if(0 == (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
					}
					b.Append(@"\");
					nonAplStreakLen = 0;
					break;
				default:
					if(0 != nonAplStreakLen) b.Append(",");
					if(0 == (consecNonAPL%2))
					{
						b.Append(AV.U(AV.KBD_SQUOTE));
						consecNonAPL++;
					}
					b.Append(cvalue[i]);
					nonAplStreakLen = 0;
					break;
				}
			}
			if(0 != (consecNonAPL%2))
			{
				b.Append(AV.U(AV.KBD_SQUOTE));
				consecNonAPL++;
			}

			if(numChars == 1) b.Append(AV.U(AV.KBD_R_RIGHT_SQ_BRACKET)); // Fatal error: SYNTAX ERROR can occur if this test isn't performed.

			return b.ToString();
		}

		private string GenerateFileNames(string[] FileNames) {
			string retval = "";
			foreach(string name in FileNames) {
				retval += "\"";
				retval += name;
				retval += "\" ";
			}
			return retval;
		}

		private string QuoteSnippetStringVerbatimStyle(string value,bool escapeUnicode) {		
			char[] cvalue = value.ToCharArray();
			StringBuilder b = new StringBuilder(value.Length+5);

			b.Append("@\"");

			for(int i = 0; i < cvalue.Length; i++) {
				if(cvalue[i] == '"') b.Append("\"\"");
				else b.Append(cvalue[i]);
			}
			b.Append("\"");
			return b.ToString();
		}


		private string GetCompilerFullPath() {
			string compilerLocation = System.Configuration.ConfigurationManager.AppSettings["TelsalinBinDirectory"];

			if(null != compilerLocation) return Path.Combine(compilerLocation, CompilerName);

			compilerLocation = System.Configuration.ConfigurationManager.AppSettings["TelsalinCompilerFullPath"];

			if(null != compilerLocation)
			{
				return compilerLocation;
			}
			else
			{
				return CompilerName;
			}
		}

		protected override string QuoteSnippetString(string value) {
			return QuoteSnippetStringAPLStyle(value);
		}

		internal void Compile(
			System.CodeDom.Compiler.CompilerParameters options,
			System.CodeDom.Compiler.CompilerResults results, 
			string arguments, ref string outputFile, ref int nativeReturnValue)
		{
			outputFile = options.TempFiles.AddExtension("out");
	

			string compilerLocation = GetCompilerFullPath();

			arguments += " /nomessages"; // Get only relevant messages from the APL compiler.

			arguments += " ";
			arguments += options.CompilerOptions;
			arguments += " ";


			arguments += " ";
			arguments += System.Configuration.ConfigurationManager.AppSettings["TelsalinCompilerOptions"];
			arguments += " ";


			arguments += " ";

			if(!options.IncludeDebugInformation)
			{
				arguments += " /runtime";
			}

			arguments += options.GenerateExecutable ? " /t:exe" : " /t:library";
			arguments += " /o:";
			arguments += "\"";
			arguments += options.OutputAssembly;
			arguments += "\" ";

			arguments += " /e:";
			arguments += "\"";
			arguments += outputFile;
			arguments += "\" ";


			if(null != options.Win32Resource) {				
				arguments += " /res:";
				arguments += "\"";				
				arguments += options.Win32Resource;
				arguments += "\" ";
			}

			foreach(string import in options.ReferencedAssemblies) {
				arguments += " /r:";
				arguments += "\"";
				arguments += import;
				arguments += "\"";
			}

			// The compiler starts with its file name and arguments apart (a relative path in the
			// settings is the application's); what it prints is added to the output file, as a
			// captured run would leave it.
			if(!Path.IsPathRooted(compilerLocation) && compilerLocation.IndexOfAny(new char[] { '/', '\\' }) >= 0)
				compilerLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, compilerLocation);
			ProcessStartInfo start = new ProcessStartInfo(compilerLocation, arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using(Process compiler = Process.Start(start)) {
				string printed = compiler.StandardOutput.ReadToEnd();
				compiler.WaitForExit();
				File.AppendAllText(outputFile, printed);
				nativeReturnValue = compiler.ExitCode;
			}
		}

		protected override CompilerResults FromFileBatch(CompilerParameters options,string[] fileNames) {
			string tempFile = null;
			int nativeReturnValue = 0;

			CompilerResults results = new CompilerResults(options.TempFiles);

			if(options.OutputAssembly == null || options.OutputAssembly.Length == 0) {				
				options.OutputAssembly = results.TempFiles.AddExtension("dll", !(options.GenerateInMemory));
			}
			results.TempFiles.AddExtension("pdb");

			{
 				string filename = GenerateFileNames(fileNames);

				Compile(options, results, filename, ref tempFile, ref nativeReturnValue);
				results.NativeCompilerReturnValue = nativeReturnValue;
				{
				using FileStream fileStream = new FileStream (tempFile, FileMode.Open, FileAccess.Read);
				if(fileStream.Length > 0)
				{
					StreamReader errreader  = new StreamReader(fileStream);
					string line;
					while((line=errreader.ReadLine()) != null) {
						results.Output.Add(line);
						Match match = outputReg.Match(line);
						if(match.Success) {
							CompilerError error = new CompilerError();

							error.Column = 0;
							error.IsWarning = false;
							error.FileName = match.Groups[1].Value;
							error.Line = Convert.ToInt32(match.Groups[2].Value);
							error.ErrorNumber = match.Groups[3].Value;
							error.ErrorText = match.Groups[4].Value;
							results.Errors.Add(error);
						}
					}
				}
				}
			}

		if (!(results.Errors.HasErrors || !options.GenerateInMemory)) {
				FileStream fileStream = new FileStream (options.OutputAssembly, FileMode.Open, FileAccess.Read, FileShare.Read);
				try {
					int count = (int) fileStream.Length;
					byte[] bytes = new byte[count];
					fileStream.Read(bytes, 0, count);
					results.CompiledAssembly  = Assembly.Load(bytes);
				}finally{
					fileStream.Close();
				}
		}
		else
		{
			results.PathToAssembly = options.OutputAssembly;
		}

			return  results; 
		}
		
		protected override string CmdArgsFromParameters(CompilerParameters options) {
			StringBuilder args = new StringBuilder(128);
			
			if (options.GenerateExecutable) {
				args.Append("/t:exe ");
				if( options.MainClass != null && options.MainClass.Length > 0 ) {
					args.Append("/main:");
					args.Append(options.MainClass);
					args.Append(" ");
				}
			} else {
				args.Append("/t:library ");
			}

			foreach( string import in options.ReferencedAssemblies) {
				args.Append("/R:");
				args.Append("\"");
				args.Append(import);
				args.Append("\"");
				args.Append(" ");
			}

			args.Append("/out:");
			args.Append("\"");
			args.Append(options.OutputAssembly);
			args.Append("\"");
			args.Append(" ");

			if( options.IncludeDebugInformation ) {
				args.Append("/D:DEBUG ");
				args.Append("/debug+ ");
			} else {
				args.Append("/debug- ");
			}

			return args.ToString();
		}

		protected override void OutputType(CodeTypeReference typeRef) {
			Output.Write(typeRef.BaseType);
		}


		protected virtual void OutputAPLExpressionList(CodeExpressionCollection ex) {
			foreach(CodeExpression expression in ex) {
				if( expression != null ) Output.Write(expression);
				else  OutputNullObject() ;
			}
			Output.Write(" ");
		}

		protected override void GenerateArrayCreateExpression(CodeArrayCreateExpression e) {
			CodeExpressionCollection init = e.Initializers;

			Output.Write(e.Size);

			AV.Write(Output,AV.KBD_RHO);
			AV.Write(Output,AV.KBD_ZERO);
			if ( init.Count > 0 ) {
				AV.Write(Output,AV.KBD_LEFT_ARROW);

				OutputExpressionList(init, true);
			}
		}

		protected override void GenerateBaseReferenceExpression(CodeBaseReferenceExpression e) {
			
			AV.Write(Output,AV.KBD_QUAD);

			Output.Write("BASE");
		}

		protected override void GenerateCastExpression(CodeCastExpression e) {
			
			if (!(
				e.TargetType.BaseType == "System.Int32" ||
				e.TargetType.BaseType == "System.Double" ||
				e.TargetType.BaseType == "System.Single" ||
				e.TargetType.BaseType == "System.Boolean" ||
				e.TargetType.BaseType == "System.Int16" ||
				e.TargetType.BaseType == "System.Int8"
				))
			{
				AV.Write(Output,AV.KBD_R_LEFT_SQ_BRACKET);
				OutputType(e.TargetType);
				AV.Write(Output," ");
				AV.Write(Output,AV.KBD_QUAD);
				AV.Write(Output,"DR ");
				GenerateExpression(e.Expression);
				AV.Write(Output,AV.KBD_R_RIGHT_SQ_BRACKET);
			} else GenerateExpression(e.Expression);
		}

		protected override void GenerateDelegateCreateExpression(CodeDelegateCreateExpression e) {
			AV.Write(Output,AV.KBD_QUAD);
			Output.Write("OR ");
			AV.Write(Output,AV.KBD_SQUOTE);
			Output.Write(e.MethodName);
			AV.Write(Output,AV.KBD_SQUOTE);
		}

		protected override void GenerateFieldReferenceExpression(CodeFieldReferenceExpression e) {
			if ( e.TargetObject != null) {
				if(!(e.TargetObject is CodeThisReferenceExpression)) {
					GenerateExpression(e.TargetObject);
					Output.Write(".");
				}
			}
			Output.Write(e.FieldName);
		}

		protected override void GenerateArrayIndexerExpression(CodeArrayIndexerExpression e) {
			GenerateExpression(e.TargetObject);
			Output.Write("[");
			for(int i = 0; i < e.Indices.Count; i++) {
				AV.Write(Output,AV.KBD_QUAD);
				Output.Write("IO+");
				GenerateExpression(e.Indices[i]);
				if(i != e.Indices.Count - 1) AV.Write(Output,AV.KBD_SEMI);
			}
			Output.Write("]");
		}

		protected override void GenerateIndexerExpression(CodeIndexerExpression e) {
			GenerateExpression(e.TargetObject);
			Output.Write(".({3=");
			AV.Write(Output,AV.KBD_QUAD);
			Output.Write("WX:Item[");
			AV.Write(Output,AV.KBD_COLON);
			Output.Write("] ");
			AV.Write(Output,AV.KBD_DOWNSTILE);
			Output.Write(" Item ");
			AV.Write(Output,AV.KBD_COLON);
			Output.Write("}");
			GenerateExpression(e.Indices[0]);
			Output.Write(")");
		}

		protected override void OutputExpressionList(CodeExpressionCollection expressions, bool fNewlineBetweenItems) {
			IEnumerator en2 = expressions.GetEnumerator();
			while (en2.MoveNext()) {
				Output.Write("(");
				GenerateExpression((CodeExpression)en2.Current);
				Output.Write(")");
			}
		}

		protected override void GenerateSnippetExpression(CodeSnippetExpression e) {
			InsertedLineCount += 1 + CountLines(e.Value);
			Output.Write(e.Value);
		}

		private void OutputNullObject() {
			AV.Write(Output,AV.KBD_QUAD);
			Output.Write("NULL ");
		}


		protected override void GenerateMethodInvokeExpression(CodeMethodInvokeExpression e) {
			this.GenerateExpression(e.Method);
				if("AddWrappedFileDependencies" == e.Method.MethodName || "GetWrappedFileDependencies" == e.Method.MethodName)
				{
					AV.Write(Output," ByRef.ToStringVector ");
					AV.Write(Output,AV.KBD_APOSTROPHE);
				}
				if(1 == e.Parameters.Count)
				{
					CodeExpression expr;
					expr = e.Parameters[0];
					if(expr.GetType() == typeof(CodePrimitiveExpression))
					{
						object val = ((CodePrimitiveExpression)expr).Value;
						if(val != null && val.GetType() == typeof(string))
						{
							AV.Write(Output,AV.KBD_APOSTROPHE);
							Output.Write(QuoteSnippetString((string) val));
							return;
						}
					}
				}
				OutputExpressionList(e.Parameters);
		}

		protected override void GenerateDelegateInvokeExpression(CodeDelegateInvokeExpression e) {
			if ( e.TargetObject != null) {
				GenerateExpression(e.TargetObject);
			}
			Output.Write("(");
			OutputExpressionList(e.Parameters);
			Output.Write(")");
		}

		protected override void GenerateObjectCreateExpression(CodeObjectCreateExpression e) {
 				Output.Write("(");
				AV.Write(Output,AV.KBD_QUAD);
				Output.Write("new ");
				Output.Write(e.CreateType.BaseType);
				if(e.Parameters != null && 0 != e.Parameters.Count) {
					Output.Write("(");
					if(1 == e.Parameters.Count) {
						CodeExpression expr;
						expr = e.Parameters[0];
						if(expr.GetType() == typeof(CodePrimitiveExpression))
						{
							object val = ((CodePrimitiveExpression)expr).Value;
							if(val != null && val.GetType() == typeof(string)) AV.Write(Output,AV.KBD_APOSTROPHE);
						}
					}
					OutputExpressionList(e.Parameters);
					Output.Write(")");
				}
				Output.Write(")");
		}

		protected string GetNullToken() {
			StringBuilder sb = new StringBuilder();
			sb.Append(AV.U(AV.KBD_QUAD));
			sb.Append(AV.U(AV.KBD_N));
			sb.Append(AV.U(AV.KBD_U));
			sb.Append(AV.U(AV.KBD_L));
			sb.Append(AV.U(AV.KBD_L));
			return sb.ToString();
		}

		protected override string NullToken {
			get { return GetNullToken(); }
		}

		protected override void GenerateThisReferenceExpression(CodeThisReferenceExpression e) {
			
			AV.Write(Output,AV.KBD_QUAD);

			AV.Write(Output,"THIS");
		}

		protected override void GenerateIterationStatement(CodeIterationStatement e) {
			GenerateStatement(e.InitStatement);
			Output.WriteLine("");
			Output.Write(":While ");
			GenerateExpression(e.TestExpression);
			Output.WriteLine("");
			GenerateCodeStatements(e.Statements);

			GenerateStatement(e.IncrementStatement);

			Output.WriteLine(":EndWhile");
		}

		protected override void GenerateThrowExceptionStatement(CodeThrowExceptionStatement e) {
			Output.Write("throw ");
			GenerateExpression(e.ToThrow);
		}

		protected override void GenerateComment(CodeComment e) {
			AV.Write(Output,AV.KBD_LAMP);
			AV.Write(Output," ");
			Output.WriteLine(e.Text);
		}

		protected override void GenerateMethodReturnStatement(CodeMethodReturnStatement e) {
			if(null == e.Expression) {
				Output.WriteLine(":Return");
				return;
			}
			AV.Write(Output,"r");
			AV.Write(Output,AV.KBD_LEFT_ARROW);
			GenerateExpression(e.Expression);
		}

		protected override void GenerateConditionStatement(CodeConditionStatement e) {
			InCondition = 1;
			Output.Write(":If ");
			GenerateExpression(e.Condition);
			OutputCommentLine("1");
			Indent++;
			GenerateCodeStatements(e.TrueStatements);
			Indent--;
			CodeStatementCollection falseStatements = e.FalseStatements;
			if (falseStatements.Count > 0) {
				Output.WriteLine(":Else");
				Indent++;
				GenerateCodeStatements(e.FalseStatements);
				Indent--;
			}
			Output.WriteLine(":EndIf");
			InCondition = 0;
		}

		protected override void GenerateTryCatchFinallyStatement(CodeTryCatchFinallyStatement e) {
		}

		protected override void GenerateAssignStatement(CodeAssignStatement e) {
			GenerateExpression(e.Left);
			AV.Write(Output,AV.KBD_LEFT_ARROW);
			if(e.Left is CodeArrayIndexerExpression) AV.Write(Output,AV.KBD_APOSTROPHE);
			GenerateExpression(e.Right);
		}

		private static int CountLines(string s) {
			char[] cs = s.ToCharArray();
			int count = 0;
			foreach(char c in cs) {
				if(c == '\n') count++;
			}
			return count;
		}

		protected override void GenerateSnippetCompileUnit(CodeSnippetCompileUnit e) {

			GenerateLinePragmaStart(e.LinePragma);
			InsertedLineCount += 1 + CountLines(e.Value);
			Output.WriteLine(e.Value);
			GenerateLinePragmaEnd(e.LinePragma);

		}


		protected override void GenerateSnippetStatement(CodeSnippetStatement e) {
			InsertedLineCount += 1 + CountLines(e.Value);
			Output.WriteLine(e.Value);
		}

		protected override void GenerateVariableDeclarationStatement(CodeVariableDeclarationStatement e) {
			if( 0 == InCondition)
			{
				AV.Write(Output,AV.KBD_SEMI);
				OutputTypeNamePair(e.Type, e.Name);
				if (e.InitExpression != null) {
					AV.Write(Output,AV.KBD_LEFT_ARROW);
					GenerateExpression(e.InitExpression);
					OutputCommentLine("3");
				}
			} else
			{
				if (e.InitExpression != null) {
					AV.Write(Output,e.Name);
					AV.Write(Output,AV.KBD_LEFT_ARROW);
					GenerateExpression(e.InitExpression);
					OutputCommentLine("4");
				}
			}
		}

		protected override void GenerateLinePragmaStart(CodeLinePragma e) {
			if(EmitPragmas && null != e)
			{
				AV.Write(Output,AV.KBD_LAMP);
				Output.Write(":Pragma Line ");
				Output.Write(e.LineNumber);
				Output.Write(" ");
				AV.Write(Output,AV.KBD_QUOTE);
				Output.Write(e.FileName);
				AV.Write(Output,AV.KBD_QUOTE);
				Output.WriteLine("");
			}
		}

		protected override void GenerateLinePragmaEnd(CodeLinePragma e) {
			if(EmitPragmas && null != e)
			{
				OutputCommentLine("5");
				AV.Write(Output,AV.KBD_LAMP);
				Output.Write(":Pragma Line End ");
				Output.Write(e.LineNumber);
				Output.Write(" (");
				Output.Write(InsertedLineCount);
				Output.Write(" inserted)");
				Output.Write(" ");
				AV.Write(Output,AV.KBD_QUOTE);
				Output.Write(e.FileName);
				AV.WriteLine(Output,AV.KBD_QUOTE);
				InsertedLineCount = 0;
			}
		}

		private void OutputScopeString(MemberAttributes attrs) {
			switch (attrs & MemberAttributes.ScopeMask) {
			case MemberAttributes.Abstract:
				AV.Write(Output,"abstract ");
				break;
			case MemberAttributes.Static:
				AV.Write(Output,"static ");
				break;
			case MemberAttributes.Override:
				AV.Write(Output,"override ");
				break;
			case MemberAttributes.Private:
				AV.Write(Output,"private ");
				break;
			default:
				AV.Write(Output,"overridable ");
				break;
			}
		}

		protected override void OutputMemberScopeModifier(MemberAttributes attrs) {
			AV.Write(Output,":Scope ");
			OutputScopeString(attrs);
			OutputCommentLine("6");
		}

		private void OutputAccessString(MemberAttributes attrs) {
			switch (attrs & MemberAttributes.AccessMask) {
			case MemberAttributes.Assembly:
				AV.Write(Output,"internal ");
				break;
			case MemberAttributes.FamilyAndAssembly:
				AV.Write(Output,"internal ");
				break;
			case MemberAttributes.Family:
				AV.Write(Output,"public ");
				break;
			case MemberAttributes.FamilyOrAssembly:
				AV.Write(Output,"public ");
				break;
			case MemberAttributes.Private:
				AV.Write(Output,"private ");
				break;
			case MemberAttributes.Public:
				AV.Write(Output,"public ");
				break;
			}
			switch (attrs & MemberAttributes.ScopeMask) {
			case MemberAttributes.Abstract:
				AV.Write(Output,"abstract ");
				break;
			case MemberAttributes.Final:
				AV.Write(Output,"final ");
				break;
			case MemberAttributes.Static:
				AV.Write(Output,"shared ");
				break;
			case MemberAttributes.Override:
				AV.Write(Output,"override ");
				break;
			case MemberAttributes.Private:
				AV.Write(Output,"private ");
				break;
			default:
				AV.Write(Output,"overridable ");
				break;
			}
		}

		protected override void OutputMemberAccessModifier(MemberAttributes attrs) {
			AV.Write(Output,":Access ");
			OutputAccessString(attrs);
			OutputBlankLine();
		}

		private bool IsNumericType(string type)
		{
			Type a = System.Type.GetType(type);
			return
			a != null && (a == typeof(short) || a == typeof(int) || a == typeof(long) || a == typeof(double) || a == typeof(bool) || a == typeof(byte) || a == typeof(sbyte));
		}

		protected override void GenerateField(CodeMemberField e) {

			if (this.IsCurrentDelegate || this.IsCurrentInterface) {
				// Interfaces and delegates don't use fields, so ignore this request.
				return;
			}
			if (this.IsCurrentEnum) {
				Output.Write(e.Name);
				if (e.InitExpression != null) {
					AV.Write(Output,AV.KBD_LEFT_ARROW);
					GenerateExpression(e.InitExpression);
					OutputCommentLine("8");
				}
				Output.WriteLine(",");
			} else {

			OutputAttributeDeclarations(e.CustomAttributes);
			AV.Write(Output,":Field ");
			OutputAccessString(e.Attributes);
			AV.Write(Output," ");
			AV.Write(Output,e.Type.BaseType);
			AV.Write(Output," ");
			AV.Write(Output,e.Name);
			if(null == e.InitExpression)
			{
				// We need to insert an initial value since an empty
				// variable doesn't work very well.
				if(IsNumericType(e.Type.BaseType))
				{
					AV.Write(Output,AV.KBD_LEFT_ARROW);
					AV.Write(Output,AV.KBD_ZERO);
				}
			}
			else
			{
				AV.Write(Output,AV.KBD_LEFT_ARROW);
				GenerateExpression(e.InitExpression);
			}
			}
		}

		protected override void GenerateSnippetMember(CodeSnippetTypeMember e) {
			InsertedLineCount += -1 + CountLines(e.Text);
			Output.Write(e.Text);
		}

		private void OutputLamp() {
			AV.Write(Output,AV.KBD_LAMP);
		}

		private void OutputCommentLine(string text) {
			OutputLamp();
			Output.WriteLine(text);
		}

		private void OutputBlankLine() {
			Output.WriteLine();
		}

		private void OutputComment(string text) {
			OutputLamp();
			Output.Write(text);
		}

		protected override void OutputAttributeDeclarations(CodeAttributeDeclarationCollection ca) {
		}

		private void AutoGeneratedComment() {
			OutputBlankLine();
			OutputLamp();
			Output.WriteLine(" Automatically generated function. Do not modify.");
		}

		private void SetIOML()
		{
		}

		private void OutputSignature(string Name,CodeTypeReference ReturnType,CodeParameterDeclarationExpressionCollection args)
		{
			AV.Write(Output,":Signature ");
			if(null != ReturnType && ReturnType.BaseType != "System.Void")
			{
				Output.Write(ReturnType.BaseType);
				AV.Write(Output,AV.KBD_LEFT_ARROW);
			}
			Output.Write(Name);
			Output.Write(" ");
			if(0 != args.Count)
			{
				bool first = true;
				foreach(CodeParameterDeclarationExpression arg in args)
				{
				 if(!first) AV.Write(Output,",");
				 first = false;
				 AV.Write(Output,arg.Type.BaseType);
				 AV.Write(Output," ");
				 AV.Write(Output,arg.Name);
				}
			}
			OutputBlankLine();
		}

		private void GenerateFnHeader(string Name, CodeStatementCollection lines,CodeParameterDeclarationExpressionCollection args,MemberAttributes attrs,CodeTypeReference ReturnType) {
			// Local variable declarations
			if(0 != args.Count)
			{
				Output.Write(" args");
			}
			AV.Write(Output,AV.KBD_SEMI);
			AV.Write(Output,AV.KBD_QUAD);
			Output.Write("IO");
			AV.Write(Output,AV.KBD_SEMI);
			AV.Write(Output,AV.KBD_QUAD);
			Output.Write("ML");
			foreach(CodeStatement st in lines) {
				if(st is CodeVariableDeclarationStatement) {
					CodeVariableDeclarationStatement d = (CodeVariableDeclarationStatement)st;
					AV.Write(Output,AV.KBD_SEMI);
					AV.Write(Output,d.Name);
				}
			}
			foreach(CodeParameterDeclarationExpression arg in args)
			{
				AV.Write(Output,AV.KBD_SEMI);
				AV.Write(Output,arg.Name);
			}

			AutoGeneratedComment();
			OutputBlankLine();


			
			OutputSignature(Name,ReturnType,args);
			OutputMemberAccessModifier(attrs);
		}

		private void GenerateCodeStatements(CodeStatementCollection lines) {

			foreach(CodeStatement cd in lines) {
				if(cd is CodeVariableDeclarationStatement) {
					CodeVariableDeclarationStatement d = (CodeVariableDeclarationStatement)cd;
					if(null != d.InitExpression)
					{
						Output.Write(d.Name);
						AV.Write(Output,AV.KBD_LEFT_ARROW);
						GenerateExpression(d.InitExpression);
						OutputBlankLine();
					}
				} else {
					GenerateStatement(cd);
					OutputBlankLine();
				}
			}
		}

		private void GenerateAPLParameters(CodeParameterDeclarationExpressionCollection args)
		{
			Output.WriteLine();
			SetIOML();
			Output.WriteLine();
			if(0 != args.Count)
			{
				foreach(CodeParameterDeclarationExpression p in args)
				{
					AV.Write(Output,p.Name);
					AV.Write(Output," ");
				}
				AV.Write(Output,AV.KBD_LEFT_ARROW);
				AV.Write(Output,"args");
				Output.WriteLine();
			}
		}


		protected override void GenerateMethod(CodeMemberMethod e, CodeTypeDeclaration c) {
			AV.Write(Output,AV.KBD_DIAMOND);

			if(null != e.ReturnType && e.ReturnType.BaseType != "System.Void")
			{
				AV.Write(Output," {r}");
				AV.Write(Output,AV.KBD_LEFT_ARROW);
			}
			Output.Write(e.Name);



			GenerateFnHeader(e.Name,e.Statements,e.Parameters,e.Attributes,e.ReturnType);
			
			OutputAttributeDeclarations(e.CustomAttributes);
			GenerateAPLParameters(e.Parameters);
			GenerateCodeStatements(e.Statements);
			OutputBlankLine();
			AV.WriteLine(Output,AV.KBD_DIAMOND);
			Output.WriteLine();
		}

		private void GenerateGetMethod(CodeMemberProperty e, CodeTypeDeclaration c)
		{
			AV.Write(Output,AV.KBD_DIAMOND);

			AV.Write(Output," r");
			AV.Write(Output,AV.KBD_LEFT_ARROW);
			Output.Write("get_");
			Output.Write(e.Name);

			GenerateFnHeader("get_" + e.Name, e.GetStatements,e.Parameters,e.Attributes,e.Type);


			AV.Write(Output,":Implements PropertyGet ");
			AV.Write(Output,e.Name);
			Output.WriteLine();

			OutputAttributeDeclarations(e.CustomAttributes);
			GenerateAPLParameters(e.Parameters);
			this.GenerateCodeStatements(e.GetStatements);
			OutputBlankLine();
			AV.WriteLine(Output,AV.KBD_DIAMOND);
			Output.WriteLine();
		}

		private void GenerateSetMethod(CodeMemberProperty e, CodeTypeDeclaration c)
		{
			AV.Write(Output,AV.KBD_DIAMOND);

			Output.Write("set_");
			Output.Write(e.Name);

			CodeParameterDeclarationExpressionCollection newParms = new CodeParameterDeclarationExpressionCollection();
			CodeParameterDeclarationExpression pde = new CodeParameterDeclarationExpression(e.Type,"value");
			newParms.Add(pde);
			foreach (CodeParameterDeclarationExpression p in e.Parameters)
			{
				newParms.Add(p);
			}

			GenerateFnHeader("set_"+e.Name, e.SetStatements,newParms,e.Attributes,null);


			AV.Write(Output,":Implements PropertySet ");
			AV.Write(Output,e.Name);
			Output.WriteLine();

			OutputAttributeDeclarations(e.CustomAttributes);
			GenerateAPLParameters(newParms);
			Output.Write("value");
			AV.Write(Output,AV.KBD_LEFT_ARROW);
			Output.WriteLine("args.NewValue");

			this.GenerateCodeStatements(e.SetStatements);
			OutputBlankLine();
			AV.WriteLine(Output,AV.KBD_DIAMOND);
			Output.WriteLine();
		}

		protected override void GenerateProperty(CodeMemberProperty e, CodeTypeDeclaration c) {
			if (!(IsCurrentClass || IsCurrentStruct || IsCurrentInterface)) return;
			OutputAttributeDeclarations(e.CustomAttributes);
			if (e.HasGet) {
				GenerateGetMethod(e, c);
			}
			if (e.HasSet) {
				GenerateSetMethod(e, c);
			}
		}

		protected override void GenerateConstructor(CodeConstructor e, CodeTypeDeclaration c) {
			if (!(IsCurrentClass || IsCurrentStruct))
				return;

			AV.Write(Output,AV.KBD_DIAMOND);
			Output.Write("Constructor");

			GenerateFnHeader("Constructor",e.Statements,e.Parameters,e.Attributes,e.ReturnType);

			AV.WriteLine(Output,":Access Public Instance");
			AV.Write(Output,":Implements Constructor");
			Output.Write(" :Base");
			AV.Write(Output," ");
			if(0 != e.BaseConstructorArgs.Count)
			{
				OutputExpressionList(e.BaseConstructorArgs);
			}
			Output.WriteLine();
			GenerateAPLParameters(e.Parameters);
			GenerateCodeStatements(e.Statements);
			OutputBlankLine();
			AV.WriteLine(Output,AV.KBD_DIAMOND);
			Output.WriteLine();
		}

		protected override void GenerateTypeConstructor(CodeTypeConstructor e) {
			if (!(IsCurrentClass || IsCurrentStruct)) return;

			AV.Write(Output,AV.KBD_DIAMOND);
			Output.Write("ClassConstructor");

			GenerateFnHeader("ClassConstructor",e.Statements,e.Parameters,e.Attributes,e.ReturnType);
			AV.Write(Output,":Access ClassConstructor");
			Output.WriteLine();
			GenerateAPLParameters(e.Parameters);
			GenerateCodeStatements(e.Statements);
			OutputBlankLine();
			AV.WriteLine(Output,AV.KBD_DIAMOND);
			Output.WriteLine();
		}

		protected override void GenerateTypeStart(CodeTypeDeclaration e) {
			OutputAttributeDeclarations(e.CustomAttributes);
			if (this.IsCurrentDelegate) {
				switch((e.TypeAttributes & TypeAttributes.VisibilityMask))  {
				case TypeAttributes.Public:
					Output.Write("public ");
					break;
				case TypeAttributes.NotPublic:
					break;
				}
				CodeTypeDelegate del = (CodeTypeDelegate) e;
				Output.Write("delegate ");
				OutputType(del.ReturnType);
				Output.Write(" ");
				Output.Write(e.Name);
				Output.Write("(");
				OutputParameters(del.Parameters);
				Output.WriteLine(");");
			} else {
				Output.Write(":Class ");
				Output.Write(e.Name);
				for (int i = 0; i < e.BaseTypes.Count; i++) {
					Output.Write((i != 0) ? " , " : " : ");
					OutputType(e.BaseTypes[i]);
				}
				Output.WriteLine();
				Output.WriteLine(":Access public");
			}
		}

		protected override void GenerateTypeEnd(CodeTypeDeclaration e) {
			Output.WriteLine(":EndClass ");
		}

		private void AddUsing(string what) {
			Output.Write(":Using ");
			Output.WriteLine(what);
		}

		private int InitUsing() {
			AddUsing(",");
			AddUsing("System");
			AddUsing("Telsalin");
			return 1;
		}

		protected override void GenerateNamespaceStart(CodeNamespace e) {
			OutputCommentLine("------------------------------------------------------------------------------");
			OutputCommentLine(" <autogenerated>");
			OutputCommentLine("     This class was generated by the Telsalin code generator.");
			OutputCommentLine("     Runtime Version: " + Environment.Version.ToString());
			OutputCommentLine("");
			OutputCommentLine("     Changes to this file may cause incorrect behavior and will be lost if ");
			OutputCommentLine("     the code is regenerated.");
			OutputCommentLine(" </autogenerated>");
			OutputCommentLine("------------------------------------------------------------------------------");


			Output.WriteLine("");
			UsingInitted = 0;
			if (!(e.Name == null || e.Name.Length <= 0)) {
				Output.Write(":Namespace ");
				Output.WriteLine(e.Name);
			}
		}

		protected override void GenerateNamespaceEnd(CodeNamespace e) {
			if (!(e.Name == null || e.Name.Length <= 0)) {
				Output.WriteLine(":EndNamespace");
			}
		}

		protected override void GenerateNamespaceImport(CodeNamespaceImport e) {
			if(UsingInitted == 0) {
				UsingInitted = InitUsing();
			}
			AddUsing(e.Namespace);
		}

		protected override bool IsValidIdentifier(string value) {
			return true;
		}

		protected override void ProcessCompilerOutputLine(CompilerResults rslt, string s) {
		}

		protected override void GeneratePropertyReferenceExpression(CodePropertyReferenceExpression e) {
			if ( e.TargetObject != null) {
				if(!(e.TargetObject is CodeThisReferenceExpression)) {
					GenerateExpression(e.TargetObject);
					Output.Write(".");
				}
			}
			Output.Write(e.PropertyName);
		}

		protected override void GenerateAttachEventStatement(CodeAttachEventStatement ex) {
			GenerateExpression((CodeExpression)ex.Event);
			AV.Write(Output,AV.KBD_LEFT_ARROW);
			GenerateExpression(ex.Listener);
		}

		protected override void GenerateRemoveEventStatement(CodeRemoveEventStatement ex) {
			AV.Write(Output,AV.KBD_LAMP);
			Output.Write(ex.ToString());
		}

		protected override void GenerateEvent(CodeMemberEvent e, CodeTypeDeclaration cls) {
			AV.Write(Output, AV.KBD_LAMP);
			Output.Write(e.ToString());
		}
		
		private bool IsClassicCompile()
		{
		string ccompileropts = System.Configuration.ConfigurationManager.AppSettings["TelsalinCompilerEncoding"];

		if(0 == string.Compare(ccompileropts,"Classic",true)) return true;

			return false; // Unicode by default, now.

		}

		protected override string FileExtension {
			get { return ".apl"; }
		}

		protected override string CompilerName {
			get {   string compilername = Is64Bit() ? "dyalogc64" : "dyalogc";

			if(!IsClassicCompile()) compilername += "_unicode";
			compilername += ".exe";return compilername;}
		}

		protected override void GeneratePrimitiveExpression(CodePrimitiveExpression e) {

			if(e.Value == null) {
				Output.Write(GetNullToken());
			}
			else if(e.Value is string) Output.Write(QuoteSnippetString((string) e.Value));
			else if(e.Value is short) Output.Write(e.Value.ToString());
			else if(e.Value is int) Output.Write(e.Value.ToString());
			else if(e.Value is long) { Output.Write(e.Value.ToString());}
			else if(e.Value is char) {
				Output.Write(AV.U(AV.KBD_SQUOTE));
				if(((char)e.Value) == AV.U(AV.KBD_SQUOTE) ) Output.Write(e.Value.ToString());
				Output.Write(e.Value.ToString());
				Output.Write(AV.U(AV.KBD_SQUOTE));
			}
			else if(e.Value is bool) { if( (bool)e.Value ) {Output.Write("1");} else { Output.Write("0");}}
			else Output.Write(e.Value.ToString());
		}

		protected override void GenerateArgumentReferenceExpression(CodeArgumentReferenceExpression e) {
			Output.Write(e.ParameterName);
		}

		protected override void GenerateVariableReferenceExpression(CodeVariableReferenceExpression e) {
			Output.Write(e.VariableName);
		}

		protected override void GenerateMethodReferenceExpression(CodeMethodReferenceExpression e) {
			if ( null != e.TargetObject ) {
				if(!(e.TargetObject is CodeThisReferenceExpression)) {
					GenerateExpression(e.TargetObject);
					Output.Write(".");
				}
			}
			Output.Write(e.MethodName);
		}

		protected override void GenerateEventReferenceExpression(CodeEventReferenceExpression e) {
			GenerateExpression(e.TargetObject);
			Output.Write(".on");
			Output.Write(e.EventName);
		}

		protected override void GeneratePropertySetValueReferenceExpression(CodePropertySetValueReferenceExpression e) {
			Output.Write("value");
		}

		protected override void GenerateExpressionStatement(CodeExpressionStatement e) {
			GenerateExpression(e.Expression);
		}

		protected override void GenerateGotoStatement(CodeGotoStatement e) {
			OutputComment(e.ToString());
		}

		protected override void GenerateLabeledStatement(CodeLabeledStatement e) {
				OutputComment(e.ToString());
		}

		protected override void GenerateEntryPointMethod(CodeEntryPointMethod m, CodeTypeDeclaration t) {
			OutputComment(m.ToString());
		}

		protected override void GenerateAttributeDeclarationsStart(CodeAttributeDeclarationCollection e) {
			OutputComment(e.ToString());
		}

		protected override void GenerateAttributeDeclarationsEnd(CodeAttributeDeclarationCollection e) {
			OutputComment(e.ToString());
		}

		protected override string CreateEscapedIdentifier(string e) {
			return e;
		}

		protected override string CreateValidIdentifier( string e ) {
			return e;
		}

		protected override string GetTypeOutput(CodeTypeReference e) {
			return e.BaseType;
		}

		

		protected override void GenerateTypeOfExpression(CodeTypeOfExpression e) {
			Output.Write("(");
			Output.Write(GetTypeOutput(e.Type));
			Output.Write(")");
		}


		protected override bool Supports(GeneratorSupport s) {
			return true;
		}

		protected override void GenerateBinaryOperatorExpression(CodeBinaryOperatorExpression e) {
			Output.Write("(");
			GenerateExpression(e.Left);
			switch (e.Operator) {
			case CodeBinaryOperatorType.Add:
				AV.Write(Output,AV.KBD_PLUS);
				break;
			case CodeBinaryOperatorType.Assign:
				AV.Write(Output,AV.KBD_LEFT_ARROW);
				break;
			case CodeBinaryOperatorType.BitwiseAnd:
				AV.Write(Output,AV.KBD_UPTACK);
				break;
			case CodeBinaryOperatorType.BitwiseOr:
				AV.Write(Output,AV.KBD_OR);
				break;
			case CodeBinaryOperatorType.BooleanAnd:
				AV.Write(Output,AV.KBD_AND);
				break;
			case CodeBinaryOperatorType.BooleanOr:
				AV.Write(Output,AV.KBD_OR);
				break;
			case CodeBinaryOperatorType.Divide:
				AV.Write(Output,AV.KBD_DIVIDE);
				break;
			case CodeBinaryOperatorType.GreaterThan:
				AV.Write(Output,AV.KBD_MORETHAN);
				break;
			case CodeBinaryOperatorType.GreaterThanOrEqual:
				AV.Write(Output,AV.KBD_GREATERTHANEQ);
				break;
			case CodeBinaryOperatorType.IdentityEquality:
				AV.Write(Output,AV.KBD_EQ);
				break;
			case CodeBinaryOperatorType.IdentityInequality:
				AV.Write(Output,AV.KBD_LESSTHANGT);
				break;
			case CodeBinaryOperatorType.LessThan:
				AV.Write(Output,AV.KBD_LESSTHAN);
				break;
			case CodeBinaryOperatorType.LessThanOrEqual:
				AV.Write(Output,AV.KBD_LESSTHANEQ);
				break;
			case CodeBinaryOperatorType.Modulus:
				AV.Write(Output,AV.KBD_STAR + "⍨");
				break;
			case CodeBinaryOperatorType.Multiply:
				AV.Write(Output,AV.KBD_TIMES);
				break;
			case CodeBinaryOperatorType.Subtract:
				AV.Write(Output,AV.KBD_MINUS);
				break;
			case CodeBinaryOperatorType.ValueEquality:
				AV.Write(Output,AV.KBD_EQ);
				break;
			}
			GenerateExpression(e.Right);
			Output.Write(")");

		}


	}
}
