namespace Dalledex.Math.Calculator
{
    /// <summary>
    /// The arithmetic that GenericInterpolator needs of the values it interpolates.
    /// </summary>
    public interface IInterpolationCalculator<T>
    {
        T Add(T a, T b);
        T Subtract(T a, T b);
        T Scale(T a, double b);
        /// <summary>
        /// The size of the interval from a to b, which Accurate interpolation shares the amount by.
        /// </summary>
        double IntervalSize(T a, T b);
        bool Equals(T a, T b);
    }
}
