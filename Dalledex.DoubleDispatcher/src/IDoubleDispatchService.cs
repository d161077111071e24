namespace Dalledex.DoubleDispatcher
{
    /// <summary>
    /// Generic interface for double dispatch, which will dispatch on one set of types,
    /// find the proper concrete types, and allow us to invoke a method taking an argument
    /// parameter
    /// </summary>
    /// <typeparam name="TypeA">target type for the first parameter of the Execute function</typeparam>
    /// <typeparam name="TypeB">target type being executed against, the Execute method with TypeA as the 
    /// first parameter will be invoked on this type</typeparam>
    /// <typeparam name="TypeArg">third argument type</typeparam>
    /// <typeparam name="TypeReturn">return type of the Execute function</typeparam>
    public interface IDoubleDispatchService<TypeA, TypeB, TypeArg, TypeReturn>
    {
        /// <summary>
        /// Method that is executed which will perform the double dispatch
        /// </summary>
        TypeReturn Execute(TypeA objectA, TypeB objectB, TypeArg argument);

        /// <summary>
        /// Method name to use to invoke the double dispatch
        /// </summary>
        string MethodName
        {
            // Name of the instance method on TypeB that is looked up through reflection; the
            // constructors fix it for the life of the dispatcher.
            get;
        }
    }
}
