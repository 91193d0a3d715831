/*
 * Exercises the Telsalin CodeDOM provider in two directions. One direction builds CodeDOM trees
 * and checks the APL text the generator writes for them. The other compiles APL class scripts into
 * assemblies, then loads and invokes the compiled types by reflection. The Compile helper writes
 * each script to its own temporary file and compiles from that file, so reported errors name a
 * real path; the snippet test instead compiles a DOM unit with no file behind it. Each compile
 * result is checked for errors first, with the compiler's output lines as the failure message,
 * before any type is used.
 */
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
        /// <summary>
        /// Each call gets a directory named from a fresh GUID, so repeated or parallel tests never
        /// share a script or output path. The output assembly reuses that directory name, which
        /// makes every assembly file name distinct even with GenerateInMemory set.
        /// </summary>
        static CompilerResults Compile(string script)
        {
            string dir = Path.Combine(Path.GetTempPath(), "telsalin-compile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The script is always called Script.apl; the error test relies on this when it checks
            // that the reported file name ends with it.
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
            // The string holds an apostrophe and a newline, the two characters the expected text
            // treats specially. The apostrophe is doubled inside APL quotes, and the newline is
            // split out as ⎕UCS 10 joined with commas.
            greet.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression("it's\nok")));
            greeter.Members.Add(greet);
            StringWriter text = new StringWriter();
            new TelsalinCodeProvider().GenerateCodeFromCompileUnit(unit, text, new CodeGeneratorOptions());
            Assert.Contains(":Class Greeter", text.ToString());
            // The CodeDOM return type shows up as the .NET type name left of the arrow in the
            // :Signature line.
            Assert.Contains(":Signature System.String←Greet", text.ToString());
            // The return becomes an assignment to the result name r, not a return statement.
            Assert.Contains("r←'it''s',(⎕UCS 10),'ok'", text.ToString());
        }

        [Fact]
        public void GeneratorWritesOperatorsSettersAndBareReturns()
        {
            CodeTypeDeclaration counter = new CodeTypeDeclaration("Counter");
            CodeMemberMethod step = new CodeMemberMethod { Name = "Step", Attributes = MemberAttributes.Public | MemberAttributes.Final };
            CodeVariableReferenceExpression a = new CodeVariableReferenceExpression("a"), b = new CodeVariableReferenceExpression("b");
            // BitwiseOr maps to the APL symbol ∨, and the whole expression is parenthesised.
            step.Statements.Add(new CodeAssignStatement(a, new CodeBinaryOperatorExpression(a, CodeBinaryOperatorType.BitwiseOr, b)));
            step.Statements.Add(new CodeAssignStatement(a, new CodeBinaryOperatorExpression(a, CodeBinaryOperatorType.Modulus, b)));
            // A two-character line break gives two ⎕UCS pieces, 13 then 10, after the quoted
            // leading text.
            step.Statements.Add(new CodeAssignStatement(a, new CodePrimitiveExpression("x\r\n")));
            // A return with no expression becomes a bare :Return, unlike the result assignment in
            // the previous test.
            step.Statements.Add(new CodeMethodReturnStatement());
            counter.Members.Add(step);
            // A settable property yields a setter signature named set_Total, whose value parameter
            // has the property's type.
            counter.Members.Add(new CodeMemberProperty { Name = "Total", Type = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public | MemberAttributes.Final, HasSet = true });
            StringWriter text = new StringWriter();
            TelsalinCodeProvider provider = new TelsalinCodeProvider();
            provider.GenerateCodeFromType(counter, text, new CodeGeneratorOptions());
            Assert.Contains("(a∨b)", text.ToString());
            // a % b is b|a: residue with its operands commuted.
            Assert.Contains("(a|⍨b)", text.ToString());
            Assert.Contains("'x',(⎕UCS 13),(⎕UCS 10)", text.ToString());
            Assert.Contains(":Return", text.ToString());
            Assert.Contains(":Signature set_Total System.Int32 value", text.ToString());
            // An identifier that is already valid comes back unchanged from both the valid and the
            // escaped forms.
            Assert.Equal("Total", provider.CreateValidIdentifier("Total"));
            Assert.Equal("Total", provider.CreateEscapedIdentifier("Total"));
        }

        [Fact]
        public void EmittedClassCallsAplAndItsBase()
        {
            // Each :Signature line gives the .NET types the emitted method exposes. ToString is
            // marked Override, so it replaces Object.ToString on the emitted class.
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
            // Traced: r←40+2 gives 42, returned as the Int32 the signature declares, so it equals
            // the int literal.
            Assert.Equal(42, adder.GetType().GetMethod("Add2").Invoke(adder, new object[] { 40 }));
            // ⎕BASE.ToString runs Object.ToString, which gives the full type name Emitted.Adder;
            // the APL code prefixes it with 'APL '.
            Assert.Equal("APL Emitted.Adder", adder.ToString());
        }

        [Fact]
        public void SnippetWithoutLinePragmaCompiles()
        {
            // A snippet unit carries raw APL text with no LinePragma, so there is no source file
            // for positions; compiling it must still succeed.
            CodeSnippetCompileUnit unit = new CodeSnippetCompileUnit(":Namespace Emitted\n:Class Echo\n    ∇ r←Same x\n      :Access Public\n      :Signature System.Int32←Same System.Int32 x\n      r←x\n    ∇\n:EndClass\n:EndNamespace\n");
            // Goes through the compiler object from CreateCompiler instead of the provider's file
            // method that Compile uses, and sets no OutputAssembly.
            CompilerResults results = new TelsalinCodeProvider().CreateCompiler().CompileAssemblyFromDom(new CompilerParameters { GenerateInMemory = true }, unit);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
            object echo = Activator.CreateInstance(results.CompiledAssembly.GetType("Emitted.Echo"));
            Assert.Equal(7, echo.GetType().GetMethod("Same").Invoke(echo, new object[] { 7 }));
        }

        [Fact]
        public void EmittedEventIsRaisedFromApl()
        {
            // The :Using line lets ⎕NEW name PropertyChangedEventArgs by its short name. ⎕NQ on
            // ⎕THIS raises Changed with the instance as sender and event args built from the name.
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
            // The handler records whether the sender is the same instance, plus the property name,
            // so a single 'True Count' entry proves both arguments arrived.
            shelf.GetEvent("Changed").AddEventHandler(o, new PropertyChangedEventHandler((sender, e) => seen.Add((sender == o) + " " + e.PropertyName)));
            shelf.GetMethod("Touch").Invoke(o, new object[] { "Count" });
            // Only the second Touch is seen, because the handler was attached after the first
            // call.
            Assert.Equal(new[] { "True Count" }, seen);
        }

        [Fact]
        public void CompilerErrorsCarryFileLineAndNumber()
        {
            // The string opened on the script's third line is never closed, so compilation fails.
            CompilerResults results = Compile(":Class Broken\n    ∇ r←Say\n      r←'unclosed\n    ∇\n:EndClass");
            // Assert.Single also proves that the one fault produces exactly one error, not a
            // cascade.
            CompilerError error = Assert.Single(results.Errors.Cast<CompilerError>());
            Assert.EndsWith("Script.apl", error.FileName);
            Assert.Equal(3, error.Line);
            Assert.Equal("2", error.ErrorNumber);
            Assert.Contains("SYNTAX ERROR", error.ErrorText);
        }
    }
}
