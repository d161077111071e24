using Dalledex.Core;
using Dalledex.Math.Calculator;

namespace Dalledex.Math.Interpolation
{
    /// <summary>
    /// Interpolates along a list of points, doing all arithmetic through TCalculator. Linear,
    /// Cosine and Catmull_Rom run through the segments between consecutive points; Bezier takes
    /// every point as a control point of one curve.
    /// </summary>
    [CompletionStatus(DevelopmentState.Functional)]
    public class GenericInterpolator<T, TCalculator> where TCalculator : struct, IInterpolationCalculator<T>
    {
        /// <summary>
        /// Amount 0 gives the first point and 1 the last. Fast gives every segment an equal share
        /// of the amount; Accurate gives each the share of its IntervalSize.
        /// </summary>
        /// <exception cref="InterpolationException">Fewer than two points, or an amount outside 0 to 1.</exception>
        public T Interpolate(T[] points, double amount, InterpolationType type, InterpolationQuality quality)
        {
            if (points == null || points.Length < 2)
                throw new InterpolationException("Interpolation needs at least two points.");
            if (amount < 0.0 || amount > 1.0)
                throw new InterpolationException("The amount " + amount + " lies outside 0 to 1.");

            if (type == InterpolationType.Bezier)
                return Bezier(points, amount);

            int segment;
            double t = FindSegment(points, amount, quality, out segment);
            T start = points[segment];
            T end = points[segment + 1];

            switch (type)
            {
                case InterpolationType.Cosine:
                    return Lerp(start, end, (1.0 - System.Math.Cos(System.Math.PI * t)) / 2.0);
                case InterpolationType.Catmull_Rom:
                    // An end point stands in for a neighbour that the points do not have.
                    T before = points[System.Math.Max(segment - 1, 0)];
                    T after = points[System.Math.Min(segment + 2, points.Length - 1)];
                    return CatmullRom(before, start, end, after, t);
                default:
                    return Lerp(start, end, t);
            }
        }

        /// <summary>
        /// Returns the segment's local amount, from 0 at its first point to 1 at its second.
        /// </summary>
        private static double FindSegment(T[] points, double amount, InterpolationQuality quality, out int segment)
        {
            int last = points.Length - 2;
            if (quality == InterpolationQuality.Fast)
            {
                double position = amount * (last + 1);
                segment = System.Math.Min((int)position, last);
                return position - segment;
            }

            TCalculator calculator = default(TCalculator);
            double[] sizes = new double[last + 1];
            double total = 0.0;
            for (int i = 0; i <= last; i++)
            {
                sizes[i] = calculator.Equals(points[i], points[i + 1]) ? 0.0 : calculator.IntervalSize(points[i], points[i + 1]);
                total += sizes[i];
            }

            double remaining = amount * total;
            segment = 0;
            while (segment < last && (sizes[segment] == 0.0 || remaining > sizes[segment]))
            {
                remaining -= sizes[segment];
                segment++;
            }
            if (sizes[segment] == 0.0)
                return 0.0;
            return System.Math.Min(remaining / sizes[segment], 1.0);
        }

        private static T Lerp(T start, T end, double t)
        {
            TCalculator calculator = default(TCalculator);
            return calculator.Add(start, calculator.Scale(calculator.Subtract(end, start), t));
        }

        /// <summary>
        /// The weights of Vector3.CatmullRom: the curve passes through v2 at 0 and v3 at 1.
        /// </summary>
        private static T CatmullRom(T v1, T v2, T v3, T v4, double s)
        {
            TCalculator calculator = default(TCalculator);
            double squared = s * s;
            double cubed = s * squared;
            T first = calculator.Add(
                calculator.Scale(v1, (-0.5 * cubed + squared) - 0.5 * s),
                calculator.Scale(v2, (1.5 * cubed - 2.5 * squared) + 1.0));
            T second = calculator.Add(
                calculator.Scale(v3, (-1.5 * cubed + 2.0 * squared) + 0.5 * s),
                calculator.Scale(v4, 0.5 * cubed - 0.5 * squared));
            return calculator.Add(first, second);
        }

        /// <summary>
        /// De Casteljau's repeated linear blends of the control points.
        /// </summary>
        private static T Bezier(T[] points, double amount)
        {
            T[] blend = (T[])points.Clone();
            for (int count = blend.Length - 1; count > 0; count--)
            {
                for (int i = 0; i < count; i++)
                    blend[i] = Lerp(blend[i], blend[i + 1], amount);
            }
            return blend[0];
        }
    }
}
