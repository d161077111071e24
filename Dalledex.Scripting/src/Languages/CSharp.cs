/*
 * Supplies C# compilation for scripts. It holds one CodeDom provider shared by every instance,
 * compiler switches fixed in the constructor, and the text pieces ScriptEngine splices around user
 * code.
 */
using System;
using System.CodeDom.Compiler;
using Microsoft.CSharp;


namespace Dalledex.Scripting.Languages
{
	#region Class CSharp
	public class CSharp : IScriptLanguage
	{
		private static CodeDomProvider _codeDomProvider = new CSharpCodeProvider();

		#region Constructors
		public CSharp(bool optimize)
		{
			// Both modes build a library. True trades full debug information for optimization.
			if (optimize)
				_compilerOptions = "/target:library /optimize+";
			else
				_compilerOptions = "/target:library /debug:full";
		}
		#endregion

		#region IScriptLanguage Members
		public CodeDomProvider CodeDomProvider
		{
			get { return _codeDomProvider; }
		}
		string _compilerOptions;
		public string CompilerOptions
		{
			get { return _compilerOptions; }
		}

		public string FormatUsingStatement(string namespaceName)
		{
			return ("using " + namespaceName + ";" + Environment.NewLine);
		}

		public string WrapInClass(string className, string code)
		{
			// The leading newline, the class line and the brace line put three lines before the
			// code, which ScriptEngine.Add counts to shift error line numbers.
			return (Environment.NewLine + "public class " + className + Environment.NewLine + "{" + Environment.NewLine + code + Environment.NewLine + "}" + Environment.NewLine);
		}
		#endregion
	}
	#endregion
}
