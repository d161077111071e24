using System;

namespace Dalledex.Core
{
    /// <summary>
    /// A unit that PluginService constructs, loads with the root provider, and disposes.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public interface IPlugin : IDisposable
    {
        /// <summary>
        /// True if the plugin is running
        /// </summary>
        bool Running { get; }

        /// <summary>
        /// Loads the plugin with the provider that it may take services from and offer them to.
        /// </summary>
        /// <returns>True if the plugin loaded; false, and PluginService disposes it.</returns>
        bool LoadPlugin(IDalledexRootServiceProvider provider);

        bool Start();

        bool Stop();
    }
}
