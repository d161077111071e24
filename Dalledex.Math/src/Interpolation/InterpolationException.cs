/*
 * Exception that carries only a message, handed unchanged to the base Exception constructor.
 */
using System;
using Dalledex.Core;

namespace Dalledex.Math.Interpolation
{
	[CompletionStatus(DevelopmentState.Functional)]
    public class InterpolationException : Exception
    {
        public InterpolationException(string message) : base(message) { }
    }
}
