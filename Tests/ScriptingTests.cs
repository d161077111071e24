/*
 * Tests the scripting plugin. The engine factory it registers creates engines by language name.
 * Code snippets and files are wrapped into named classes, compiled together, and reached through
 * static calls or script objects. Problems surface as CompileException before or during
 * compilation, and as RuntimeException when script code throws. CSharpEngine imports System and
 * System.Text so snippets can use StringBuilder without qualifying it.
 */
using System;
using System.IO;
using System.Linq;
using Dalledex.Core;
using Dalledex.Scripting;
using Dalledex.Scripting.Languages;
using Xunit;

namespace Dalledex.Tests
{
    public class ScriptingTests : TempFolder
    {
        /// <summary>
        /// Counter is member code only. Its class comes from the class name passed to Add or
        /// AddFromFile, which must be "Counter" for the constructor to compile. It exercises a
        /// field, a property, an indexer, a static field and method, a throwing method, and a
        /// constructor that bumps Made.
        /// </summary>
        const string Counter =
            "public int Count;\n" +
            "public string Name { get; set; }\n" +
            "private int[] _slots = new int[3];\n" +
            "public int this[int index] { get { return _slots[index]; } set { _slots[index] = value; } }\n" +
            "public static int Made;\n" +
            "public static string Describe() { return \"counter\"; }\n" +
            "public static int Fail() { throw new InvalidOperationException(\"script failed\"); }\n" +
            "public Counter(int start) { Count = start; Made++; }\n" +
            "public int Add(int amount) { Count += amount; return Count; }\n";

        /// <summary>
        /// The root is kept so tests can list the registered language services.
        /// </summary>
        DalledexRootServiceProvider _root;

        IScriptEngineFactory StartFactory()
        {
            _root = Start("<Core><Plugins Stage='0'><Plugin>Dalledex.Scripting.ScriptEnginePlugin, Dalledex.Scripting</Plugin></Plugins></Core>");
            return _root.GetService<IScriptEngineFactory>();
        }

        IScriptEngine CSharpEngine()
        {
            IScriptEngine engine = StartFactory().CreateEngine("CSharp");
            engine.NamespacesToAdd.Add("System");
            engine.NamespacesToAdd.Add("System.Text");
            return engine;
        }

        [Fact]
        public void ThePluginOffersTheFactoryAndTheLanguages()
        {
            IScriptEngineFactory factory = StartFactory();
            // Languages are registered under these names in this order, with VB and VisualBasic as
            // aliases. The Debug variants use /debug:full, and the VB variant shown uses
            // /optimize+.
            Assert.Equal(new[] { "CSharp", "CSharp-Debug", "VB", "VisualBasic", "VB-Debug", "VisualBasic-Debug" }, _root.ListServices<IScriptLanguage>());
            Assert.IsType<CSharp>(factory.CreateEngine("CSharp-Debug").Language);
            Assert.Equal("/target:library /debug:full", factory.CreateEngine("CSharp-Debug").Language.CompilerOptions);
            Assert.IsType<VisualBasic>(factory.CreateEngine("VisualBasic").Language);
            Assert.Equal("/target:library /optimize+", factory.CreateEngine("VB").Language.CompilerOptions);
            // An unregistered language name gives null.
            Assert.Null(factory.CreateEngine("Python"));
        }

        [Fact]
        public void CSharpScriptsCompileAndRun()
        {
            IScriptEngine engine = CSharpEngine();
            // Running a method before anything is compiled throws CompileException.
            Assert.Throws<CompileException>(() => engine.RunStaticMethod<string>("Greeter", "Greet", "Ada"));
            // The unused local only raises a compiler warning, so the compile at the end still
            // succeeds.
            engine.Add("public static string Greet(string name) { int unused; return new StringBuilder(\"Hello \").Append(name).ToString(); }", true, true, "Greeter");
            engine.AddFromFile(WriteFile("counter.cs", Counter), true, true, "Counter");
            // A missing file throws CompileException from AddFromFile itself, not later at
            // Compile.
            Assert.Throws<CompileException>(() => engine.AddFromFile(Path.Combine(Folder, "missing.cs"), true, true, "Missing"));
            engine.Compile();

            Assert.Equal("Hello Ada", engine.RunStaticMethod<string>("Greeter", "Greet", "Ada"));
            RuntimeException error = Assert.Throws<RuntimeException>(() => engine.RunStaticMethod<int>("Counter", "Fail"));
            // The script's own exception sits two InnerException levels below the
            // RuntimeException.
            Assert.IsType<InvalidOperationException>(error.InnerException.InnerException);
        }

