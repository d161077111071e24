/*
 * Builds double dispatch services for a given method name, using either the dictionary or the list
 * memory implementation, and can add each new service to the container given at construction.
 * Either implementation's constructor throws ArgumentException when TypeB declares no matching
 * method taking TypeA, so nothing is registered in that case.
 */
using System.Collections.Generic;
using Dalledex.Core;

namespace Dalledex.DoubleDispatcher
{
    [CompletionStatus(100, UnitTestedPercent = 90, Notes = "Only trying to create a single dispatch service type in unit testing")]
    public class DoubleDispatchServiceFactory
    {
        public enum MemoryImplementation
        {
            /// <summary>
            /// Default has no case of its own and lands on the default label, which shares the
            /// Dictionary branch.
            /// </summary>
            Default,    
            Dictionary,
            List
        };

        private IDalledexServiceContainer _serviceContainer;
        public DoubleDispatchServiceFactory(IDalledexServiceContainer serviceContainer)
        {
            _serviceContainer = serviceContainer;
        }

        /// <summary>
        /// Creates a dispatcher with the given method name to invoke on:
        /// 
        /// public <returnvalue> <methodname>(TypeA, TypeArg)
        /// </summary>
        public IDoubleDispatchService<TypeA, TypeB, TypeArg, TypeReturn> CreateDispatchService<TypeA, TypeB, TypeArg, TypeReturn>(string methodName, bool registerAsService)
        {
            // Passes Default, so this overload always yields the dictionary implementation.
            return CreateDispatchService<TypeA, TypeB, TypeArg, TypeReturn>(methodName, MemoryImplementation.Default, registerAsService);
        }

        /// <summary>
        /// Creates a dispatcher with the given method name to invoke on:
        /// 
        /// public <returnvalue> <methodname>(TypeA, TypeArg)
        /// </summary>
        public IDoubleDispatchService<TypeA, TypeB, TypeArg, TypeReturn> CreateDispatchService<TypeA, TypeB, TypeArg, TypeReturn>(string methodName, MemoryImplementation memoryImplementation, bool registerAsService)
        {
            IDoubleDispatchService<TypeA, TypeB, TypeArg, TypeReturn> service;
            
            switch (memoryImplementation)
            {
                // Any value other than List, including an out-of-range cast, builds the dictionary
                // implementation.
                default:
                case MemoryImplementation.Dictionary:
                    service = new DoubleDispatchServiceDictionary<TypeA, TypeB, TypeArg, TypeReturn>(methodName);
                    break;
                
                case MemoryImplementation.List:
                    service = new DoubleDispatchServiceList<TypeA, TypeB, TypeArg, TypeReturn>(methodName);
                    break;
            }

            // This is reached only when construction succeeded; the service is added under its
            // interface type and is returned whether or not it was registered.
            if (registerAsService)
                _serviceContainer.AddService<IDoubleDispatchService<TypeA, TypeB, TypeArg, TypeReturn>>(service);

            return service;
        }
    }
}
