/*
 * Captures a plugin type's description, plus the service types it exposes and those it depends on,
 * each as a TypeInformation. All three are filled once in the constructor from the type's
 * attributes, and the properties hand out the stored objects.
 */
using System;
using System.Collections.Generic;
using Dalledex.Core.Reflection;

namespace Dalledex.Core
{
    /// <summary>
    /// Describes a plugin type by name, with the services it exposes and depends on, so that it can
    /// be handed back from the AppDomain that inspected it.
    /// </summary>
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete)]
    public class PluginInformation
    {
        private TypeInformation _typeInformation;
        private List<TypeInformation> _exposedServices;
        private List<TypeInformation> _serviceDependencies;

        public PluginInformation(Type type)
        {
            _typeInformation = new TypeInformation(type);
            _exposedServices = new List<TypeInformation>();
            _serviceDependencies = new List<TypeInformation>();

            // Passing false reads only attributes declared on the type itself, so ExposedService
            // attributes on a base class are not collected.
            foreach (ExposedServiceAttribute attribute in type.GetCustomAttributes(typeof(ExposedServiceAttribute), false))
                _exposedServices.Add(new TypeInformation(attribute.ServiceType));
            foreach (ServiceDependencyAttribute attribute in type.GetCustomAttributes(typeof(ServiceDependencyAttribute), false))
                _serviceDependencies.Add(new TypeInformation(attribute.ServiceType));
        }

        public string FullyQualifiedTypeName
        {
            get { return _typeInformation.FullyQualifiedTypeName; }
        }

        public TypeInformation TypeInformation
        {
            get { return _typeInformation; }
        }

        /// <summary>
        /// Returns the list itself, so anything a caller adds to it becomes part of this object.
        /// </summary>
        public ICollection<TypeInformation> ExposedServices
        {
            get { return _exposedServices; }
        }

        public ICollection<TypeInformation> ServiceDependencies
        {
            get { return _serviceDependencies; }
        }
    }
}