        [Fact]
        public void ScriptsUseAnAssemblyReferencedByName()
        {
            IScriptEngine engine = CSharpEngine();
            // The assembly is referenced by its name alone, with no path or extension.
            engine.AddReferenceFile("Dalledex.Math");
            engine.Add("public static float Length() { Dalledex.Math.Vector2 v = new Dalledex.Math.Vector2(3, 4); return Dalledex.Math.Vector2.Length(ref v); }", true, true, "Measure");
            engine.Compile();
            Assert.Equal(5f, engine.RunStaticMethod<float>("Measure", "Length"));
        }

        [Fact]
        public void CompileErrorsCountLinesFromTheUsersCode()
        {
            IScriptEngine engine = CSharpEngine();
            engine.Add("public static int Ok() { return 1; }\npublic static int Broken() { return missing; }", true, true, "Faulty");
            CompileException error = Assert.Throws<CompileException>(() => engine.Compile());
            Assert.Equal(2, error.CompileErrors.Single().Line);
            Assert.Contains("missing", error.Message);
        }

        [Fact]
        public void ScriptObjectsReachMembersByName()
        {
            IScriptEngine engine = CSharpEngine();
            engine.Add(Counter, true, true, "Counter");
            engine.Compile();

            IScriptObject counter = engine.CreateInstance("Counter", 5);
            Assert.Equal(5, counter.GetField<int>("Count"));
            counter.SetField("Count", 7);
            counter.SetProperty("Name", "clicks");
            Assert.Equal("clicks", counter.GetProperty<string>("Name"));
            // The indexer is reached under the name "Item", with the value first and the index
            // after.
            counter.SetIndexedProperty("Item", 9, 1);
            Assert.Equal(9, counter.GetIndexedProperty<int>("Item", 1));
            // Count was set to 7, so Add(3) returns 10.
            Assert.Equal(10, counter.Method<int>("Add", 3));

            // A null instance gives a script object for static members. GetType finds the class
            // from the lower-case "counter", and Made is 1 from the single instance created above.
            IScriptObject statics = StartFactory().CreateScriptObject(null, engine.GetType("counter"));
            Assert.Equal(1, statics.GetField<int>("Made"));
            Assert.Equal("counter", statics.Method<string>("Describe"));
            // A throwing static method and an unknown method name both raise RuntimeException.
            Assert.IsType<InvalidOperationException>(Assert.Throws<RuntimeException>(() => statics.Method("Fail")).InnerException.InnerException);
            Assert.Throws<RuntimeException>(() => statics.Method("NoSuchMethod"));

            Assert.Contains(engine.GetTypes(), t => t.Name == "Counter");
            Assert.Contains(engine.GetMethods("Counter"), m => m.Name == "Add");
            // The indexer is listed among the properties as "Item".
            Assert.Equal(new[] { "Item", "Name" }, engine.GetProperties("Counter").Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void ResetCodeKeepsTheCompiledScriptAndResetDropsIt()
        {
            IScriptEngine engine = CSharpEngine();
            engine.Add("public static int One() { return 1; }", true, true, "First");
            engine.Compile();
            // ResetCode clears pending source but keeps the compiled result, so First.One still
            // runs.
            engine.ResetCode();
            Assert.Equal(1, engine.RunStaticMethod<int>("First", "One"));

            engine.Add("public static int Two() { return 2; }", true, true, "Second");
            // The next Compile replaces the compiled result, so First is no longer found.
            engine.Compile();
            Assert.Equal(2, engine.RunStaticMethod<int>("Second", "Two"));
            Assert.Null(engine.GetType("First"));

            // Reset also drops the compiled result, so running throws CompileException as it did
            // before any compile.
            engine.Reset();
            Assert.Throws<CompileException>(() => engine.RunStaticMethod<int>("Second", "Two"));
        }

        [Fact]
        public void VisualBasicScriptsCompileRunAndReportErrors()
        {
            IScriptEngine engine = StartFactory().CreateEngine("VB");
            engine.NamespacesToAdd.Add("System.Text");
            engine.Add("Public Shared Function Twice(ByVal value As Integer) As String\n Return New StringBuilder().Append(value * 2).ToString()\nEnd Function", true, true, "Doubler");
            engine.Compile();
            Assert.Equal("42", engine.RunStaticMethod<string>("Doubler", "Twice", 21));

            engine.ResetCode();
            engine.Add("Public Shared Function Broken() As Integer\n Return missing\nEnd Function", false, true, "Faulty");
            CompileException error = Assert.Throws<CompileException>(() => engine.Compile());
            // VB errors are also counted from the start of the snippet, so the line is 2.
            Assert.Equal(2, error.CompileErrors.Single().Line);
        }
    }
}
