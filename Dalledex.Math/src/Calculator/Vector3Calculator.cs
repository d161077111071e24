/*
 * Adapts Vector3 arithmetic to the IInterpolationCalculator contract, narrowing double scale
 * factors to float.
 */
namespace Dalledex.Math.Calculator
{
    public struct Vector3Calculator : IInterpolationCalculator<Vector3>
    {
        public Vector3 Add(Vector3 a, Vector3 b)
        {
            return Vector3.Add(ref a, ref b);
        }

        public Vector3 Subtract(Vector3 a, Vector3 b)
        {
            return Vector3.Subtract(ref a, ref b);
        }

        public Vector3 Scale(Vector3 a, double b)
        {
            return Vector3.Multiply(ref a, (float)b);
        }

        public double IntervalSize(Vector3 a, Vector3 b)
        {
            // Vector3.Length takes the square root of the difference's dot product with itself, so
            // a difference of (3, 4, 0) gives 5.
            var diff = b - a;
            return Vector3.Length(ref diff);
        }

        public bool Equals(Vector3 a, Vector3 b)
        {
            // Exact component-wise equality, with no tolerance.
            return a == b;
        }
    }
}
