using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Telsalin.Compiler;
using Xunit;

namespace Telsalin.Tests
{
    /// <summary>
    /// APL compiled into .NET classes: the code generator's APL text, the compiler stand-in driving
    /// the bridge's emitter (J14), and the compiler's errors as the provider reads them.
    /// </summary>
    public class CompilerTests
    {
        static CompilerResults Compile(string script)
        {
            string dir = Path.Combine(Path.GetTempPath(), "telsalin-compile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Script.apl");
            File.WriteAllText(file, script);
            CompilerParameters options = new CompilerParameters { OutputAssembly = Path.Combine(dir, Path.GetFileName(dir) + ".dll"), GenerateInMemory = true };
            return new TelsalinCodeProvider().CompileAssemblyFromFile(options, file);
        }

        [Fact]
        public void GeneratorWritesAplWithQuotedStrings()
        {
            CodeCompileUnit unit = new CodeCompileUnit();
            CodeNamespace ns = new CodeNamespace("Demo");
            unit.Namespaces.Add(ns);
            CodeTypeDeclaration greeter = new CodeTypeDeclaration("Greeter");
            ns.Types.Add(greeter);
            CodeMemberMethod greet = new CodeMemberMethod { Name = "Greet", Attributes = MemberAttributes.Public | MemberAttributes.Final, ReturnType = new CodeTypeReference(typeof(string)) };
            greet.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression("it's\nok")));
            greeter.Members.Add(greet);
            StringWriter text = new StringWriter();
            new TelsalinCodeProvider().GenerateCodeFromCompileUnit(unit, text, new CodeGeneratorOptions());
            Assert.Contains(":Class Greeter", text.ToString());
            Assert.Contains(":Signature System.String←Greet", text.ToString());
            Assert.Contains("r←'it''s',(⎕UCS 10),'ok'", text.ToString());
        }

        [Fact]
        public void EmittedClassCallsAplAndItsBase()
        {
            CompilerResults results = Compile(string.Join("\n",
                ":Namespace Emitted",
                ":Class Adder",
                "    ∇ r←Add2 x",
                "      :Access Public",
                "      :Signature System.Int32←Add2 System.Int32 x",
                "      r←x+2",
                "    ∇",
                "    ∇ r←ToString",
                "      :Access Public Override",
                "      :Signature System.String←ToString",
                "      r←'APL ',⎕BASE.ToString",
                "    ∇",
                ":EndClass",
                ":EndNamespace"));
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
            object adder = Activator.CreateInstance(results.CompiledAssembly.GetType("Emitted.Adder"));
            Assert.Equal(42, adder.GetType().GetMethod("Add2").Invoke(adder, new object[] { 40 }));
            Assert.Equal("APL Emitted.Adder", adder.ToString());
        }

        [Fact]
        public void EmittedEventIsRaisedFromApl()
        {
            CompilerResults results = Compile(string.Join("\n",
                ":Namespace Emitted",
                ":Class Shelf",
                "    :Using System.ComponentModel,System.dll",
                "    :Event Public System.ComponentModel.PropertyChangedEventHandler Changed",
                "    ∇ Touch name",
                "      :Access Public",
                "      :Signature Touch System.String name",
                "      ⎕NQ ⎕THIS 'Changed' ⎕THIS (⎕NEW PropertyChangedEventArgs (⊂name))",
                "    ∇",
                ":EndClass",
                ":EndNamespace"));
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
            Type shelf = results.CompiledAssembly.GetType("Emitted.Shelf");
            object o = Activator.CreateInstance(shelf);
            // With no handler attached, raising does nothing.
            shelf.GetMethod("Touch").Invoke(o, new object[] { "Title" });
            List<string> seen = new List<string>();
            shelf.GetEvent("Changed").AddEventHandler(o, new PropertyChangedEventHandler((sender, e) => seen.Add((sender == o) + " " + e.PropertyName)));
            shelf.GetMethod("Touch").Invoke(o, new object[] { "Count" });
            Assert.Equal(new[] { "True Count" }, seen);
        }

        [Fact]
        public void CompilerErrorsCarryFileLineAndNumber()
        {
            CompilerResults results = Compile(":Class Broken\n    ∇ r←Say\n      r←'unclosed\n    ∇\n:EndClass");
            CompilerError error = Assert.Single(results.Errors.Cast<CompilerError>());
            Assert.EndsWith("Script.apl", error.FileName);
            Assert.Equal(3, error.Line);
            Assert.Equal("2", error.ErrorNumber);
            Assert.Contains("SYNTAX ERROR", error.ErrorText);
        }
    }
}
