/*
 * Float counterparts of the double-precision constants, written as float literals so arithmetic
 * using them stays in single precision.
 */
namespace Dalledex.Math.Single_Precision
{
    /// <summary>
    ///     A class which specifies commonly used constants.
    /// </summary>
    internal static class Constants
    {
        public const float Two       = 2.0f;
        public const float TwoAndHalf = 2.5f;
        public const float Three     = 3.0f;
        public const float Half      =  0.5f;
        public const float Zero      = 0.0f;
        public const float One       = 1.0f;
        public const float OneAndHalf = 1.5f;
        /// <summary>
        /// Not the double-precision Epsilon narrowed to float; the two classes use different
        /// values.
        /// </summary>
        public const float Epsilon   = 0.00000023841858f;
    }
}
