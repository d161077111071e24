/*
 * Wraps a MethodInfo and a fixed target object so the method can be called with an argument array.
 * The call delegate is built once in the constructor and reused by every Invoke.
 */
using System.Reflection;

namespace Dalledex.Core.Reflection
{
    /// <summary>
    /// Represents a method that can be invoked with the appropriate inputs by 
    /// non-dynamic code
    /// </summary>
    /// <typeparam name="TypeObject">The type of the object the method belongs to</typeparam>
    /// <typeparam name="TypeReturn">The type that the method returns</typeparam>
    public class Method<TypeObject, TypeReturn>
    {

        private MethodInfoDelegate _delegate;
        private TypeObject _object;
        
        /// <summary>
        /// Creates a method represeting the given method and a static object
        /// </summary>
        public Method(TypeObject obj, MethodInfo method)
        {
            _object = obj;
            _delegate = InvokeMethodInfo.CreateMethodInfoDelegate(method);
        }

        /// <summary>
        /// Invokes the method used to create this Method
        /// </summary>
        /// <returns>Returns the result of the method invocation</returns>
        /// <seealso cref="System.Reflection.MethodInfo.Invoke"/>
        public TypeReturn Invoke(params object[] parameters)
        {
            // The stored object is passed as the target on each call, and the parameters are
            // handed on unchanged as one array.
            return (TypeReturn)_delegate(_object, parameters);
        }
    }
}
