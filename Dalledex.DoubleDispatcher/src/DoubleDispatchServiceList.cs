using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalledex.Core.Reflection;
using Dalledex.Core;

namespace Dalledex.DoubleDispatcher
{
    /// <summary>
    /// Type-list implementation for double dispatching, which registers the concrete types on
    /// demand based on policy
    /// </summary>
    /// <typeparam name="TypeA"></typeparam>
    /// <typeparam name="TypeB"></typeparam>
    /// <typeparam name="TypeArg"></typeparam>
    /// <typeparam name="TypeReturn"></typeparam>
    [CompletionStatus(100, Notes = "Code is finished but it could use some profiling")]
    internal class DoubleDispatchServiceList<TypeA, TypeB, TypeArg, TypeReturn> : IDoubleDispatchService<TypeA, TypeB, TypeArg, TypeReturn>
    {
        /// <summary>
        /// One entry per concrete B type, each holding the A types resolved for it; lookups scan
        /// linearly, so cost grows with the number of distinct B types seen.
        /// </summary>
        private List<TypesList> _mappings;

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
        /// Constructs the dispatcher using a list implementation, and finds our default method
        /// registration
        /// </summary>
        /// <param name="methodName"></param>
        public DoubleDispatchServiceList(string methodName)
        {
            _methodName = methodName;
            _mappings = new List<TypesList>();

            // need to register our default implementation, the ObjectB execute taking a TypeA
            MethodInfoDelegate method;
            Type aType = typeof(TypeA);
            Type bType = typeof(TypeB);
            // The base pair must resolve at construction, so every later hierarchy walk has a
            // registered fallback at TypeA/TypeB itself.
            if (!this.FindMethod(aType, bType, out method))
                throw new ArgumentException("A method on TypeB taking TypeA as an argument must exist!");
            RegisterFromTypes(aType, bType, method);
        }

        /// <summary>
        /// Finds the appropriate execute method for the given set of types.  
        /// 
        /// objectA may be null 
        /// </summary>
        /// <param name="objectA"></param>
        /// <param name="objectB"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        public TypeReturn Execute(TypeA objectA, TypeB objectB, TypeArg argument)
        {
            Type aType;
            // A null objectA dispatches as the declared TypeA, which the constructor already
            // registered for TypeB.
            if (objectA == null)
                aType = typeof(TypeA);
            else
                aType = objectA.GetType();
            // objectB must not be null; GetType on it throws here.
            Type bType = objectB.GetType();

            // see if we have the type list.  if not, create it and register the delegate
            TypesList list = null;
            for (int i = 0; i < _mappings.Count; i++)
            {
                if (_mappings[i].Type == bType)
                {
                    list = _mappings[i];
                    break;
                }
            }

            // An empty list is added before any method is found, so a later call for the same B
            // type reuses it even when nothing resolves.
            if (list == null)
            {
                // create and register, with the safe implementation 
                list = new TypesList(bType);
                _mappings.Add(list);
            }


            // see if we have a method registered for the base type.  this function
            // call may be recursive due to the very fact that the type A parameter for execute may
            // be a different type.  at the end of the function, the TB value may change, and this 
            // whole thing may drill down

            MethodInfoDelegate mid = FindDelegateInAHierarchy(aType, bType, ref list);

            // Only when A's hierarchy yields nothing for the exact B type are B's base types
            // tried.
            if (mid == null)
                FindDelegateInBHierarchy(aType, bType, ref mid, ref list);

            // No handler anywhere in either hierarchy yields the default value rather than
            // throwing.
            if (mid == null)
                return default(TypeReturn);

            // The handler is an instance method on objectB, called with objectA and the argument
            // as its two parameters.
            return (TypeReturn)mid.Invoke(objectB, objectA, argument);
        }

        /// <summary>
        /// Finds the execute method that takes type aType as the first parameter and returns the target
        /// type.  
        /// 
        /// aType may be null
        /// </summary>
        /// <param name="bType"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        private bool FindMethod(Type aType, Type bType, out MethodInfoDelegate method)
        {
            // Only public methods declared on bType itself count; inherited ones are found by
            // walking bType's base types instead.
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
                // The first parameter must match exactly, not be assignable, which is what makes
                // the base-type walk pick the closest declared overload.
                if (pars[0].ParameterType != aType)
                    continue;
                // The second parameter type must take any TypeArg, so it is TypeArg or a type
                // TypeArg derives from; a narrower one would fail when invoked.
                if (!pars[1].ParameterType.IsAssignableFrom(typeof(TypeArg)))
                    continue;

                method = InvokeMethodInfo.CreateMethodInfoDelegate(mi);
                return true;
            }

            method = null;
            return false;
        }

