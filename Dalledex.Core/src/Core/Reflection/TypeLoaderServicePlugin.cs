/*
 * Offers ITypeLoaderService as a plugin. On load it registers one TypeLoaderService, built around
 * the root provider so that it reaches ITypeResolutionService, in the plugin's own container, and
 * always reports success so that the base class goes on to Start.
 */
namespace Dalledex.Core.Reflection
{
    /// <summary>
    /// Service provider for ITypeLoaderService
    /// </summary>
	[CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
	[ExposedService(typeof(ITypeLoaderService))]
	public class TypeLoaderServicePlugin : ServicePluginBase
	{
		/// <summary>
		/// Registers the ITypeLoaderService service provider for provision of the
		/// ITypeLoaderService
		/// </summary>
		/// <param name="serviceContainer">The container to register the service with.</param>
		/// <returns>Always true.</returns>
		protected override bool RegisterServices(IDalledexServiceContainer serviceContainer)
		{
			serviceContainer.AddService<ITypeLoaderService>(new TypeLoaderService(ServiceProvider));
			return true;
		}
	}
}
