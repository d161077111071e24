/*
 * The framework's start. It answers service requests from the containers it creates, in creation
 * order, the first of them its own, which offers its PluginService as IPluginService and as
 * ITypeResolutionService. Its constructor then loads the plugins that the start-up configuration
 * names, stage by stage, and raises PluginLoadException for any that do not run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Dalledex.Core
{
    [CompletionStatus(DevelopmentState.Complete)]
    public class DalledexRootServiceProvider : IDalledexRootServiceProvider, IDisposable
    {
        /// <summary>
        /// GetService and ListServices search this list front to back, so a container created
        /// earlier shadows a later one that offers the same type.
        /// </summary>
        private List<IDalledexServiceContainer> _containers;
        private PluginService _pluginService;

        /// <summary>
        /// The configuration is read only during construction and is not kept.
        /// </summary>
        public DalledexRootServiceProvider(IPluginStartupConfiguration configuration)
        {
            _containers = new List<IDalledexServiceContainer>();
            // The PluginService gets this provider before any container exists.
            _pluginService = new PluginService(this);

            // This container is searched first, so a later container that offers IPluginService or
            // ITypeResolutionService never replaces PluginService for the unnamed GetService.
            IDalledexServiceContainer container = CreateContainer();
            container.AddService<IPluginService>(_pluginService);
            // One object is registered under two service types, so both lookups return the same
            // instance.
            container.AddService<ITypeResolutionService>(_pluginService);

            // Plugins load only after both registrations, so a plugin that asks this provider for
            // IPluginService while loading finds it.
            LoadPlugins(configuration);
        }

        /// <summary>
        /// Each call appends a new container to the end of the search order and hands it this
        /// provider.
        /// </summary>
        public IDalledexServiceContainer CreateContainer()
        {
            IDalledexServiceContainer container = new DalledexServiceContainer(this);
            _containers.Add(container);
            return container;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing if the container is
        /// absent.
        /// </summary>
        public void RemoveContainer(IDalledexServiceContainer container)
        {
            _containers.Remove(container);
        }

        /// <summary>
        /// Returns null when no container offers the type.
        /// </summary>
        public T GetService<T>() where T : class
        {
            foreach (IDalledexServiceContainer container in _containers)
            {
                T service = container.GetService<T>();
                if (service != null)
                    return service;
            }
            return null;
        }

        /// <summary>
        /// Same first-match search as the unnamed overload, applied to the name.
        /// </summary>
        public T GetService<T>(string name) where T : class
        {
            foreach (IDalledexServiceContainer container in _containers)
            {
                T service = container.GetService<T>(name);
                if (service != null)
                    return service;
            }
            return null;
        }

        /// <summary>
        /// Names are concatenated in search order, so a name offered by two containers appears
        /// twice. With no matches the result is an empty array, not null.
        /// </summary>
        public string[] ListServices<T>() where T : class
        {
            List<string> names = new List<string>();
            foreach (IDalledexServiceContainer container in _containers)
            {
                // An inactive container lists nothing.
                string[] containerNames = container.ListServices<T>();
                if (containerNames != null)
                    names.AddRange(containerNames);
            }
            return names.ToArray();
        }

        private void LoadPlugins(IPluginStartupConfiguration configuration)
        {
            PluginLoadMethod loadMethod = configuration.LoadMethod;
            // The ignore list and the references are set before the first stage, so every stage
            // loads with them in place.
            _pluginService.AssembliesToIgnore = configuration.GetAssembliesToIgnore();
            foreach (string reference in configuration.References)
                _pluginService.ReferenceAssembly(reference);

            // Stages run in ascending order, and all of stage 0 has run before stage 1 begins. The
            // first plugin that does not run throws, so the rest of its stage and every later
            // stage stay unloaded.
            for (int stage = 0; stage < configuration.NumberOfStages; stage++)
            {
                // A load method outside these three cases matches no branch, so each stage loads
                // nothing.
                switch (loadMethod)
                {
                    case PluginLoadMethod.StagedLoadingByDirectories:
                        // Each directory's plugins are gathered and then run as one collection. A
                        // single false from RunPlugins stops the start.
                        foreach (string directory in configuration.GetDirectoriesForStage(stage))
                        {
                            if (!_pluginService.RunPlugins(_pluginService.LoadPluginInformations(directory)))
                                throw new PluginLoadException("The plugins of the directory [" + directory + "] did not run");
                        }
                        break;
                    case PluginLoadMethod.StagedLoadingByFullyQualifiedTypes:
                        // The two type-based modes read the same stage lists and differ only in
                        // which PluginService method receives each name.
                        foreach (string plugin in configuration.GetPluginsForStage(stage))
                        {
                            if (!_pluginService.RunPlugin(plugin))
                                throw new PluginLoadException("The plugin [" + plugin + "] did not run");
                        }
                        break;
                    case PluginLoadMethod.StagedLoadingByTypes:
                        foreach (string plugin in configuration.GetPluginsForStage(stage))
                        {
                            if (!_pluginService.RunReferencedPlugin(plugin))
                                throw new PluginLoadException("The plugin [" + plugin + "] did not run");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Disposes the PluginService, which disposes the plugins.
        /// </summary>
        public void Dispose()
        {
            _pluginService.Dispose();
        }
    }
}
