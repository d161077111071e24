/*
 * Exposes the factory by adding one instance built over the same container, so services it creates
 * with registerAsService land in that container.
 */
using Dalledex.Core;

namespace Dalledex.DoubleDispatcher
{
    [ExposedService(typeof(DoubleDispatchServiceFactory))]
    [CompletionStatus(100, UnitTestedPercent = 100)]
    public class DoubleDispatchServicePlugin : ServicePluginBase
    {
        protected override bool RegisterServices(IDalledexServiceContainer serviceContainer)
        {
            serviceContainer.AddService<DoubleDispatchServiceFactory>(new DoubleDispatchServiceFactory(serviceContainer));

            return true;
        }
    }
}
