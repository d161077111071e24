using System.Reflection;

namespace Dalledex.Core.Reflection
{
    /// <summary>
    /// Turns a MethodInfo into a MethodInfoDelegate that invokes it on a target.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public static class InvokeMethodInfo
    {
        public static MethodInfoDelegate CreateMethodInfoDelegate(MethodInfo method)
        {
            return delegate(object target, object[] parameters) { return method.Invoke(target, parameters); };
        }
    }
}
