/*
 * Supplies Visual Basic compilation for scripts. It holds one CodeDom provider shared by every
 * instance, compiler switches fixed in the constructor, and the text pieces ScriptEngine splices
 * around user code.
 */
using System;
using System.CodeDom.Compiler;
using Microsoft.VisualBasic;


namespace Dalledex.Scripting.Languages
{
	#region Class VisualBasic
	public class VisualBasic : IScriptLanguage
	{
		private static CodeDomProvider _codeDomProvider = new VBCodeProvider();

		#region Constructors
		public VisualBasic(bool optimize)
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
			return ("Imports " + namespaceName + Environment.NewLine);
		}

		public string WrapInClass(string className, string code)
		{
			// Only two lines, the leading newline and the class line, come before the code, one
			// fewer than C# because no brace line is needed. ScriptEngine.Add counts these to
			// shift error lines.
			return (Environment.NewLine + "Public Class " + className + Environment.NewLine + code + Environment.NewLine + "End Class" + Environment.NewLine);
		}
		#endregion
	}
	#endregion
}
