using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Design;

namespace Dalledex.Core.Reflection
{
    /// <summary>
    /// Finds, loads and creates types from assembly files, resolving some types through the service
    /// provider given to it.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
    public class TypeLoaderService : ITypeLoaderService
    {
        private IDalledexServiceProvider _serviceProvider;

        public TypeLoaderService(IDalledexServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
        public IList<T> InstanceAllTypes<T>(string assemblyFile, params object[] args)
        {
            List<T> instances = new List<T>();
            AssemblyName name = AssemblyName.GetAssemblyName(assemblyFile);
            Assembly assembly = Assembly.Load(name);
            Type invokeType = typeof(T);
            foreach (Type type in assembly.GetTypes())
            {
                if (type != invokeType)
                {
                    // not the type?  maybe it's assignable to the type, in which cases using the
                    // interface check or the IsSubclassOf check will allow this code path to retrieve the instanced object.
                    if (invokeType.IsInterface && (type.GetInterface(invokeType.FullName) == null))
                        continue;

                    if (!invokeType.IsInterface && !type.IsSubclassOf(invokeType))
                        continue;
                }

                // right type, now instance it, and we'll allow for exceptions to go up to the caller

                ConstructorInfo ci = type.GetConstructor(Type.GetTypeArray(args));
                if (ci == null)
                    continue;

                // Any exception from the constructor reaches the caller.
                instances.Add((T)ci.Invoke(args));
            }
            return instances;
        }

        [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
        public IList<TypeInformation> GetAllTypes(string assemblyFile)
        {
            // The query runs in a throwaway AppDomain that is unloaded afterwards, so assemblies
            // read here do not stay loaded in the caller's domain.
            AppDomain domain = AppDomain.CreateDomain("AssemblyQuery Loader");
            List<TypeInformation> infos;
            try
            {
                AssemblyQuery query = domain.CreateInstanceAndUnwrap(
                    "Dalledex.Core",
                    "Dalledex.Core.AssemblyQuery") as AssemblyQuery;

                // The result is used after the domain is unloaded, so it has to be passed back to
                // this domain as a copy.
                infos = query.GetTypeInformations(AssemblyName.GetAssemblyName(assemblyFile));
            }
            finally
            {
                // Unloaded also when the query throws, for a missing or invalid assembly file.
                AppDomain.Unload(domain);
            }

            return infos;
        }

        [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=100)]
        public IList<TypeInformation> GetAllTypes<T>(string assemblyFile)
        {
            AppDomain domain = AppDomain.CreateDomain("AssemblyQuery Loader");
            List<TypeInformation> infos;
            try
            {
                AssemblyQuery query = domain.CreateInstanceAndUnwrap(
                    "Dalledex.Core",
                    "Dalledex.Core.AssemblyQuery") as AssemblyQuery;

                infos = query.GetTypeInformations( typeof(T), AssemblyName.GetAssemblyName(assemblyFile));
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            return infos;
        }

        public T InstanceType<T>(string assemblyName, string typeName, object[] args, bool throwOnError)
        {
            return InstanceType<T>(new AssemblyName(assemblyName), typeName, args, throwOnError);
        }

        public T InstanceType<T>(AssemblyName assemblyName, string typeName, object[] args, bool throwOnError)
        {
            // Resolution order is Type.GetType, then the ITypeResolutionService if one is
            // registered, and finally loading the assembly by assemblyName. Only that last step
            // throws when throwOnError is set, so the service does not end the search early.
            Type type = Type.GetType(typeName);

            if (type == null)
            {
                // yeah, i know a wishy-washy attempt at internal types.  this stinks
                ITypeResolutionService service = _serviceProvider.GetService<ITypeResolutionService>();
                if (service != null)
                    type = service.GetType(typeName, false, false);
            }

            if (type == null)
            {
                Assembly assembly = null;

                try
                {
                    // When throwOnError is false, a failed load gives default(T), not an
                    // exception.
                    assembly = Assembly.Load(assemblyName);
                }
                catch (Exception e)
                {
                    // if this was thrown, we're done, return the default object
                    if (throwOnError)
                        throw e;
                    return default(T);
                }

                type = assembly.GetType(typeName, throwOnError, false);
            }

            return InstanceType<T>(type, args, throwOnError);
        }

        public T InstanceType<T>(Type type, object[] args, bool throwOnError)
        {
            try
            {
                // With throwOnError false, every failure, including a failed cast to T or a null
                // type, gives default(T).
                return (T)Activator.CreateInstance(
                    type,
                    BindingFlags.CreateInstance,
                    null,
                    args,
                    null,
                    null);
            }
            catch (Exception error)
            {
                if (throwOnError)
                    throw error;
                return default(T);
            }
        }
    }
}
