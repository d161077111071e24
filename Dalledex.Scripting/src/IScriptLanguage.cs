using System.CodeDom.Compiler;

namespace Dalledex.Scripting
{
	/// <summary>
	/// Provides a generic interface to a scripting language
	/// </summary>
	public interface IScriptLanguage
	{
		#region Properties
		/// <summary>
		/// Refers to the provider to CodeDom, used to compile code.
		/// </summary>
		CodeDomProvider CodeDomProvider { get; }

		/// <summary>
		/// Compiler options to be used when compiling.
		/// </summary>
		string CompilerOptions { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Formats a "using" statement called for the given language.
		/// </summary>
		/// <param name="namespaceName">Namespace to use.</param>
		/// <returns></returns>
		string FormatUsingStatement(string namespaceName);

		/// <summary>
		/// Wraps the code in a class.
		/// </summary>
		/// <param name="className">Name of the class.</param>
		/// <param name="code">Code of the class.</param>
		/// <returns></returns>
		string WrapInClass(string className, string code);
		#endregion
	}
}
