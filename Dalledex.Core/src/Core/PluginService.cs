/*
 * Finds, starts and tracks plugins, and resolves type names for them. Plugin metadata is read
 * inside a temporary AppDomain that is unloaded afterwards, so inspecting an assembly does not
 * keep it loaded in the calling domain. Running a plugin resolves its type through the
 * referenced-assembly table and the type cache. It then checks that every service the plugin
 * depends on can be obtained from the root provider through its generic GetService, constructs the
 * plugin with its parameterless constructor, loads it with that provider, and keeps the instance.
 * Each type runs at most once per service, and Dispose disposes every instance kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using System.IO;
using Dalledex.Core.Reflection;

namespace Dalledex.Core
{
	/// <summary>
	/// This class provides the work for finding plugins in an assembly and loading them.
	/// 
	/// It employs a separate AppDomain to do all the work so that the real appdomain can 
	/// retain its reference base.
	/// </summary>
	[CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 75, Notes = "Basic plugin framework tests use this extensively")]
	public class PluginService : IPluginService, ITypeResolutionService
	{
		#region Fields (6) 

		/// <summary>
		/// Holds the assemblies recorded by ReferenceAssembly, keyed by AssemblyName.FullName; the
		/// first entry for a name wins.
		/// </summary>
		private Dictionary<string, AssemblyName> _references;
		/// <summary>
		/// Holds the types found by GetType, keyed by Type.ToString(), which for a non-generic type
		/// is its full name.
		/// </summary>
		private Dictionary<string, Type> _cachedTypes;
		private IDalledexRootServiceProvider _serviceProvider;
		/// <summary>
		/// Holds the provider's parameterless GetService method, found once on its runtime type. It
		/// is closed over each dependency type with MakeGenericMethod, so it must be a generic
		/// method with one type parameter.
		/// </summary>
		private MethodInfo _serviceProviderGetServiceMethod;
		/// <summary>
		/// Keeps one instance per plugin type, in start order. Entries are never removed, so a
		/// stopped plugin still counts as running.
		/// </summary>
		private List<IPlugin> _pluginInstances;
		private bool _disposed;
		private List<string> _assembliesToIgnore;
		#endregion Fields 

		#region Constructors (1) 

		public PluginService(IDalledexRootServiceProvider parentProvider)
		{
			_references = new Dictionary<string, AssemblyName>();
			_cachedTypes = new Dictionary<string, Type>();

			_serviceProvider = parentProvider;
			_serviceProviderGetServiceMethod = _serviceProvider.GetType().GetMethod(
				"GetService", Type.EmptyTypes);

			_assembliesToIgnore = new List<string>();
			_pluginInstances = new List<IPlugin>();
		}
		#endregion Constructors 

		#region Properties (1) 

		/// <summary>
		/// Gets or sets the list of assemblies not to try and load plugins from.
		/// The file names are compared in lower case.
		/// </summary>
		public string[] AssembliesToIgnore
		{
			get { return _assembliesToIgnore.ToArray(); }
			set
			{
				_assembliesToIgnore.Clear();
				// Stored in lower case to match the lower-cased file names compared while
				// scanning. Entries are file names with extension, such as "foo.dll", not paths.
				foreach (string s in value) _assembliesToIgnore.Add(s.ToLower());
			}
		}
		#endregion Properties 

		#region IPluginService Interface Implementation
		/// <summary>
		/// Returns the IPlugin object (if one exists) for the specified PluginInformation 
		/// </summary>
		public IPlugin GetPlugin(PluginInformation plugin)
		{
			IPlugin found = null;
			// Types are compared exactly, so an instance of a derived type does not match. The
			// name is resolved again on every pass through GetType, and its cache keeps that
			// cheap. The method returns null when no instance matches or the name cannot be
			// resolved.
			foreach (IPlugin p in _pluginInstances)
			{
				if (p.GetType().Equals(GetType(plugin.FullyQualifiedTypeName)))
				{
					found = p;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Loads information about a plugin at the specific type
		/// </summary>
		/// <param name="assemblyPath">The path of the assembly containing the plugin</param>
		/// <returns>PluginInformation describing the plugin</returns>
		public PluginInformation LoadPluginInformation(string assemblyPath, String type)
		{
			return LoadPluginInformation(AssemblyName.GetAssemblyName(assemblyPath), type);
		}

		/// <summary>
		/// Loads information about a plugin at the specific type
		/// </summary>
		/// <param name="assembly">The assembly containing the plugin</param>
		/// <returns>PluginInformation describing the plugin</returns>
		public PluginInformation LoadPluginInformation(AssemblyName assembly, String type)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			// A fresh domain per call keeps the inspected assembly out of this domain. The
			// AssemblyQuery instance is created inside it from the Dalledex.Core assembly.
			AppDomain newDomain = AppDomain.CreateDomain("AssemblyQuery Loader");
			PluginInformation ret;
			try
			{
				AssemblyQuery runner = newDomain.CreateInstanceAndUnwrap(
					"Dalledex.Core", "Dalledex.Core.AssemblyQuery")
					as AssemblyQuery;

				ret = runner.GetPluginInformation(assembly, type);
			}
			finally
			{
				// Unloading discards everything the query loaded, also when the query throws; the
				// result has already come back to this domain by then.
				AppDomain.Unload(newDomain);
			}
			return ret;
		}

		/// <summary>
		/// Loads information about all plugins that the assembly contains
		/// </summary>
		public PluginInformationCollection LoadPluginInformations(AssemblyName assembly)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			AppDomain newDomain = AppDomain.CreateDomain("AssemblyQuery Loader");
			List<PluginInformation> pil;
			try
			{
				AssemblyQuery runner = newDomain.CreateInstanceAndUnwrap(
					"Dalledex.Core", "Dalledex.Core.AssemblyQuery")
					as AssemblyQuery;

				pil = runner.GetPluginInformations(assembly);
			}
			finally
			{
				AppDomain.Unload(newDomain);
			}
			// The list from the other domain is copied into a new collection here.
			PluginInformationCollection pic = new PluginInformationCollection();
			pic.Add(pil);
			return pic;
		}

		/// <summary>
		/// Searches the given directory and all subdirectories loading plugins as it goes.
		/// 
		/// This would be best run in a separate thread as any assemblies raising exceptions
		/// cause the library to fail with a MarshalByRef Exception thrown by 
		/// CreateInstanceAndUnwrap.
		/// </summary>
		public PluginInformationCollection LoadPluginInformations(string directory)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");

			PluginInformationCollection ret = new PluginInformationCollection();

			// A missing directory yields an empty collection rather than an error.
			if (!Directory.Exists(directory))
				return ret;
			DirectoryInfo di = new DirectoryInfo(directory);
			// Subdirectories are searched too. Each file is matched against AssembliesToIgnore by
			// name, not by path, so an ignored name is skipped in every folder.
			FileInfo[] files = di.GetFiles("*.dll", SearchOption.AllDirectories);
			foreach (FileInfo fi in files)
			{
				string fname = fi.Name.ToLower();
				if (_assembliesToIgnore.Contains(fname))
					continue;
				try
				{
					// GetAssemblyName throws BadImageFormatException for a DLL that is not a .NET
					// assembly, and such files are skipped. Any other exception ends the whole
					// scan.
					AssemblyName name = AssemblyName.GetAssemblyName(fi.FullName);
					ret.Add(LoadPluginInformations(name));
				}
				catch (BadImageFormatException) { }
			}
			return ret;
		}

		/// <summary>
		/// Runs the IPlugin described in the PluginInformation object
		/// </summary>
		public bool RunPlugin(PluginInformation plugin)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			if (plugin == null)
				return false;
			// Passing true means the plugin's own service dependencies are checked before it is
			// constructed.
			return RunPluginInternal(LoadType(plugin.TypeInformation), true);
		}

		/// <summary>
		/// Runs the IPlugin's contained in the PluginInformationCollection
		/// </summary>
		public bool RunPlugins(PluginInformationCollection plugins)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			if (plugins == null)
				return false;

			//Check if service dependencies exist
			foreach (TypeInformation ti in plugins.ServiceDependencies)
			{
				// The dependencies of the whole collection are checked before any plugin starts,
				// so a single missing service leaves every plugin unstarted.
				Type t = LoadType(ti);
				// Invokes GetService<T> for the dependency type; a null result means no service of
				// that type is registered.
				if (_serviceProviderGetServiceMethod.MakeGenericMethod(t).Invoke(_serviceProvider, null) == null)
					return false; // service needed, not found
			}

			bool ret = true;
			foreach (PluginInformation pi in plugins.Plugins)
			{
				// The &= operator does not short-circuit, so every plugin is attempted even after
				// one fails. Example: if the second of three plugins fails to load, the first and
				// third still run and the method returns false. Per-plugin dependency checks are
				// skipped because the loop above already covered them.
				ret &= RunPluginInternal(LoadType(pi.TypeInformation), false);
			}
			return ret;
		}

		/// <summary>
		/// Attempts to run a type transforming the type to an appropriate IPlugin automatically 
		/// loading the assembly if necessary.
		/// </summary>
		/// <typeparam name="T">The type of the type to search</typeparam>
		/// <returns>True if the plugin ran</returns>
		public virtual bool RunPlugin<T>()
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			return RunPluginInternal(typeof(T), true);
		}

		/// <summary>
		/// Attempts to run a type transforming the type to an appropriate IPlugin automatically 
		/// loading the assembly if necessary.
		/// </summary>
		/// <param name="assemblyFullQualifiedName">
		/// A Fully Qualified Name of the form 
		/// "Dalledex.GUI.Icons, Dalledex.GUI.Icons, Version=0.2.0.0, Culture=neutral, PublicKeyToken=..."
		/// </param>
		/// <returns>True if the plugin ran</returns>
		public bool RunPlugin(string assemblyFullQualifiedName)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			// Type.GetType resolves the name only through the runtime's normal loading, not
			// through the referenced-assembly table; RunReferencedPlugin uses that table instead.
			return RunPluginInternal(Type.GetType(assemblyFullQualifiedName), true);
		}

		/// <summary>
		/// References an assembly for later use (in resolving dependencies etc etc)
		/// </summary>
		/// <param name="name">The name of the assembly to reference</param>
		public void ReferenceAssembly(AssemblyName name)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			// A repeated name is ignored, so the first recorded CodeBase is kept.
			if (_references.ContainsKey(name.FullName))
				return;
			_references.Add(name.FullName, name);
		}

		/// <summary>
		/// References an assembly for later use (in resolving dependencies etc etc)
		/// </summary>
		/// <param name="pathToAssembly">The path of the assembly to reference</param>
		public void ReferenceAssembly(string pathToAssembly)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			AssemblyName name = AssemblyName.GetAssemblyName(pathToAssembly);
			ReferenceAssembly(name);
		}

		/// <summary>
		/// Transforms a type name found in an AppDomain's reference lists into an actual type
		/// and runs it.
		/// </summary>
		public bool RunReferencedPlugin(string typeName)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			// Resolves through this service's GetType, which falls back to every referenced
			// assembly.
			return RunPluginInternal(GetType(typeName), true);
		}

		/// <summary>
		/// Loads a type from the given information, loading the assembly if necessary, but
		/// not running the plugin
		/// </summary>
		/// <param name="typeInformation">The type and the assembly it is in</param>
		public Type LoadType(TypeInformation typeInformation)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");

			// Referencing first makes the assembly available to the GetType scan below. The lookup
			// itself goes by type name across all references and is not limited to this assembly.
			ReferenceAssembly(typeInformation.AssemblyName);

			return GetType(typeInformation.FullyQualifiedTypeName);
		}

		private bool RunPluginInternal(Type pluginType, bool checkDependencies)
		{
			if (_disposed) throw new ObjectDisposedException("PluginService");
			if (pluginType == null)
				return false;
			// Check if this plugintype is already running
			foreach (IPlugin p in _pluginInstances)
			{
				Type ptype = p.GetType();
				// Matching is by exact type, and an existing instance counts as success whether or
				// not it is still running.
				if (ptype.Equals(pluginType))
				{
					return true; //Plugin is already running, or has been stopped at least
				}
			}

			// ok, so the plugin was not found.. so we check the ServiceDependencies
			if (checkDependencies)
			{
				// PluginInformation reads the dependencies from the type itself.
				PluginInformation pi = new PluginInformation(pluginType);
				foreach (TypeInformation ti in pi.ServiceDependencies)
				{
					Type t = LoadType(ti);
					if (_serviceProviderGetServiceMethod.MakeGenericMethod(t).Invoke(_serviceProvider, null) == null)
						return false; // service needed, not found
				}
			}

			// Plugins need a public parameterless constructor, and without one the run returns
			// false. The type must also implement IPlugin, or the cast below throws.
			ConstructorInfo ci = pluginType.GetConstructor(Type.EmptyTypes);
			if (ci == null)
				return false;

			IPlugin plugin = (IPlugin)ci.Invoke(null);
			if (plugin == null)
				return false;
			if (!plugin.LoadPlugin(_serviceProvider))
			{
				// A plugin that fails to load is disposed and not kept, so a later attempt
				// constructs a fresh instance.
				plugin.Dispose();
				return false;
			}

			// Only plugins that loaded are recorded, and this list is what stops the same type
			// from starting twice.
			_pluginInstances.Add(plugin);

			return true;
		}
		#endregion 

		#region ITypeResolutionService Interface Implementation
		/// <summary>
		/// Returns an assembly with the given name, or null if it cannot be found and
		/// throwOnError is false.
		/// </summary>
		public Assembly GetAssembly(AssemblyName name, bool throwOnError)
		{
			try
			{
				// The search order is the executing assembly itself, then referenced assemblies by
				// their CodeBase, then the assemblies the executing assembly references.
				if (Assembly.GetExecutingAssembly().GetName().FullName == name.FullName)
					return Assembly.GetExecutingAssembly();
				if (_references.ContainsKey(name.FullName))
				{
					Assembly assembly = Assembly.LoadFrom(_references[name.FullName].CodeBase);
					if (assembly != null) return assembly;
				}
				AssemblyName[] names = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
				foreach (AssemblyName refName in names)
				{
					if (refName.FullName == name.FullName)
					{
						// These names carry no CodeBase, so they are loaded by name.
						Assembly assembly = Assembly.Load(refName);
						if (assembly != null) return assembly;
					}
				}
			}
			catch
			{
				// A failure during the lookup is rethrown only when asked. Otherwise it becomes a
				// null result, as does a name that matches nowhere.
				if (throwOnError) throw;
			}
			return null;
		}

		/// <summary>
		/// Returns an assembly with the given name, or null if it cannot be found.
		/// </summary>
		public Assembly GetAssembly(AssemblyName name)
		{
			return GetAssembly(name, false);
		}

		/// <summary>
		/// Returns the path to the assembly, or null if no path can be found
		/// </summary>
		public string GetPathOfAssembly(AssemblyName name)
		{
			// Only referenced assemblies have a recorded location; any other name gives null.
			if (!_references.ContainsKey(name.FullName))
				return null;
			return _references[name.FullName].CodeBase;
		}

		/// <summary>
		/// Returns a type with the given name, loading types from appropriate assemblies if necessary.
		/// </summary>
		public Type GetType(string name, bool throwOnError, bool ignoreCase)
		{
			Type t;
			// The runtime's own lookup goes first, without throwing, so assembly-qualified names
			// and already loaded types resolve directly.
			t = Type.GetType(name, false, ignoreCase);
			// The cache is checked next, and that lookup is case-sensitive even when ignoreCase is
			// true.
			if (t == null && !_cachedTypes.TryGetValue(name, out t))
			{
				// Referenced assemblies are scanned in dictionary order, and the first one
				// containing the name wins; throwOnError throws only once none of them holds it.
				foreach (AssemblyName an in _references.Values)
				{
					Assembly assembly = GetAssembly(an);
					if (assembly == null)
						continue;
					if ((t = assembly.GetType(name, false, ignoreCase)) != null)
						break;
				}
				if (t == null && throwOnError)
					throw new TypeLoadException("Could not find type " + name + " in the referenced assemblies.");
			}
			// Every result is cached, whichever step found it; null is not cached.
			CacheType(t);
			return t;
		}

		/// <summary>
		/// Returns a type with the given name, loading types from appropriate assemblies if necessary.
		/// </summary>
		public Type GetType(string name, bool throwOnError)
		{
			return GetType(name, throwOnError, false);
		}

		/// <summary>
		/// Returns a type with the given name, loading types from appropriate assemblies if necessary.
		/// This version will not throw an exception if th types or the assembly containing the
		/// assembly cannot be found.
		/// </summary>
		public Type GetType(string name)
		{
			return GetType(name, false, false);
		}
		#endregion
		#region IDisposable Interface Implementation
		/// <summary>
		/// Finalizer
		/// </summary>
		~PluginService()
		{
			Dispose(false);
		}

		/// <summary>
		/// Implements disposal pattern.
		/// 
		/// See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconfinalizedisposemethods.asp
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose disposes the plugins, because on the finalizer path those
			// managed objects may already be finalized. Afterwards every public entry that checks
			// the flag throws ObjectDisposedException.
			if (disposing)
			{
				// The list is not cleared, so the disposed instances stay in it.
				foreach (IPlugin p in _pluginInstances)
					p.Dispose();
			}
			_disposed = true;
		}

		/// <summary>
		/// Public method for disposing of this service, and all its children.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		#region Private Methods (1) 

		private void CacheType(Type type)
		{
			if (type == null) return;
			// Keyed by ToString so the cache lookup in GetType matches a plain full name; a type
			// that is already cached is left as it is.
			if (!_cachedTypes.ContainsKey(type.ToString()))
				_cachedTypes.Add(type.ToString(), type);
		}
		#endregion 
	}
}
