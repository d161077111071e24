using System;

namespace Dalledex.Core
{
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 0, Notes="Unit tests based off ServicePluginBase.  Should this be removed in favor of ServicePluginBase?")]
    public abstract class PluginBase : IPlugin, IDisposable
    {
        private IDalledexRootServiceProvider _serviceProvider;
        private bool _disposed;

        public IDalledexRootServiceProvider ServiceProvider
        {
            get 
            {
                // After Dispose the provider is no longer handed out.
                if (_disposed)
                    throw new ObjectDisposedException("PluginBase");

                return _serviceProvider; 
            }
        }

        /// <summary>
        /// True if the plugin is active, otherwise false.
        /// </summary>
        public virtual bool Running
        {
            get { return true; }
        }

        /// <summary>
        /// Loads the plugin.
        /// </summary>
        /// <returns>True if the plugin loaded successfully and is ready to start.  False if the plugin failed to load.</returns>
        public virtual bool LoadPlugin(IDalledexRootServiceProvider provider)
        {
            if (_disposed)
                throw new ObjectDisposedException("PluginBase");

            // The single-argument load always asks for activation.
            return LoadPlugin(provider, true);
        }

        /// <summary>
        /// Loads the plugin.
        /// </summary>
        /// <returns>True if the plugin loaded successfully and is ready to start.  False if the plugin failed to load.</returns>
        public virtual bool LoadPlugin(IDalledexRootServiceProvider provider, bool activate)
        {
            if (_disposed)
                throw new ObjectDisposedException("PluginBase");

            _serviceProvider = provider;
            return true;
        }

        /// <summary>
        /// Starts the plugin.  When this is called, the plugin can offer services to the ServiceProvider
        /// </summary>
        /// <returns>True if the plugin started successfully and is ready to provide services.  False if the plugin failed to start.</returns>
        public virtual bool Start()
        {
            return true;
        }

        /// <summary>
        /// Stops the plugin.
        /// </summary>
        public virtual bool Stop()
        {
            return false;
        }

        /// <summary>
        /// Finalizes the PluginBase object.
        /// </summary>
        ~PluginBase()
        {
            // Called from the finalizer with false, so overrides must not touch other managed
            // objects on that path.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Disposal has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected PluginBase()
        {
            
        }
    }
}
