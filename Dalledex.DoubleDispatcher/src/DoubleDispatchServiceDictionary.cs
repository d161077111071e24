using System;
using System.Collections.Generic;
using System.Linq;
using Dalledex.Core.Reflection;
using System.Reflection;
using Dalledex.Core;

namespace Dalledex.DoubleDispatcher
{
    /// <summary>
    /// Dictionary implementation of the double dispatch service
    /// </summary>
    /// <typeparam name="TypeA"></typeparam>
    /// <typeparam name="TypeB"></typeparam>
    /// <typeparam name="TypeArg"></typeparam>
    /// <typeparam name="TypeReturn"></typeparam>
    [CompletionStatus(100, UnitTestedPercent = 100)]
    internal class DoubleDispatchServiceDictionary<TypeA, TypeB, TypeArg, TypeReturn> : IDoubleDispatchService<TypeA, TypeB, TypeArg, TypeReturn>
    {

        /// <summary>
        /// Keys are concrete (A, B) type pairs, so each resolved pair costs one hash lookup after
        /// its first call.
        /// </summary>
        private Dictionary<TypePair, MethodInfoDelegate> _mappings;

        private class TypePair
        {
            public Type typeA;
            public Type typeB;
            public TypePair(Type a, Type b)
            {
                typeA = a;
                typeB = b;
            }
            public override int GetHashCode()
            {
                // Hashes the runtime type handles of both types; Equals compares the same two
                // types, keeping the two consistent.
                return typeA.TypeHandle.Value.GetHashCode() ^ typeB.TypeHandle.Value.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                TypePair pair = obj as TypePair;
                if (pair == null)
                    return false;
                else
                    return typeA.Equals(pair.typeA) && typeB.Equals(pair.typeB);
            }
        }

        /// <summary>
        /// Method name to use to invoke the double dispatch
        /// </summary>
        public string MethodName
        {
            get
            {
                return _methodName;
            }
        }

        string _methodName = "Execute";

        /// <summary>
        /// Constructs the dispatcher using a dictionary implementation, and finds our default method
        /// registration
        /// </summary>
        /// <param name="methodName"></param>
        public DoubleDispatchServiceDictionary(string methodName)
        {
            _methodName = methodName;
            _mappings = new Dictionary<TypePair, MethodInfoDelegate>();
  
            // add the default registration in which objectB's execute takes a TypeA
            MethodInfoDelegate method;
            TypePair pair = new TypePair(typeof(TypeA), typeof(TypeB));
            // The base pair must resolve at construction so that the hierarchy walk always ends on
            // a registered pair.
            if (!this.FindMethod(pair.typeA, pair.typeB, out method))
                throw new ArgumentException("A method on TypeB taking TypeA as an argument must exist!");
            RegisterFromTypes(pair, method);
        }

        /// <summary>
        /// Finds the appropriate execute method for the given set of types
        /// 
        /// objectA may be null
        /// </summary>
        /// <param name="objectA"></param>
        /// <param name="objectB"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        public TypeReturn Execute(TypeA objectA, TypeB objectB, TypeArg argument)
        {
            TypePair pair;
            // A null objectA falls back to the declared TypeA, paired with objectB's runtime type.
            if (objectA == null)
                pair = new TypePair(typeof(TypeA), objectB.GetType());
            else
                pair = new TypePair(objectA.GetType(), objectB.GetType());

            MethodInfoDelegate method;
            // The first lookup happens outside the lock, so a cached pair costs no locking.
            if (!_mappings.TryGetValue(pair, out method))
            {
                // since we made it this far, there is no type registered
                // and we lazy create those, so we're going to need to stay
                // inside a lock to protect against multiple + thread
                // creation of a type.
                lock (_sync)
                {
                    // Called under the lock; it checks the dictionary again itself, so a pair
                    // cached by another thread meanwhile is reused instead of registered twice.
                    method = FindDelegateInHierarchy(pair);

                    if (method == null)
                    {
                        // An unresolved pair is not cached, so every later call with it repeats
                        // the full search.
                        return default(TypeReturn);
                    }
                }
            }

            return (TypeReturn)method.Invoke(objectB, objectA, argument);
        }

