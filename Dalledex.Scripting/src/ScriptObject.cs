/*
 * Gives name-based reflection access to a script object. It stores an instance plus the Type used
 * for every lookup, and that Type can differ from the instance's own type. Each getter, setter and
 * call finds the public member on that Type at call time and applies it to the instance. The
 * indexed and plain property helpers share the same PropertyInfo calls, and Method wraps any
 * invocation failure in RuntimeException.
 */
using System;
using System.Reflection;

namespace Dalledex.Scripting
{
	internal class ScriptObject : IScriptObject
	{
		#region Members
		private object _instance;
		private Type _type;
		#endregion

		#region IScriptObject Members
		public object Object
		{
			get { return _instance; }

			set
			{
				// Replacing the instance also replaces the lookup Type, so a type given to the
				// two-argument constructor is dropped; null gives object, as in the constructor.
				_instance = value;
				_type = _instance == null ? typeof(object) : _instance.GetType();
			}
		}
		#endregion

		public ScriptObject(object instance)
		{
			_instance = instance;

			// A null object represents a static class.
			if (instance == null)
				_type = typeof(object);
			else
				_type = _instance.GetType();
		}

		/// <summary>
		/// Passing a null instance together with a type lets the helpers reach that type's static
		/// members, because reflection ignores the target for static members.
		/// </summary>
		public ScriptObject(object instance, Type type)
		{
			_instance = instance;
			_type = type;
		}

		#region IScriptObject Members

		public T GetField<T>(string field)
		{
			FieldInfo info = _type.GetField(field);
			return (T)info.GetValue(_instance);
		}

		public void SetField(string field, object value)
		{
			FieldInfo info = _type.GetField(field);
			info.SetValue(_instance, value);
		}

		public T GetProperty<T>(string property)
		{
			// A null index array is how reflection reads an ordinary, non-indexed property.
			return GetIndexedProperty<T>(property, null);
		}

		public T GetIndexedProperty<T>(string property, int index)
		{
			return GetIndexedProperty<T>(property, new object[] { index });
		}

		public T GetIndexedProperty<T>(string property, object[] index)
		{
			PropertyInfo info = _type.GetProperty(property);
			return (T)info.GetValue(_instance, index);
		}
		#endregion

		public void SetProperty(string property, object value)
		{
			SetIndexedProperty(property, value, null);
		}

		public void SetIndexedProperty(string property, object value, int index)
		{
			PropertyInfo info = _type.GetProperty(property);
			info.SetValue(_instance, value, new object[] { index });
		}

		public void SetIndexedProperty(string property, object value, object[] index)
		{
			PropertyInfo info = _type.GetProperty(property);
			info.SetValue(_instance, value, index);
		}

		public object Method(string method, params object[] parameters)
		{
			MethodInfo info = _type.GetMethod(method);

			try
			{
				return info.Invoke(_instance, parameters);
			}
			catch (Exception ex)
			{
				// A name that is not a public method leaves info null, so the lookup type names it.
				throw new RuntimeException("Error while invoking method [" + (info == null ? _type : info.DeclaringType).Name + "." + method + "]", ex);
			}
		}

		public T Method<T>(string method, params object[] parameters)
		{
			// The cast happens after invocation, so a wrong T fails only once the method has
			// already run.
			return (T)Method(method, parameters);
		}
	}
}
