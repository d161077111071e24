/*
 * Declares how callers get engines by language name and wrap existing objects for name-based
 * reflection access.
 */
using System;
using System.Security.Permissions;

namespace Dalledex.Scripting
{
	/// <summary>
	/// Provides a generic interface for the script engine factory.
	/// </summary>
	public interface IScriptEngineFactory
	{
		/// <summary>
		/// Returns null for a language name that was never registered.
		/// </summary>
		IScriptEngine CreateEngine(string language);

		//return a newly created script object from a given instance.
		IScriptObject CreateScriptObject(object instance);

		//return a newly created script object from a given instance, maintaining
		//the type as the "static" type for member lookup
		IScriptObject CreateScriptObject(object instance, Type type);
	}
}
