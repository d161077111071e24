/*
 * Named double-precision constants; because they are const, the compiler copies each value into
 * every use site within the assembly.
 */
namespace Dalledex.Math.Double_Precision
{
    /// <summary>
    ///     A class which specifies commonly used constants.
    /// </summary>
    internal static class Constants
    {
        public const double Two       = 2.0;
        public const double TwoAndHalf = 2.5;
        public const double Three     = 3.0;
        public const double Half      =  0.5;
        public const double Zero      = 0.0;
        public const double One       = 1.0;
        public const double OneAndHalf = 1.5;
        /// <summary>
        /// Equals 2^-52, the gap between 1.0 and the next larger double.
        /// </summary>
        public const double Epsilon   = 0.0000000000000002220446049250313;
    }
}
