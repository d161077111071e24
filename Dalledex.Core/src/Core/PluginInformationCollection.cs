/*
 * Keeps plugins in an order where each one follows the plugins that expose services it depends on.
 * It also pools every exposed service and tracks the dependencies that were not matched when they
 * were checked. Every overload feeds Add(PluginInformation) one plugin at a time, so the order of
 * adding shapes the result. The getters return copies.
 */
using System;
using System.Collections.Generic;

namespace Dalledex.Core
{
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 60)]
    public class PluginInformationCollection
    {
        /// <summary>
        /// Holds services from every added plugin; AddRange keeps duplicates.
        /// </summary>
        private List<Reflection.TypeInformation> _exposedServices;
        /// <summary>
        /// Holds dependencies that no plugin exposed when they were checked.
        /// </summary>
        private List<Reflection.TypeInformation> _serviceDependencies;
        private List<PluginInformation> _pluginInformations;

        public PluginInformationCollection()
        {
            _exposedServices = new List<Reflection.TypeInformation>();
            _serviceDependencies = new List<Reflection.TypeInformation>();
            _pluginInformations = new List<PluginInformation>();
        }

        public Reflection.TypeInformation[] ExposedServices
        {
            get { return _exposedServices.ToArray(); }
        }

        public Reflection.TypeInformation[] ServiceDependencies
        {
            get { return _serviceDependencies.ToArray(); }
        }

        public PluginInformation[] Plugins
        {
            get
            {
                PluginInformation[] information = new PluginInformation[_pluginInformations.Count];
                _pluginInformations.CopyTo(information, 0);
                return information;
            }
        }

        public void Add(ICollection<PluginInformation> plugins)
        {
            foreach (PluginInformation information in plugins)
                Add(information);
        }

        public void Add(PluginInformationCollection plugins)
        {
            foreach (PluginInformation information in plugins.Plugins)
                Add(information);
        }

        public void Add(PluginInformation plugin)
        {
            // With no plugins yet, every dependency of the first one is outstanding.
            if (_pluginInformations.Count == 0)
            {
                _exposedServices.AddRange(plugin.ExposedServices);
                _serviceDependencies.AddRange(plugin.ServiceDependencies);
                _pluginInformations.Add(plugin);
                return;
            }

            ICollection<Reflection.TypeInformation> services = plugin.ExposedServices;
            List<Reflection.TypeInformation> dependencies = new List<Reflection.TypeInformation>(plugin.ServiceDependencies);

            _exposedServices.AddRange(services);

            // process the new one against the current list
            for (int i = 0; i < _serviceDependencies.Count; i++)
            {
                // Drops outstanding dependencies that the new plugin now provides.
                Reflection.TypeInformation info = _serviceDependencies[i];
                if (services.Contains(info))
                {
                    _serviceDependencies.Remove(info);
                    // After a removal the next item shifts into slot i, and stepping back keeps it
                    // from being skipped.
                    i--;
                }   
            }
            // process the current list against the new one
            for (int i = 0; i < dependencies.Count; i++)
            {
                // Drops new dependencies that are already outstanding, so they are not added twice
                // and play no part in placing the plugin.
                Reflection.TypeInformation info = dependencies[i];
                if (_serviceDependencies.Contains(info))
                {
                    dependencies.RemoveAt(i);
                    i--;
                }
            }

            // now we have some processed lists, so if there are no dependencies left, we can slide this one to the top
            // of the list and call it a day.
            if (dependencies.Count == 0)
            {
                // The plugin depends on no existing plugin, so it goes first.
                _pluginInformations.Insert(0, plugin);
                return;
            }

            // now the "sliding" process
            int maxIndex = -1;
            while (dependencies.Count > 0)
            {
                int lastIndex = dependencies.Count - 1;
                Reflection.TypeInformation info = dependencies[lastIndex];
                // go through the list of dependencies, remove the last one in the list
                int index = -1;
                // Only the first plugin exposing the service counts, because the loop stops once
                // index is set.
                for (int i = 0; i < _pluginInformations.Count && index == -1; i++)
                {
                    // search for a matching info in the exposed services from the plugin information
                    foreach (Reflection.TypeInformation information in _pluginInformations[i].ExposedServices)
                    {
                        if (information.Equals(info))
                        {
                            index = i;
                            break;
                        }
                    }
                }
                // An unmatched dependency becomes outstanding, while a matched one moves the
                // insertion point past its provider.
                if( -1 == index )
                    _serviceDependencies.Add(info);
                else
                    maxIndex = Math.Max(maxIndex, index);

                dependencies.RemoveAt(lastIndex);
            }

            // For example, with [A, B, C] where the new plugin needs services from A (0) and B
            // (1), maxIndex is 1 and the result is [A, B, new, C].
            _pluginInformations.Insert(maxIndex+1, plugin);
        }
    }
}
