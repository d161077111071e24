/*
 * Declares the public contract of a script engine. Callers add source, adjust references and
 * imports, and call Compile. They then run static methods, create instances or inspect types in
 * the compiled assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Dalledex.Scripting
{
	/// <summary>
	/// Provides a generic interface for the script engine.
	/// </summary>
	public interface IScriptEngine
	{
		#region Properties
		IList<string> NamespacesToAdd { get; }
		IList<String> ReferencedAssemblies { get; }
		IScriptLanguage Language { get; set; }
		/// <summary>
		/// Counts the generated lines ahead of the user's code in the latest chunk, which Compile
		/// subtracts from error line numbers.
		/// </summary>
		int LineNumberOffset { get; set; }
		#endregion

		#region Methods
		void Add(string code, bool addUsingStatements, bool wrapInClassDefinition, string className);
		void AddFromFile(string filename, bool addUsingStatements, bool wrapInClassDefinition, string className);
		void AddFromStream(StreamReader stream, bool close, bool addUsingStatements, bool wrapInClassDefinition, string className);
		T RunStaticMethod<T>(string className, string function, params object[] arguments);
		IScriptObject CreateInstance(string className, params object[] constructorArguments);
		void AddReference(string assembly);
		void AddReferenceFile(string assemblyName, string assemblyShortFileName);
		void AddReferenceFile(string assemblyName);
		/// <summary>
		/// Reset also rebuilds the references and discards the compiled assembly, while ResetCode
		/// drops only the source.
		/// </summary>
		void Reset();
		void ResetCode();
		void Compile();
		MethodInfo[] GetMethods(string module);
		PropertyInfo[] GetProperties(string module);
		Type GetType(string type);
		Type[] GetTypes();
		#endregion
	}
}
