using Dalledex.Core;

namespace Dalledex.Math.Interpolation
{
    /// <summary>
    ///     Represents an interpolation quality.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public enum InterpolationQuality
    {
        /// <summary>
        ///     Represents the slower 'accurate' interpolation quality.
        /// </summary>
        Accurate,
        /// <summary>
        ///     Represents the faster 'fast' interpolation quality.
        /// </summary>
        Fast
    }
}
