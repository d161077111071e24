/*
 * Collects chunks of script source, compiles them together into an in-memory assembly, then
 * reflects over the result. Add builds each chunk from optional imports and an optional class
 * wrapper taken from the current language, and records how many lines it placed before the user's
 * code. Compile subtracts that count from each error line. Reset rebuilds the reference list and
 * forgets the compiled assembly, so Compile must succeed again before RunStaticMethod,
 * CreateInstance or the Get methods work.
 */
using Dalledex.Scripting.Languages;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Dalledex.Scripting
{
	internal class ScriptEngine : IScriptEngine
	{
		#region Members
		/// <summary>
		/// This is null until a Compile succeeds, and both Reset and a failed Compile set it back
		/// to null.
		/// </summary>
		private Assembly _compiledAssembly;
		private IScriptLanguage _language;
		private List<string> _registeredAssemblies;
		private List<string> _code;
		/// <summary>
		/// Holds the number of lines the latest Add placed before the user's code. Add resets it to
		/// zero on each call.
		/// </summary>
		private int _lineNumberOffset;
		/// <summary>
		/// These imports are used only when Add is called with addUsingStatements. Reset leaves
		/// this list alone.
		/// </summary>
		private List<string> _namespacesToAdd;
		#endregion

		#region IScriptEngine Members
		public IList<string> NamespacesToAdd
		{
			get { return _namespacesToAdd; }
		}

		public IScriptLanguage Language
		{
			get { return _language; }
			set
			{
				if (value == null)
					throw new NullReferenceException("value");
				_language = value;

				if (_language.CodeDomProvider == null)
					throw new LanguageNotSupportedException("Generating the " + value.ToString() + " CodeDomProvider resulted in an unknown error.");
			}
		}

		public int LineNumberOffset
		{
			get { return _lineNumberOffset; }
			set { _lineNumberOffset = value; }
		}

		public IList<string> ReferencedAssemblies
		{
			get { return _registeredAssemblies; }
		}

		#region Constructor
		public ScriptEngine(IScriptLanguage language)
		{
			// Initialize our code
			_namespacesToAdd = new List<string>();
			// The lists must exist before Reset runs, because Reset clears and refills the
			// reference list.
			_code = new List<string>();
			_registeredAssemblies = new List<string>();

			// Initialize our required assemblies
			Reset();

			//set the language
			Language = language;
		}

		public ScriptEngine()
			: this(new Dalledex.Scripting.Languages.CSharp(false))
		{
		}
		#endregion

		public void Add(string code, bool addUsingStatements, bool wrapInClassDefinition, string className)
		{
			StringBuilder generatedCode = new StringBuilder();
			string[] lines;
			string wrapper;

			_lineNumberOffset = 0;

			if (addUsingStatements)
			{
				foreach (string s in _namespacesToAdd)
					generatedCode.Append(_language.FormatUsingStatement(s));
			}

			// Counts the import lines. Each import ends with a newline, so the split yields one
			// empty trailing piece: two imports split into three pieces and give an offset of 2.
			lines = generatedCode.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
			if (lines.Length > 1)
			{
				_lineNumberOffset = (lines.Length - 1);
			}

			if (wrapInClassDefinition)
			{
				wrapper = _language.WrapInClass(className, "||||||||||");
				lines = wrapper.Split(new string[] { "||||||||||" }, StringSplitOptions.None);
				wrapper = lines[0];
				lines = wrapper.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
				_lineNumberOffset += (lines.Length - 1);

				generatedCode.Append(_language.WrapInClass(className, code));
			}
			else
				generatedCode.Append(code);



			_code.Add(generatedCode.ToString());
		}

		public void AddFromFile(string filename, bool addUsingStatements, bool wrapInClassDefinition, string className)
		{
			try
			{
				// Only a missing directory or file becomes a CompileException; other I/O errors
				// pass through unchanged.
				this.AddFromStream(File.OpenText(filename), true, addUsingStatements, wrapInClassDefinition, className);
			}
			catch (DirectoryNotFoundException ex)
			{
				throw new CompileException("Unable to load script from file [" + filename + "]", ex);
			}
			catch (FileNotFoundException ex)
			{
				throw new CompileException("Unable to load script from file [" + filename + "]", ex);
			}
		}

		public void AddFromStream(StreamReader stream, bool close, bool addUsingStatements, bool wrapInClassDefinition, string className)
		{
			this.Add(stream.ReadToEnd(), addUsingStatements, wrapInClassDefinition, className);

			if (close)
				stream.Close();
		}

		public object RunStaticMethod(string className, string function, params object[] arguments)
		{
			Type type;
			MethodInfo info;

			if (_compiledAssembly == null)
				throw new CompileException("The system is not yet compiled.");

			try
			{
				// Assembly.GetType needs the full type name. Classes made by the wrapper have no
				// namespace, so their plain name is enough.
				type = _compiledAssembly.GetType(className);
			}
			catch (Exception ex)
			{
				throw new RuntimeException("Cannot find the correct assembly '" + className + "'." + Environment.NewLine + ex.Message, ex);
			}

			try
			{
				info = type.GetMethod(function);
			}
			catch (Exception ex)
			{
				string items = Environment.NewLine + "Found Items: ";
				foreach (Type t in _compiledAssembly.GetTypes())
					items += (t.ToString() + " ");

				throw new RuntimeException("Cannot find the correct class or module '" + className + "'." + Environment.NewLine + ex.Message + items, ex);
			}

			try
			{
				// The target is null, so only static methods can be run. Any failure, including an
				// exception thrown by the script, becomes a RuntimeException.
				return info.Invoke(null, arguments);
			}
			catch (Exception ex)
			{
				throw new RuntimeException("Calling function " + className + "." + function + "() failed." + Environment.NewLine + ex.Message, ex);
			}
		}

		public T RunStaticMethod<T>(string className, string function, params object[] arguments)
		{
			return (T)RunStaticMethod(className, function, arguments);
		}

		public IScriptObject CreateInstance(string className, params object[] constructorArguments)
		{
			if (_compiledAssembly == null)
				throw new CompileException("The system is not yet compiled.");

			// The constructor is chosen by the argument list, and a type that is not found gives
			// null.
			object instance = _compiledAssembly.CreateInstance(className, false, BindingFlags.CreateInstance, null, constructorArguments, null, null);
			if (instance == null)
				return null;
			else
				return new ScriptObject(instance);
		}

		public void AddReference(string assembly)
		{
			ReferencedAssemblies.Add(assembly);
		}

		public void AddReferenceFile(string assemblyName, string assemblyShortFileName)
		{
			// Loads the named assembly and adds the full path of the file with the given short
			// name. For example, AddReferenceFile("Foo") looks for "Foo.dll" inside assembly Foo.
			Assembly assembly = Assembly.LoadWithPartialName(assemblyName);
			ReferencedAssemblies.Add(assembly.GetModule(assemblyShortFileName).FullyQualifiedName);
		}

		public void AddReferenceFile(string assemblyName)
		{
			AddReferenceFile(assemblyName, assemblyName + ".dll");
		}

		public void Reset()
		{
			Assembly entryAssembly;
			AssemblyName[] referencedAssemblyNames;
			Module[] referencedModules;

			_code.Clear();
			// References are rebuilt from scratch: the entry assembly's path, its modules' paths,
			// then the path of each assembly it references, each loaded to learn its location.
			ReferencedAssemblies.Clear();

			entryAssembly = Assembly.GetEntryAssembly();

			// Get a list of our referenced assemblies
			referencedAssemblyNames = entryAssembly.GetReferencedAssemblies();
			referencedModules = entryAssembly.GetModules();

			ReferencedAssemblies.Add(entryAssembly.Location);

			foreach (Module module in referencedModules)
				ReferencedAssemblies.Add(module.FullyQualifiedName);

			// Add them to our list
			foreach (AssemblyName referencedName in referencedAssemblyNames)
			{
				Assembly referencedAssembly = Assembly.Load(referencedName.FullName);
				ReferencedAssemblies.Add(referencedAssembly.Location);
			}

			_compiledAssembly = null;
		}
		/// <summary>
		/// Drops only the source; the references and the compiled assembly stay usable until the
		/// next Compile.
		/// </summary>
		public void ResetCode()
		{
			_code.Clear();
		}

		public void Compile()
		{
			CompilerParameters cp;
			CompilerResults cr;
			CompileError[] compileErrors;
			string errors;
			CompileError ce;

			string[] required = _registeredAssemblies.ToArray();

			// Set our parameters
			cp = new CompilerParameters(required);
			cp.GenerateInMemory = true;
			cp.GenerateExecutable = false;
			cp.IncludeDebugInformation = true;
			cp.CompilerOptions = _language.CompilerOptions;
			// Temporary files go to the system temp folder, and the false argument means they are
			// not kept.
			cp.TempFiles = new TempFileCollection(Path.GetTempPath(), false);
			cp.TreatWarningsAsErrors = false;

			string[] sources = _code.ToArray();

			// Compile the code
			try
			{
				cr = _language.CodeDomProvider.CompileAssemblyFromSource(cp, sources);
			}
			catch (Exception ex)
			{
				throw (new CompileException("Referencing the compiler assemblies failed: " + ex.Message, ex));
			}

			if (cr == null)
				throw new CompileException("An unknown assembly reference was made.");

			// Check for any errors; warnings alone do not fail the compile, as
			// TreatWarningsAsErrors is off, but an error lists them with the errors
			if (cr.Errors.HasErrors)
			{
				compileErrors = new CompileError[cr.Errors.Count];
				errors = "";

				for (int i = 0; i < cr.Errors.Count; i++)
				{
					ce = new CompileError(cr.Errors[i].ErrorNumber, (cr.Errors[i].Line - _lineNumberOffset), cr.Errors[i].ErrorText);
					compileErrors.SetValue(ce, i);
					errors += (ce.ToString() + Environment.NewLine);
				}

				_compiledAssembly = null;
				// The message lists every error, and the array lets callers read them one at a
				// time.
				throw (new CompileException(errors, null, compileErrors));
			}

			// Compile succeeded, so save the assembly
			_compiledAssembly = cr.CompiledAssembly;
		}

		public MethodInfo[] GetMethods(string module)
		{
			if (_compiledAssembly == null)
				throw new Exception("The system is not yet compiled.");

			// The type lookup ignores case and throws when the type is absent, unlike GetType,
			// which returns null.
			return _compiledAssembly.GetType(module, true, true).GetMethods();

		}

		public Type[] GetTypes()
		{
			if (_compiledAssembly == null)
				throw new Exception("The system is not yet compiled.");

			return _compiledAssembly.GetTypes();
		}

		public Type GetType(string type)
		{
			if (_compiledAssembly == null)
				throw new Exception("The system is not yet compiled.");

			return _compiledAssembly.GetType(type, false, true);
		}

		public PropertyInfo[] GetProperties(string module)
		{
			if (_compiledAssembly == null)
				throw new Exception("The system is not yet compiled.");

			return _compiledAssembly.GetType(module, true, true).GetProperties();
		}
		#endregion
	}
}
