/*
 * Loads an assembly by name and wraps selected types in PluginInformation or TypeInformation
 * records, keeping no state between calls. Because it derives from MarshalByRefObject, an instance
 * created in another AppDomain is called through a proxy, so the assembly loads in that domain.
 * TypeLoaderService.GetAllTypes uses it this way in a temporary domain that it unloads afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dalledex.Core.Reflection;

namespace Dalledex.Core
{
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=75, Notes="Basic plugin framework tests use this extensively")]
    class AssemblyQuery : MarshalByRefObject
    {
        public PluginInformation GetPluginType(string assemblyFullQualifiedName)
        {
            // Type.GetType needs an assembly-qualified name for types outside the calling assembly
            // and mscorlib, and gives null rather than throwing when none is found.
            Type type = Type.GetType(assemblyFullQualifiedName);
            if (type == null)
                return null;
            return new PluginInformation(type);
        }

        public List<PluginInformation> GetPluginInformations(AssemblyName name)
        {
            List<PluginInformation> informations = new List<PluginInformation>();

            Assembly assembly = Assembly.Load(name);
            foreach (Type type in assembly.GetTypes())
            {
                // not an IPlugin, skip it
                if (type.GetInterface(typeof(IPlugin).FullName) == null)
                    continue;

                // GetConstructor with EmptyTypes finds only a public parameterless instance
                // constructor, so plugin types the host cannot create without arguments are left
                // out.
                ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
                if (ci == null)
                    continue;

                // valid plugin found.
                informations.Add(new PluginInformation(type));
            }

            return informations;
        }

        public List<TypeInformation> GetTypeInformations(Type baseType, AssemblyName name)
        {
            List<TypeInformation> informations = new List<TypeInformation>();

            Assembly assembly = Assembly.Load(name);
            foreach (Type type in assembly.GetTypes())
            {
                // The base type itself is always listed. An interface base matches types
                // implementing it by full name, and a class base matches strict subclasses. For
                // example, with IPlugin as the base, IPlugin and its implementers are listed and
                // unrelated types are skipped.
                if (type != baseType)
                {
                    // not the type?  maybe it's assignable to the type, in which cases using the
                    // interface check or the IsSubclassOf check will allow this code path to retrieve the instanced object.
                    if (baseType.IsInterface && (type.GetInterface(baseType.FullName) == null))
                        continue;

                    if (!baseType.IsInterface && !type.IsSubclassOf(baseType))
                        continue;
                }

                informations.Add(new TypeInformation(type));
            }

            return informations;
        }

        public List<TypeInformation> GetTypeInformations(AssemblyName name)
        {
            List<TypeInformation> informations = new List<TypeInformation>();

            // Nothing is filtered here, so nested and non-public types are listed too.
            Assembly assembly = Assembly.Load(name);
            foreach (Type type in assembly.GetTypes())
            {
                informations.Add(new TypeInformation(type));
            }

            return informations;
        }

        public PluginInformation GetPluginInformation(AssemblyName name, string typeName)
        {
            Assembly assembly = Assembly.Load(name);

            // The type is looked up without throwing and case-sensitively, so a missing name
            // yields null.
            Type type = assembly.GetType(typeName, false, false);
            if (type == null)
                return null;
            return new PluginInformation(type);
        }
    }
}
