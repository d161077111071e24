/*
 * Defines the errors the scripting layer raises. CompileException covers load and compile
 * failures, and after a failed Compile it also carries one CompileError per compiler message.
 * RuntimeException covers lookups and calls into compiled code, and LanguageNotSupportedException
 * is raised when a language has no CodeDom provider.
 */
using System;

namespace Dalledex.Scripting
{
	#region LanguageNotSupportedException
	public class LanguageNotSupportedException : Exception
	{
		public LanguageNotSupportedException(string message) : base(message) 
		{
		}

		public LanguageNotSupportedException(string message, System.Exception innerException) : base(message, innerException)
		{
		}
	}
	#endregion

	#region Class CompileError
	public class CompileError
	{
		/// <summary>
		/// The line is already script-relative, because ScriptEngine.Compile subtracted the offset
		/// before building this object.
		/// </summary>
		private int _line;
		private string _errorText;
		private string _errorNumber;

		public int Line { get { return _line; } }
		public string ErrorText { get { return _errorText; } }
		public string ErrorNumber { get { return _errorNumber; } }

		public CompileError(string number, int line, string text)
		{
			_errorNumber = number;
			_line = line;
			_errorText = text;
		}

		public override string ToString()
		{
			return string.Format("[Line {0}] {1}: {2}", _line.ToString("0000"), _errorNumber, _errorText);
		}
	}
	#endregion

	#region CompileException
	public class CompileException : ApplicationException
	{
		/// <summary>
		/// This is null unless the three-argument constructor supplied an array.
		/// </summary>
		private CompileError[] _errors;

		public CompileException(string message) : base(message) { }
		public CompileException(string message, Exception inner) : base(message, inner) { }
		public CompileException(string message, Exception inner, CompileError[] errors) : base(message, inner)
		{
			_errors = errors;
		}

		public CompileError[] CompileErrors
		{
			get { return _errors; }
		}
	}
	#endregion

	#region RuntimeException
	public class RuntimeException : ApplicationException
	{
		public RuntimeException(string message) : base(message) { }
		public RuntimeException(string message, Exception inner) : base(message, inner) { }
	}
	#endregion
}
