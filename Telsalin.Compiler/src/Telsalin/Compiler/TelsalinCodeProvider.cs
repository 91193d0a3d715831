using System;
using System.CodeDom.Compiler;

namespace Telsalin.Compiler
{
	/// <summary>
	/// The provider ASP.NET's compilers section names for APL pages: it hands out the code
	/// generator, which also compiles.
	/// </summary>
	public class TelsalinCodeProvider : CodeDomProvider
	{
		public override string FileExtension
		{
			get { return "apl"; }
		}

		[Obsolete]
		public override ICodeGenerator CreateGenerator()
		{
			return new TelsalinCodeGenerator();
		}

		[Obsolete]
		public override ICodeCompiler CreateCompiler()
		{
			return new TelsalinCodeGenerator();
		}
	}
}
