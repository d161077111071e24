/*
 * Supplies plain double arithmetic to GenericInterpolator, with exact equality and the absolute
 * difference as the interval size.
 */
namespace Dalledex.Math.Calculator
{
    public struct doubleCalculator : IInterpolationCalculator<double>
    {
        public double Add(double a, double b)
        {
            return a + b;
        }

        public double Subtract(double a, double b)
        {
            return a - b;
        }

        public double Scale(double a, double b)
        {
            return a * b;
        }

        public double IntervalSize(double a, double b)
        {
            // Abs gives one size for either direction: 2 to 5 and 5 to 2 both give 3.
            return System.Math.Abs(b - a);
        }

        public bool Equals(double a, double b)
        {
            return a == b;
        }
    }
}
