/*
 * Holds one shared GenericInterpolator for each of double, float, Vector2 and Vector3, each paired
 * with the calculator struct for that type. Static initialization creates them before first use,
 * and all callers share the same instances.
 */
using Dalledex.Core;
using Dalledex.Math;
using Dalledex.Math.Calculator;

namespace Dalledex.Math.Interpolation
{
    [CompletionStatus(DevelopmentState.Functional)]
    public static class Interpolator
    {
        public static GenericInterpolator<double, doubleCalculator> Double =
            new GenericInterpolator<double, doubleCalculator>();

        public static GenericInterpolator<float, floatCalculator> Float =
            new GenericInterpolator<float, floatCalculator>();

        public static GenericInterpolator<Vector2, Vector2Calculator> Vector2 =
            new GenericInterpolator<Vector2, Vector2Calculator>();

        public static GenericInterpolator<Vector3, Vector3Calculator> Vector3 =
            new GenericInterpolator<Vector3, Vector3Calculator>();
    }
}
