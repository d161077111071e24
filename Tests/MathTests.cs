/*
 * Tests the float and double vector types, bounding boxes and spheres, and the interpolator
 * against values worked out by hand. Results that involve rounding go through Near, and exact
 * Assert.Equal is used where the arithmetic is exact in binary floating point.
 */
using System;
using Dalledex.Math;
using Dalledex.Math.Interpolation;
using Xunit;

namespace Dalledex.Tests
{
    public class MathTests
    {
        /// <summary>
        /// The tolerance is 1e-5 for float here and 1e-12 for the double overload below.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(ref expected, ref actual) < 1e-5f, "expected " + expected + ", got " + actual);
        }

        static void Near(Vector3d expected, Vector3d actual)
        {
            Assert.True(Vector3d.Distance(ref expected, ref actual) < 1e-12, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Translate puts the translation in the last column (M03, M13, M23) and w in M33.
        /// TransformCoordinate then divides the result by w.
        /// </summary>
        static Matrix Translate(float x, float y, float z, float w)
        {
            return new Matrix { M00 = 1, M11 = 1, M22 = 1, M33 = w, M03 = x, M13 = y, M23 = z };
        }

        [Fact]
        public void Vector3Arithmetic()
        {
            // With a and b as given, a - b = (-3, -4, 0), so the distance is 5, and the dot
            // product is 4 + 12 + 9 = 25.
            Vector3 a = new Vector3(1, 2, 3), b = new Vector3(4, 6, 3), x = Vector3.UnitX, y = Vector3.UnitY;
            Assert.Equal(new Vector3(5, 8, 6), a + b);
            Assert.Equal(new Vector3(-3, -4, 0), a - b);
            Assert.Equal(new Vector3(2, 4, 6), a * 2f);
            Assert.Equal(5f, Vector3.Distance(ref a, ref b));
            Assert.Equal(25f, Vector3.Dot(ref a, ref b));
            Assert.Equal(Vector3.UnitZ, Vector3.Cross(ref x, ref y));
            Vector3 c = new Vector3(3, 0, 4);
            Assert.Equal(5f, Vector3.Length(ref c));
            c.Normalize();
            Near(new Vector3(0.6f, 0, 0.8f), c);
            // The result is the midpoint of a and b.
            Assert.Equal(new Vector3(2.5f, 4, 3), Vector3.Lerp(ref a, ref b, 0.5f));
            // Hermite returns the first point at 0 and the second at 1, whatever the tangents.
            // CatmullRom runs between its second and third points, so it gives x at 0 and y at 1.
            Assert.Equal(a, Vector3.Hermite(ref a, ref x, ref b, ref y, 0f));
            Assert.Equal(b, Vector3.Hermite(ref a, ref x, ref b, ref y, 1f));
            Assert.Equal(x, Vector3.CatmullRom(ref a, ref x, ref y, ref b, 0f));
            Assert.Equal(y, Vector3.CatmullRom(ref a, ref x, ref y, ref b, 1f));
        }

        [Fact]
        public void Vector3Transforms()
        {
            Vector3 one = Vector3.One, x = Vector3.UnitX;
            Matrix m = Translate(1, 2, 3, 2);
            // One is moved by (1, 2, 3) to (2, 3, 4), then divided by w = 2, giving (1, 1.5, 2).
            Near(new Vector3(1, 1.5f, 2), Vector3.TransformCoordinate(ref one, ref m));
            // TransformNormal ignores both the translation and w, so One comes back unchanged.
            Near(one, Vector3.TransformNormal(ref one, ref m));
            // The quaternion holds sin and cos of 45°, half the turn angle, so it turns 90° about
            // Z and carries UnitX onto UnitY.
            Quaternion quarterTurn = new Quaternion { Z = (float)System.Math.Sin(System.Math.PI / 4), W = (float)System.Math.Cos(System.Math.PI / 4) };
            Near(Vector3.UnitY, Vector3.TransformCoordinate(ref x, ref quarterTurn));
            Vector3[] inPlace = { new Vector3(1, 2, 3) };
            // This matrix maps (x, y, z) to (-y, x, z), so (1, 2, 3) becomes (-2, 1, 3). Source
            // and destination are the same array, which checks that the array overload works in
            // place.
            Matrix turn = new Matrix { M01 = -1, M10 = 1, M22 = 1, M33 = 1 };
            Vector3.TransformNormals(inPlace, 0, ref turn, inPlace, 0, 1);
            Assert.Equal(new Vector3(-2, 1, 3), inPlace[0]);
            // With w = 0 the coordinate transform refuses to divide and throws ArgumentException.
            m.M33 = 0;
            Assert.Throws<ArgumentException>(() => Vector3.TransformCoordinate(ref one, ref m));
        }

        [Fact]
        public void Vector3dArithmeticAndTransforms()
        {
            Vector3d a = new Vector3d(1, 2, 3), b = new Vector3d(4, 6, 3), x = Vector3d.UnitX, y = Vector3d.UnitY, one = Vector3d.One;
            Assert.Equal(new Vector3d(5, 8, 6), a + b);
            Assert.Equal(new Vector3d(-3, -4, 0), a - b);
            Assert.Equal(5.0, Vector3d.Distance(ref a, ref b));
            Assert.Equal(25.0, Vector3d.Dot(ref a, ref b));
            Assert.Equal(Vector3d.UnitZ, Vector3d.Cross(ref x, ref y));
            Vector3d c = new Vector3d(3, 0, 4);
            Assert.Equal(5.0, Vector3d.Length(ref c));
            Near(new Vector3d(0.6, 0, 0.8), Vector3d.Normalize(ref c));
            Assert.Equal(new Vector3d(2.5, 4, 3), Vector3d.Lerp(ref a, ref b, 0.5));
            Assert.Equal(b, Vector3d.Hermite(ref a, ref x, ref b, ref y, 1.0));
            Assert.Equal(x, Vector3d.CatmullRom(ref a, ref x, ref y, ref b, 0.0));

            // This is the same matrix as Translate(1, 2, 3, 2) above, built in double.
            Matrixd m = new Matrixd { M00 = 1, M11 = 1, M22 = 1, M33 = 2, M03 = 1, M13 = 2, M23 = 3 };
            Near(new Vector3d(1, 1.5, 2), Vector3d.TransformCoordinate(ref one, ref m));
            Near(one, Vector3d.TransformNormal(ref one, ref m));
            Quaterniond quarterTurn = new Quaterniond { Z = System.Math.Sin(System.Math.PI / 4), W = System.Math.Cos(System.Math.PI / 4) };
            Near(Vector3d.UnitY, Vector3d.TransformCoordinate(ref x, ref quarterTurn));
            Vector3d[] inPlace = { new Vector3d(1, 2, 3) };
            Matrixd turn = new Matrixd { M01 = -1, M10 = 1, M22 = 1, M33 = 1 };
            // The double array test uses TransformCoordinates. Its w is 1, so it gives the same
            // (-2, 1, 3) as the float normals test.
            Vector3d.TransformCoordinates(inPlace, 0, ref turn, inPlace, 0, 1);
            Assert.Equal(new Vector3d(-2, 1, 3), inPlace[0]);
            m.M33 = 0;
            Assert.Throws<ArgumentException>(() => Vector3d.TransformCoordinate(ref one, ref m));
        }

        [Fact]
        public void BoundingBoxes()
        {
            // The arguments are passed as (max, min), and the constructor still stores Min = Zero
            // and Max = (2, 2, 2).
            BoundingBox box = new BoundingBox(new Vector3(2, 2, 2), Vector3.Zero);
            Assert.Equal(new BoundingBox { Min = Vector3.Zero, Max = new Vector3(2, 2, 2) }, box);
            // Contains counts the boundary as inside, so x = 2 is in and 2.1 is out.
            Assert.True(box.Contains(2, 1, 0));
            Assert.False(box.Contains(2.1f, 1, 0));
            // Corner indexes run 0 to 7, index 2 is (2, 2, 0), and 8 throws
            // ArgumentOutOfRangeException.
            Assert.Equal(new Vector3(2, 2, 0), box.GetCorner(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => box.GetCorner(8));

            BoundingBox other = new BoundingBox(new Vector3(3, -1, 0), new Vector3(4, 0, 1));
            // The merge takes the smallest and largest value of each component: min (0, -1, 0) and
            // max (4, 2, 2).
            Assert.Equal(new BoundingBox(new Vector3(0, -1, 0), new Vector3(4, 2, 2)), BoundingBox.CreateMerged(ref box, ref other));
            Assert.Equal(new BoundingBox(new Vector3(1, 0, -1), new Vector3(3, 5, 2)),
                BoundingBox.CreateFromPoints(new[] { new Vector3(1, 5, -1), new Vector3(3, 0, 2) }));

            BoundingSphere far = new BoundingSphere { Center = new Vector3(5, 1, 1), Radius = 1 };
            BoundingSphere near = new BoundingSphere { Center = new Vector3(3, 1, 1), Radius = 1.5f };
            // A sphere at x = 5 with radius 1 spans 4 to 6 in x and 0 to 2 in y and z.
            Assert.Equal(new BoundingBox(new Vector3(4, 0, 0), new Vector3(6, 2, 2)), BoundingBox.CreateFromSphere(ref far));
            // The far sphere starts at x = 4, beyond the box's x = 2. The near sphere reaches down
            // to x = 1.5, inside the box.
            Assert.False(box.Intersects(ref far));
            Assert.True(box.Intersects(ref near));

            Vector3 offset = Vector3.One;
            // Offset moves both corners by the same vector.
            box.Offset(ref offset);
            Assert.Equal(new BoundingBox(Vector3.One, new Vector3(3, 3, 3)), box);
        }

        [Fact]
        public void TransformAndTransformFastAgree()
        {
            BoundingBox box = new BoundingBox(Vector3.Zero, new Vector3(1, 2, 3));
            // The matrix maps each point to x' = 10 - y, y' = x, z' = z. Over the box corners x'
            // runs 8 to 10, y' 0 to 1 and z' 0 to 3. Transform and TransformFast must agree on
            // that result.
            Matrix turnAndMove = new Matrix { M01 = -1, M10 = 1, M22 = 1, M33 = 1, M03 = 10 };
            BoundingBox expected = new BoundingBox(new Vector3(8, 0, 0), new Vector3(10, 1, 3));
            Assert.Equal(expected, box.Transform(turnAndMove));
            Assert.Equal(expected, box.TransformFast(turnAndMove));
        }

        /// <summary>
        /// Fast spreads the amount evenly over the two segments, so 0.25 is halfway through 0 to
        /// 10. Accurate spaces by distance along the total length of 30, so 0.5 means distance 15.
        /// Cosine Fast at 1/6 is a third into the first segment, where (1 - cos 60°)/2 = 0.25 gives
        /// 2.5. Cosine Accurate at 0.5 is halfway into 10 to 30, where (1 - cos 45°)/2 ≈ 0.1464.
        /// For Bezier, 0.25·0 + 0.5·10 + 0.25·30 = 12.5.
        /// </summary>
        [Theory]
        [InlineData(InterpolationType.Linear, InterpolationQuality.Fast, 0.25, 5.0)]
        [InlineData(InterpolationType.Linear, InterpolationQuality.Fast, 0.5, 10.0)]
        [InlineData(InterpolationType.Linear, InterpolationQuality.Accurate, 0.5, 15.0)]
        [InlineData(InterpolationType.Cosine, InterpolationQuality.Fast, 1.0 / 6, 2.5)]
        [InlineData(InterpolationType.Cosine, InterpolationQuality.Accurate, 0.5, 10 + 20 * 0.14644660940672627)]
        [InlineData(InterpolationType.Catmull_Rom, InterpolationQuality.Fast, 0.25, 3.75)]
        [InlineData(InterpolationType.Catmull_Rom, InterpolationQuality.Accurate, 1.0 / 3, 10.0)]
        [InlineData(InterpolationType.Bezier, InterpolationQuality.Fast, 0.5, 12.5)]
        public void InterpolatesDoubles(InterpolationType type, InterpolationQuality quality, double amount, double expected)
        {
            // Every combination must return the first point at amount 0 and the last at amount 1,
            // to 12 digits.
            double[] points = { 0, 10, 30 };
            Assert.Equal(0.0, Interpolator.Double.Interpolate(points, 0, type, quality));
            Assert.Equal(30.0, Interpolator.Double.Interpolate(points, 1, type, quality), 12);
            Assert.Equal(expected, Interpolator.Double.Interpolate(points, amount, type, quality), 12);
        }

        [Fact]
        public void InterpolatesFloatsAndVectors()
        {
            // Accurate by distance: the total length is 4, so halfway is distance 2, one unit into
            // the 1-to-4 segment.
            Assert.Equal(2f, Interpolator.Float.Interpolate(new[] { 0f, 1f, 4f }, 0.5, InterpolationType.Linear, InterpolationQuality.Accurate), 5);

            Vector2[] repeated = { new Vector2(0, 0), new Vector2(0, 0), new Vector2(3, 4) };
            // Fast lands at the end of the zero-length first segment, giving (0, 0). Accurate
            // spaces by distance over the total length of 5, giving the midpoint (1.5, 2).
            Assert.Equal(new Vector2(0, 0), Interpolator.Vector2.Interpolate(repeated, 0.5, InterpolationType.Linear, InterpolationQuality.Fast));
            Assert.Equal(new Vector2(1.5f, 2), Interpolator.Vector2.Interpolate(repeated, 0.5, InterpolationType.Linear, InterpolationQuality.Accurate));

            Vector3[] corner = { Vector3.Zero, Vector3.One, new Vector3(2, 0, 0) };
            // Catmull-Rom Fast at 0.5 gives the middle point One. Bezier gives 0.25·Zero + 0.5·One
            // + 0.25·(2, 0, 0) = (1, 0.5, 0.5).
            Assert.Equal(Vector3.One, Interpolator.Vector3.Interpolate(corner, 0.5, InterpolationType.Catmull_Rom, InterpolationQuality.Fast));
            Near(new Vector3(1, 0.5f, 0.5f), Interpolator.Vector3.Interpolate(corner, 0.5, InterpolationType.Bezier, InterpolationQuality.Fast));
        }

        [Fact]
        public void InterpolationNeedsTwoPointsAndAnAmountFrom0To1()
        {
            // One point, null points, or an amount outside 0 to 1 each throw
            // InterpolationException, whatever the type or quality.
            Assert.Throws<InterpolationException>(() => Interpolator.Double.Interpolate(new[] { 1.0 }, 0.5, InterpolationType.Linear, InterpolationQuality.Fast));
            Assert.Throws<InterpolationException>(() => Interpolator.Double.Interpolate(null, 0.5, InterpolationType.Linear, InterpolationQuality.Fast));
            Assert.Throws<InterpolationException>(() => Interpolator.Double.Interpolate(new[] { 1.0, 2.0 }, -0.1, InterpolationType.Bezier, InterpolationQuality.Fast));
            Assert.Throws<InterpolationException>(() => Interpolator.Double.Interpolate(new[] { 1.0, 2.0 }, 1.1, InterpolationType.Linear, InterpolationQuality.Accurate));
        }
    }
}