        /// <summary>
        /// Registers the given execute method with the type pair
        /// </summary>
        /// <param name="pair"></param>
        /// <param name="executeMethod"></param>
        private void RegisterFromTypes(TypePair pair, MethodInfoDelegate executeMethod)
        {
            // Duplicate registration throws; callers must check for the pair first.
            if (_mappings.ContainsKey(pair))
                throw new ArgumentException("RegisterFromTypes called on already registered concrete types [" + pair.typeA.ToString() + "/" + pair.typeB.ToString() + "]");

            // Execute reads the dictionary without the lock, so the pair goes into a copy that then
            // replaces it whole, and a reader never sees a dictionary being changed.
            Dictionary<TypePair, MethodInfoDelegate> mappings = new Dictionary<TypePair, MethodInfoDelegate>(_mappings);
            mappings.Add(pair, executeMethod);
            _mappings = mappings;
        }

        /// <summary>
        /// Finds an execute method recurving to the hierarchies of both of the type pairs
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        private MethodInfoDelegate FindDelegateInHierarchy(TypePair pair)
        {
            MethodInfoDelegate method;

            Type aType = pair.typeA;
            Type bType = pair.typeB;
            
            if (!_mappings.TryGetValue(pair, out method))
            {
                // no base pair registered, so we need to go through each of the 
                // individual types' heirarchies and find the first pair registered

                // at the end of this logic we have a valid TypePair registered, or null.

                // recurse through TypeB's hierarchy
                Type endBType = typeof(TypeB).BaseType;
                Type sourceBType = bType;
                // The B walk is the outer loop, so for each B type every A base type is tried
                // before moving to B's base; a closer B type wins over a closer A type. For an
                // interface TypeB, whose BaseType is null, it stops when the walk runs out.
                while (method == null && sourceBType != endBType)
                {

                    // recurse through TypeA's hierarchy
                    Type endAType = typeof(TypeA).BaseType;
                    Type sourceAType = aType;
                    // The null check ends the A walk if aType does not derive from TypeA.
                    while (method == null && sourceAType != null && !sourceAType.Equals(endAType))
                    {
                        // Cached pairs for intermediate types are tried before reflection on each
                        // step.
                        _mappings.TryGetValue(new TypePair(sourceAType, sourceBType), out method);
                        if (method == null)
                        {
                            // try to find via reflection
                            FindMethod(sourceAType, sourceBType, out method);
                        }
                        sourceAType = sourceAType.BaseType;

                    }

                    sourceBType = sourceBType.BaseType;
                }


                // The result is cached under the original concrete pair, not the base pair where
                // it was found.
                if (method != null)
                    RegisterFromTypes(pair, method);
            }

            return method;
        }

        /// <summary>
        /// Determines the execute method that handles the given types
        /// 
        /// aType may be null
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="bType"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        private bool FindMethod(Type aType, Type bType, out MethodInfoDelegate method)
        {
            foreach (MethodInfo mi in bType.GetMethods())
            {
                if (mi.DeclaringType != bType)
                    continue;
                if (mi.Name != _methodName)
                    continue;
                if (mi.ReturnType != typeof(TypeReturn))
                    continue;

                // check the method type parameters
                ParameterInfo[] pars = mi.GetParameters();
                if (pars.Length != 2)
                    continue;
                if (pars[0].ParameterType != aType)
                    continue;
                // The second parameter must take any TypeArg: TypeArg itself or a type it derives
                // from.
                if (!pars[1].ParameterType.IsAssignableFrom(typeof(TypeArg)))
                    continue;

                method = InvokeMethodInfo.CreateMethodInfoDelegate(mi);
                return true;
            }

            method = null;
            return false;
        }


        /// <summary>
        /// To protect against symultaneious registrations in the dictionary caused by 
        /// calling the execute method from multiple threads
        /// </summary>
        static object _sync = new object();
    }
}
