/*
 * A serializable Exception subclass with the four usual constructors. The protected one rebuilds
 * the exception from SerializationInfo, which lets it be serialized across AppDomain or remoting
 * boundaries.
 */
using System;
using System.Runtime.Serialization;

namespace Dalledex.Core
{
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 0)]
    public class PluginLoadException : Exception
    {
        public PluginLoadException(string message) : base(message)
        {
        }

        public PluginLoadException()
        {
        }

        public PluginLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected PluginLoadException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
