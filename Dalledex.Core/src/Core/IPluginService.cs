/*
 * Declares the plugin operations reached through the service: reading PluginInformation from an
 * assembly, a path or a directory, running one plugin or a collection, referencing assemblies and
 * resolving types from TypeInformation.
 */
using System;
using System.Reflection;
using Dalledex.Core.Reflection;

namespace Dalledex.Core
{
    /// <summary>
    /// Finds, runs and keeps plugins; implemented by PluginService.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public interface IPluginService : IDisposable
    {
        /// <summary>
        /// The root provider sets this from the start-up configuration before any plugin loads.
        /// </summary>
        string[] AssembliesToIgnore { get; set; }

        IPlugin GetPlugin(PluginInformation plugin);
        PluginInformation LoadPluginInformation(string assemblyPath, String type);
        PluginInformation LoadPluginInformation(AssemblyName assembly, String type);
        PluginInformationCollection LoadPluginInformations(AssemblyName assembly);
        PluginInformationCollection LoadPluginInformations(string directory);
        bool RunPlugin(PluginInformation plugin);
        /// <summary>
        /// Reports one bool for the whole collection.
        /// </summary>
        bool RunPlugins(PluginInformationCollection plugins);
        bool RunPlugin<T>();
        bool RunPlugin(string assemblyFullQualifiedName);
        void ReferenceAssembly(AssemblyName name);
        void ReferenceAssembly(string pathToAssembly);
        bool RunReferencedPlugin(string typeName);
        Type LoadType(TypeInformation typeInformation);
    }
}
