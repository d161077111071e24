namespace Dalledex.Core
{
    /// <summary>
    /// The settings that DalledexRootServiceProvider starts the plugins from; stages are indexed
    /// from 0 to NumberOfStages - 1.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public interface IPluginStartupConfiguration
    {
        PluginLoadMethod LoadMethod { get; }
        /// <summary>
        /// Paths of the assemblies to reference before the plugins load.
        /// </summary>
        string[] References { get; }
        int NumberOfStages { get; }
        string[] GetPluginsForStage(int stage);
        string[] GetDirectoriesForStage(int stage);
        string[] GetAssembliesToIgnore();
    }
}
