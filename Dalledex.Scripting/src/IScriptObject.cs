/*
 * Declares name-based access to a wrapped object's public fields, properties and methods. The
 * generic overloads cast the result to the caller's type.
 */
using System;

namespace Dalledex.Scripting
{
	/// <summary>
	/// Provides a wrapper around instanced script objects.
	/// </summary>
	public interface IScriptObject
	{
		object Object { get; set;  }
		T GetField<T>(string field);
		void SetField(string field, object value);
		T GetProperty<T>(string property);
		T GetIndexedProperty<T>(string property, int index);
		T GetIndexedProperty<T>(string property, object[] index);
		void SetProperty(string property, object value);
		void SetIndexedProperty(string property, object value, int index);
		void SetIndexedProperty(string property, object value, object[] index);
		T Method<T>(string method, params object[] parameters);
		/// <summary>
		/// A failure inside the invoked method comes back as a RuntimeException.
		/// </summary>
		object Method(string method, params object[] parameters);
	}
}
