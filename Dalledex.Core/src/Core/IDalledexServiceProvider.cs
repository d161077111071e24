using System;

namespace Dalledex.Core
{
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=25, Notes="Named queries not tested")]
    public interface IDalledexServiceProvider
    {
        /// <summary>
        /// Returns a service, and if this is a new instance, injects it with the
        /// services it needs.
        /// 
        /// Internally, this will call the registered callback, calling the constructor
        /// as needed, and then fulfilling all ServiceRequirements.
        /// </summary>
        /// <typeparam name="T">Type of service to retrieve</typeparam>
        /// <returns>Instance of the type, or Null if not while Named instance was not possible</returns>
        T GetService<T>() where T: class;
        /// <summary>
        /// Named lookup selects one of several registrations of the same service type; the name
        /// should come from ListServices for that type.
        /// </summary>
        T GetService<T>(string name) where T: class;
        /// <summary>
        /// Lists the names under which services of type T are registered, so a caller can pick one
        /// for the named GetService overload.
        /// </summary>
        string[] ListServices<T>() where T: class;
    }

    /// <summary>
    /// A provider that services are added to, under a type and optionally a name; while Active is
    /// false it hides every service.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public interface IDalledexServiceContainer : IDalledexServiceProvider
    {
        bool Active { get; set; }
        void AddService<T>(DalledexServiceCreatorCallback<T> callback);
        void AddService<T>(DalledexServiceCreatorCallback<T> callback, string name);
        void AddService<T>(T service);
        void AddService<T>(T service, string name);
    }

    /// <summary>
    /// The provider at the root, which answers from the containers it creates for the plugins.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public interface IDalledexRootServiceProvider : IDalledexServiceProvider
    {
        IDalledexServiceContainer CreateContainer();
        void RemoveContainer(IDalledexServiceContainer container);
    }

    /// <summary>
    /// Chooses how plugin assemblies are found and which hint identifies them; only the directory
    /// method carries test coverage.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 25, Notes="Only testing load by directories")]
    public enum PluginLoadMethod
    {
        /// <summary>
        /// Don't load plugins.  This is typically only used during unit testing
        /// </summary>
        DoNotLoadPlugins,
        /// <summary>
        /// Recommended approach that first loads and instances types with "Plugin" in their short name
        /// and then reflects across the object to resolve all plugins that are service providers
        /// resolving all loads of types across your plugins that may contain services compatible
        /// with these service providers.  The hinting types will be fully qualified name.
        /// 
        /// Hints are typically GUIDS
        /// </summary>
        StagedLoadingByFullyQualifiedTypes,
        /// <summary>
        /// Same as StagedLoadingByFullyQualifiedTypes, but it uses the short names of
        /// types to create a hint.  Since two plugins could be at different depths in
        /// a directory, this approach is NOT recommended for release code.
        /// </summary>
        StagedLoadingByTypes,
        /// <summary>
        /// Same as StagedLoadingByFullyQualifiedTypes, but it uses the directories that
        /// contain the plugin assemblies to create a load "hint" whereby you can pick
        /// a specific directory for your plugins to load.
        /// </summary>
        StagedLoadingByDirectories,
    }

    /// <summary>
    /// Factory invoked by the provider to build a service on demand; it receives the root provider
    /// so the new instance can resolve its own dependencies.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=0, Notes="Untested directly, but used for plugins during tests")]
    public delegate T DalledexServiceCreatorCallback<T>(IDalledexRootServiceProvider rootProvider);
}
