/*
 * Gives plugins that offer services a shared lifecycle around one service container. LoadPlugin
 * stores the root provider and asks it for a new container. It then lets the derived class
 * register its services into that container through RegisterServices, and finally calls Start.
 * Start and Stop keep the running flag and the container's Active flag in step, and both need a
 * prior LoadPlugin. Every public entry except Running throws ObjectDisposedException once
 * disposed, and Dispose deactivates the container and removes it from the provider.
 */
using System;

namespace Dalledex.Core
{
    /// <summary>
    /// A convenience class for plugins that define services
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 80, Notes = "Start/Stop of services untested")]
    public abstract class ServicePluginBase : IPlugin
    {
        #region Fields (5) 

        /// <summary>
        /// Set by Start and cleared by Stop; Running reads it.
        /// </summary>
        private bool _active;
        private bool _disposed;
        /// <summary>
        /// Set at the top of LoadPlugin, before registration, so it stays true even when
        /// RegisterServices later returns false.
        /// </summary>
        private bool _initialized;
        private IDalledexRootServiceProvider _serviceProvider;
        /// <summary>
        /// Created for this plugin by the root provider during LoadPlugin, and null until then.
        /// </summary>
        private IDalledexServiceContainer _serviceContainer;
        #endregion Fields 

        #region Methods (6) 

        // Protected Methods (2) 

        /// <summary>
        /// Derived classes must implement this to register their services with the provided IDalledexServiceContainer
        /// </summary>
        /// <param name="serviceContainer">The container to register the services with.</param>
        /// <returns>True if the services are registered without issue, otherwise False.</returns>
        protected abstract bool RegisterServices(IDalledexServiceContainer serviceContainer);

        /// <summary>
        /// Follows the standard dispose pattern. Only an explicit Dispose (disposing true) touches
        /// the container and provider, because on the finalizer path those managed objects may
        /// already be finalized. The flag is set on both paths, so a second call does nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // A plugin that was never loaded has no container to release.
                if (disposing && _serviceContainer != null)
                {
                    _serviceContainer.Active = false;
			        _serviceProvider.RemoveContainer(_serviceContainer);
                }
            }
            _disposed = true;
        }
        #endregion Methods 

        #region Properties (6) 

        /// <summary>
        /// Can be used to store services that non-services objects can use
        /// </summary>
        public IDalledexRootServiceProvider ServiceProvider
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException("ServicePluginBase");
                return _serviceProvider;
            }
        }

        /// <summary>
        /// Used to add services that other plugins can access
        /// </summary>
        public IDalledexServiceContainer ServiceContainer
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException("ServicePluginBase");
                return _serviceContainer;
            }
        }

        /// <summary>
        /// True if this plugin is running
        /// </summary>
        public virtual bool Running
        {
            // Reflects only Start and Stop calls and does not check disposal, so it keeps its last
            // value after Dispose.
            get { return _active; }
        }
        #endregion Properties 

        #region IPlugin Interface Implementation
        /// <summary>
        /// that loads this IPlugin, letting it perform required initialization
        /// </summary>
		/// <param name="provider">
        /// The IDalledexRootServiceProvider shared by the IPluginService
        /// </param>
        /// <returns>
        /// True if the IPlugin loads successfully, called after this state the Name, 
        /// VersionNumber and Guid properties must be valid.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Raised if the IPlugin is disposed before loading.
        /// </exception>
        public virtual bool LoadPlugin(IDalledexRootServiceProvider provider)
        {
			if (_disposed) throw new ObjectDisposedException("PluginBase");
			// Delegates to the two-argument overload with activate set to true.
			return LoadPlugin(provider, true);
		}
        
        /// <summary>
        /// that loads this IPlugin, letting it perform required initialization
        /// </summary>
		/// <param name="provider">
        /// The IDalledexRootServiceProvider shared by the IPluginService
        /// </param>
		/// <param name="activate">
		/// True to activate the services immediately, otherwise they are merely registered
		/// </param>
        /// <returns>
        /// True if the IPlugin loads successfully, called after this state the Name, 
        /// VersionNumber and Guid properties must be valid.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Raised if the IPlugin is disposed before loading.
        /// </exception>
        public virtual bool LoadPlugin(IDalledexRootServiceProvider provider, bool activate)
        {
            if (_disposed) throw new ObjectDisposedException("PluginBase");
			_initialized = true;
			// The provider must be stored and the container created before RegisterServices runs,
			// because the derived class registers into this container.
			_serviceProvider = provider;
			_serviceContainer = provider.CreateContainer();
			_serviceContainer.Active = activate;
			// A false result returns false without calling Start, leaving the plugin not running;
			// PluginService disposes such an instance.
			if (!RegisterServices(_serviceContainer)) return false;

			// Start runs only after registration succeeded, and it sets the container's Active
			// flag to true.
			return Start();
        }


        /// <summary>
        /// Starts the IPlugins execution.
        /// </summary>
        /// <returns>True if the IPlugin was able to start.</returns>
        /// <remarks>
        /// <para>
        /// This could be called after the IPlugin is stopped with the Stop method.
        /// </para>
        /// <para>
        /// If the IPlugin is already started (Running returns True), calling this method 
        /// should do nothing aside from returning True signifying success.  If the implementation
        /// of IPlugin supports pausing, multiple calls to this method should cause the IPlugin to be
        /// resumed if paused.
        /// </para>
        /// </remarks>
        /// <exception cref="ObjectDisposedException">Raised if this object is disposed.</exception>
        /// <exception cref="InvalidOperationException">Raised if this instance was never loaded.</exception>
        public virtual bool Start()
        {
			if (_disposed) throw new ObjectDisposedException("PluginBase");
			// LoadPlugin must have run first; without it there is no container to activate.
			if (!_initialized) throw new InvalidOperationException("Attempted to Start and unloaded IPlugin");
            // Calling Start again only repeats the same assignments and returns true.
            _active = true;
			_serviceContainer.Active = true;
            return true;
        }

        /// <summary>
        /// Stops execution of this IPlugin.
        /// </summary>
        /// <returns>True if the IPlugin was able to stop.</returns>
        /// <remarks>
        /// <para>
        /// If the IPlugin is not started (Running returns False), calling this method 
        /// should do nothing aside from returning True signifying success.  If the implementation
        /// of IPlugin supports pausing, multiple calls to this method should cause the IPlugin to be
        /// paused, if paused, calling Start should resume execution.
        /// </para>
        /// </remarks>
        /// <exception cref="ObjectDisposedException">Raised if this object is disposed.</exception>
        /// <exception cref="InvalidOperationException">Raised if this instance was never loaded.</exception>
        public virtual bool Stop()
        {
			if (_disposed) throw new ObjectDisposedException("PluginBase");
			if (!_initialized) throw new InvalidOperationException("Attempted to Stop and unloaded IPlugin");
            // As with Start, repeated calls only repeat the assignments and return true.
            _active = false;
			_serviceContainer.Active = false;
			return true;
        }
        #endregion 

        #region IDisposable Interface Implementation
        /// <summary>
        /// Finalizer
        /// </summary>
        ~ServicePluginBase()
        {
            // On the finalizer path false is passed, so only the disposed flag is set.
            Dispose(false);
        }

        /// <summary>
        /// Disposes of this IPlugin (if it is running this method should stop it).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
