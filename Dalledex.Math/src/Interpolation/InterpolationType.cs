using Dalledex.Core;

namespace Dalledex.Math.Interpolation
{
    /// <summary>
    ///     Represents an interpolation type.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public enum InterpolationType
    {
        /// <summary>
        ///     Represents a linear interpolation.
        /// </summary>
        Linear,
        /// <summary>
        ///     Represents a cosine interpolation.
        /// </summary>
        Cosine,
        /// <summary>
        ///     Represents a Bezier interpolation.
        /// </summary>
        Bezier,
        /// <summary>
        ///     Represents a Catmull-Rom interpolation.
        /// </summary>
        Catmull_Rom
    }
}
