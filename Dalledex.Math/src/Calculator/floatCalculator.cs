/*
 * Supplies float arithmetic to GenericInterpolator, scaling and measuring intervals in double and
 * narrowing back to float where the interface returns float.
 */
namespace Dalledex.Math.Calculator
{
    public struct floatCalculator : IInterpolationCalculator<float>
    {
        public float Add(float a, float b)
        {
            return a + b;
        }

        public float Subtract(float a, float b)
        {
            return a - b;
        }

        public float Scale(float a, double b)
        {
            return (float)(a * b);
        }

        public double IntervalSize(float a, float b)
        {
            // Casting b to double promotes a too, so the difference is not rounded to float first.
            return System.Math.Abs((double)b - a);
        }

        public bool Equals(float a, float b)
        {
            return a == b;
        }
    }
}
