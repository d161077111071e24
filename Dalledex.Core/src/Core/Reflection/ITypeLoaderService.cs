/*
 * Declares a reflection service that lists the types in an assembly file and creates instances of
 * them, along with a delegate shape for invoking a method on a target object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dalledex.Core.Reflection
{
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=100, Notes="Tested via DoubleDispatch Tests")]
    public delegate object MethodInfoDelegate(object target, params object[] parameters);

    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=100)]
    public interface ITypeLoaderService
    {
        [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=100)]
        IList<T> InstanceAllTypes<T>(string assemblyFile, params object[] args);

        [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=100)]
        IList<TypeInformation> GetAllTypes(string assemblyFile);

        [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=100)]
        IList<TypeInformation> GetAllTypes<T>(string assemblyFile);

        /// <summary>
        /// These overloads differ only in how the type is identified, and throwOnError chooses
        /// whether a failure raises an exception.
        /// </summary>
        T InstanceType<T>(string assemblyName, string typeName, object[] args, bool throwOnError);
        T InstanceType<T>(AssemblyName assemblyName, string typeName, object[] args, bool throwOnError);
        T InstanceType<T>(Type type, object[] args, bool throwOnError);
    }

}
