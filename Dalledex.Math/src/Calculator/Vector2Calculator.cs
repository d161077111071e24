/*
 * Adapts Vector2 arithmetic to the IInterpolationCalculator contract, so generic interpolation
 * code can add, subtract, scale, measure and compare Vector2 values.
 */
namespace Dalledex.Math.Calculator
{
    public struct Vector2Calculator : IInterpolationCalculator<Vector2>
    {
        public Vector2 Add(Vector2 a, Vector2 b)
        {
            return Vector2.Add(ref a, ref b);
        }

        public Vector2 Subtract(Vector2 a, Vector2 b)
        {
            return Vector2.Subtract(ref a, ref b);
        }

        public Vector2 Scale(Vector2 a, double b)
        {
            // The interface passes scale factors as double, and this narrows them to float.
            var scale = (float)b;
            return Vector2.Multiply(ref a, ref scale);
        }

        public double IntervalSize(Vector2 a, Vector2 b)
        {
            // The size of an interval is the length of the difference b minus a.
            var diff = b - a;
            return Vector2.Length(ref diff);
        }

        public bool Equals(Vector2 a, Vector2 b)
        {
            return a == b;
        }
    }
}
