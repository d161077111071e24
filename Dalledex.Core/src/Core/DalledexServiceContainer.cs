using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Dalledex.Core
{
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 25, Notes="Named creation and callbacks not tested")]
    public class DalledexServiceContainer : IDalledexServiceContainer, IDalledexServiceProvider
    {
        [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 50, Notes = "Callbacks not tested")]
        class DalledexTypeInformation
        {
            public Delegate _creatorCallback;
            public object   _obj;

            public DalledexTypeInformation(object obj)
            {
                _obj = obj;
                _creatorCallback = null;
            }

            public DalledexTypeInformation(Delegate callback)
            {
                _obj = null;
                _creatorCallback = callback;
            }
        }


        /// <summary>
        /// The name used by the overloads that take no name, and the entry looked up first when no
        /// name is asked for.
        /// </summary>
        private const string __defaultName = "__default_service__";
        /// <summary>
        /// Outer key is the requested type T, not the runtime type of the service object.
        /// </summary>
        private Dictionary<Type, Dictionary<string, DalledexTypeInformation>> _typeDictionary;
        private bool _active;
        private IDalledexRootServiceProvider _rootProvider;

        public DalledexServiceContainer(IDalledexRootServiceProvider rootProvider)
        {
            _rootProvider = rootProvider;
            _active = true;

            _typeDictionary = new Dictionary<Type, Dictionary<string, DalledexTypeInformation>>();
        }

        /// <summary>
        /// When true, the service provider is active and will respond to calls for retrieving services.  False, and
        /// the service provider will not respond to requests to find services.
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// Adds a service to the service provider.  This will take the method call from the service provider
        /// and to route it to the callback method.
        /// </summary>
        /// <typeparam name="T">The interface of type of service.</typeparam>
        /// <param name="callback">The delegate that will allow the object to construct itself on the first request
        /// for the service.</param>
        public void AddService<T>(DalledexServiceCreatorCallback<T> callback) 
        {
            AddService<T>(callback, __defaultName);
        }

        /// <summary>
        /// Adds a service to the service provider.  This will take the method call from the service provider
        /// and to route it to the callback method.
        /// </summary>
        /// <typeparam name="T">The interface of type of service.</typeparam>
        /// <param name="callback">The delegate that will allow the object to construct itself on the first request
        /// for the service.
        /// <param name="name">The name of the service being added.</param>
        /// </param>
        public void AddService<T>(DalledexServiceCreatorCallback<T> callback, string name)
        {
            Dictionary<string, DalledexTypeInformation> dictionary;
            DalledexTypeInformation info;

            if (!_typeDictionary.TryGetValue(typeof(T), out dictionary))
            {
                dictionary = new Dictionary<string, DalledexTypeInformation>();
                _typeDictionary.Add(typeof(T), dictionary);
            }

            // The first registration under a given type and name wins; later ones are silently
            // ignored and raise no error.
            if (!dictionary.TryGetValue(name, out info))
            {
                info = new DalledexTypeInformation(callback);
                dictionary.Add(name, info);
            }
        }

        /// <summary>
        /// Adds a service to the service provider.  This will take the method call from the service provider
        /// and to route it to the object.
        /// </summary>
        /// <typeparam name="T">The interface of type of service.</typeparam>
        /// <param name="service">The object being offered as a service</param>
        public void AddService<T>(T service) 
        {
            AddService<T>(service, __defaultName);
        }

        /// <summary>
        /// Adds a service to the service provider.  This will take the method call from the service provider
        /// and to route it to the object.
        /// </summary>
        /// <typeparam name="T">The interface of type of service.</typeparam>
        /// <param name="service">The object being offered as a service
        /// <param name="name">The name of the service.
        /// </param>
        public void AddService<T>(T service, string name)
        {
            Dictionary<string, DalledexTypeInformation> dictionary;
            DalledexTypeInformation info;

            if (!_typeDictionary.TryGetValue(typeof(T), out dictionary))
            {
                dictionary = new Dictionary<string, DalledexTypeInformation>();
                _typeDictionary.Add(typeof(T), dictionary);
            }

            // Same first-wins rule as for callbacks, so registering an object never replaces an
            // existing entry.
            if (!dictionary.TryGetValue(name, out info))
            {
                info = new DalledexTypeInformation(service);
                dictionary.Add(name, info);
            }
        }

        /// <summary>
        /// Gets a requested service.
        /// </summary>
        /// <typeparam name="T">The interface defining the service.</typeparam>
        /// <returns>A new instance or a reference to a single instance, depending on the behavior
        /// exposed by the underling implementation.</returns>
        public T GetService<T>() where T : class 
        {
            // While inactive, every lookup returns null, even for services that are already
            // registered.
            if (!_active)
                return default(T);

            Dictionary<string, DalledexTypeInformation> dictionary;
            if (!_typeDictionary.TryGetValue(typeof(T), out dictionary))
            {
                return default(T);
            }

            if (dictionary.Count < 1)
                return default(T);

            DalledexTypeInformation information;
            // With no default entry, the first entry the dictionary yields is used, so which named
            // service comes back is not fixed by any rule here.
            if (!dictionary.TryGetValue(__defaultName, out information))
            {
                // no default name, so lets just return the first callback or instantiated reference we find
                Dictionary<string, DalledexTypeInformation>.Enumerator enumerator = dictionary.GetEnumerator();
                enumerator.MoveNext();
                information = enumerator.Current.Value;
            }

            // A null _obj means a callback entry not yet invoked; the result is cached, so the
            // callback runs once, unless it returns null, in which case it runs again on the next
            // request.
            if (information._obj == null)
                information._obj = information._creatorCallback.DynamicInvoke(_rootProvider);

            // The as cast gives null, not an exception, when the stored object is not a T.
            return information._obj as T;
        }

        /// <summary>
        /// Gets a requested service.
        /// </summary>
        /// <typeparam name="T">The interface defining the service.</typeparam>
        /// <param name="name">The name of the service.</param>
        /// <returns>A new instance or a reference to a single instance, depending on the behavior
        /// exposed by the underling implementation.</returns>
        public T GetService<T>(string name) where T : class
        {
            if (!_active)
                return default(T);

            Dictionary<string, DalledexTypeInformation> dictionary;
            if (!_typeDictionary.TryGetValue(typeof(T), out dictionary))
            {
                return default(T);
            }

            if (dictionary.Count < 1)
                return default(T);

            DalledexTypeInformation information;
            // There is no fallback here: an unknown name returns null even if other names are
            // registered.
            if (!dictionary.TryGetValue(name, out information))
                return default(T);

            if (information._obj == null)
                information._obj = information._creatorCallback.DynamicInvoke(_rootProvider);

            return information._obj as T;
        }

        public string[] ListServices<T>() where T : class
        {
            // Inactive gives null, while an unknown type gives an empty array.
            if (!_active)
                return null;

            List<string> services = new List<string>();

            Dictionary<string, DalledexTypeInformation> dictionary;
            if (_typeDictionary.TryGetValue(typeof(T), out dictionary))
            {
                services.AddRange(dictionary.Keys);
            }

            return services.ToArray();
        }
    }
}