        /// <summary>
        /// Registers the given delegate into the concrete registration
        /// </summary>
        /// <param name="executeMethod"></param>
        private void RegisterFromTypes(Type aType, Type bType, MethodInfoDelegate executeMethod)
        {
            TypesList data = null;
            for (int i = 0; i < _mappings.Count; i++)
            {
                if (_mappings[i].Type == bType)
                {
                    data = _mappings[i];
                    break;
                }
            }

            // A B type seen for the first time gets its list created and the method stored in one
            // step.
            if (data == null)
            {
                MethodsList methodData = new MethodsList(aType, executeMethod);
                data = new TypesList(bType);
                data.Methods.Add(methodData);
                _mappings.Add(data);
                return;
            }

            // already have a types list, need to see if we already have a method registered
            for (int i = 0; i < data.Methods.Count; i++)
            {
                // Each A type may appear once per B type; a second registration throws instead of
                // replacing the first.
                if (data.Methods[i].Type == aType)
                    throw new ArgumentException("RegisterFromTypes called on already registered concrete types [" + aType.ToString() + "/" + bType.ToString() + "]");
            }

            data.Methods.Add(new MethodsList(aType, executeMethod));
        }

        /// <summary>
        /// Finds a registered method in aType's heirarchy for bType
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="bType"></param>
        /// <returns></returns>
        private MethodInfoDelegate FindDelegateInAHierarchy(Type aType, Type bType, ref TypesList aList)
        {
            MethodInfoDelegate mid = null;

            // go through the aList looking for a direct mapping to this type
            for (int i = 0; i < aList.Methods.Count; i++)
            {
                if (aList.Methods[i].Type == aType)
                {
                    mid = aList.Methods[i].Method;
                    break;
                }
            }

            if (mid == null)
            {
                // going to need to start from the aType and work our way back through 
                // the type hierarchy for the given bType.  we might make multiple types,
                // one for each derived type since the derived types may actually pass through us

                Type endAType = typeof(TypeA).BaseType;
                // The walk stops below TypeA, so TypeA's own base types are never tried; for an
                // interface TypeA, whose BaseType is null, it stops when the walk runs out.
                Type tempAType = aType;
                while (tempAType != null && !tempAType.Equals(endAType))
                {
                    // go through again, this time looking for the base type
                    for (int i = 0; i < aList.Methods.Count; i++)
                    {
                        // Cached entries for a base A type are preferred over reflection on each
                        // step.
                        if (aList.Methods[i].Type == tempAType)
                        {
                            mid = aList.Methods[i].Method;
                            break;
                        }
                    }

                    if (mid != null)
                        break;

                    // couldn't find it in the list, try to get it via reflection
                    if (FindMethod(tempAType, bType, out mid))
                        break;

                    tempAType = tempAType.BaseType;

                }
                
                // The result is cached under the original concrete aType, so the next call for the
                // same pair hits the direct lookup above.
                if (mid != null)
                    RegisterFromTypes(aType, bType, mid);
            }

            return mid;
        }

        /// <summary>
        /// Finds a registered delegate in bType's heirarchy for the given aType, which we know
        /// currently has no method
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="bType"></param>
        /// <param name="aList"></param>
        private void FindDelegateInBHierarchy(Type aType, Type bType, ref MethodInfoDelegate method, ref TypesList aList)
        {
            // so, we made it through this aType's hierarchy without finding a type.  
            
            // now, we need to loop through the bType's hierarchy

            Type endBType = typeof(TypeB).BaseType;
            // Starts at bType's base because bType itself was already searched by the caller.
            Type tempBType = bType.BaseType;
            // Stops before TypeB's base, so TypeB is the last B type tried; for an interface
            // TypeB, whose BaseType is null, it stops when the walk runs out.
            while (tempBType != endBType)
            {
                // A base B type not seen before gets its list, as Execute gives one to bType.
                if (!_mappings.Exists(l => l.Type == tempBType))
                    _mappings.Add(new TypesList(tempBType));
                for (int i = 0; i < _mappings.Count; i++)
                {
                    if (_mappings[i].Type == tempBType)
                    {
                        aList = _mappings[i];
                        // Reflection here inspects the methods declared on the base type, and the
                        // pair found is cached for it.
                        method = FindDelegateInAHierarchy(aType, tempBType, ref aList);
                        if (method != null)
                        {
                            // The inner search cached the pair for the base type only, so it is
                            // cached for bType here.
                            RegisterFromTypes(aType, bType, method);
                            return;
                        }
                    }
                }

                tempBType = tempBType.BaseType;

            }
        }

        /// <summary>
        /// Structure that holds the data for a list of known method relationships
        /// </summary>
        private class MethodsList
        {
            /// <summary>
            /// Type that we have registered
            /// </summary>
            public Type Type;

            /// <summary>
            /// Method that is registered
            /// </summary>
            public MethodInfoDelegate Method;

            public MethodsList(Type type, MethodInfoDelegate method)
            {
                this.Type = type;
                this.Method = method;
            }
        }

        /// <summary>
        /// List structure that holds the type and methods that go with that type to potentially
        /// work on
        /// </summary>
        private class TypesList
        {
            /// <summary>
            /// type of the bType to be registered
            /// </summary>
            public Type Type;

            /// <summary>
            /// methods that will work on the given bType
            /// </summary>
            public List<MethodsList> Methods = new List<MethodsList>();

            public TypesList(Type type)
            {
                Type = type;
            }
        }
    }
}
