/*
 * Records a service type on a class. It may be applied several times to one class, and because
 * Inherited is false, derived classes do not report it.
 */
using System;

namespace Dalledex.Core
{
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ServiceDependencyAttribute : Attribute
    {
        private Type _serviceType;

        public Type ServiceType
        {
            get { return _serviceType; }
        }

        public ServiceDependencyAttribute(Type serviceType)
        {
            _serviceType = serviceType;
        }
    }
}
