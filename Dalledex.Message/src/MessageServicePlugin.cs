using Dalledex.Core;

namespace Dalledex.Message {
    /// <summary>
    ///     Plugin for providing the <see cref="MessageService"/> into a managed dalledex
    ///     <see cref="IDalledexServiceContainer"/>.
    /// </summary>
    [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent = 100)]
    [ExposedService(typeof(IMessageService))]
    public class MessageServicePlugin : ServicePluginBase {
        /// <summary>
        ///     Registers the services from the <see cref="MessageServicePlugin"/> for user 
        ///     going forward.
        /// </summary>
        /// <param name="serviceContainer">
        ///     The service container for the <see cref="MessageServicePlugin"/> to register
        ///     the services with.
        /// </param>
        /// <returns>
        ///     Returns <c>true</c> indicating that the <see cref="MessageServicePlugin"/> is safe to use.
        /// </returns>
        protected override bool RegisterServices(IDalledexServiceContainer serviceContainer) {
            // Each registration creates a new MessageService, so every container gets its own
            // channels, subscribers and scheduling timer.
            serviceContainer.AddService<IMessageService>(new MessageService());
            // Always reports success, as constructing the service has no failure path of its own.
            return true;
        }
    }
}
