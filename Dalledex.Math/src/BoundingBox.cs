/*
 * Represents an axis-aligned box in 3D by its Min and Max corners, with building, merging,
 * containment, sphere overlap and transformation. The constructor runs Normalize, so a box built
 * from two corners in any order ends with Min not above Max on each axis. An empty box is a
 * separate state made by Invalidate, with Min at float.MaxValue and Max at float.MinValue.
 * ExtendBy then grows it point by point, and CreateFromPoints and Transform both rely on this.
 * Equality compares the six floats exactly.
 */
using System;
using System.Collections.Generic;

namespace Dalledex.Math
{
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        /// <summary>
        /// Lowest corner. The constructor and Normalize keep each component at or below Max, but
        /// Invalidate and direct field writes do not.
        /// </summary>
        public Vector3 Min;
        public Vector3 Max;

        /// <summary>
        /// Width, Height and Depth are Max minus Min on one axis, so an invalidated box gives
        /// negative infinity, since float.MinValue minus float.MaxValue overflows.
        /// </summary>
        public float Width
        {
            get { return Max.X - Min.X; }
        }

        public float Height
        {
            get { return Max.Y - Min.Y; }
        }

        public float Depth
        {
            get { return Max.Z - Min.Z; }
        }

        /// <summary>
        /// Returns the center point of the bounding box
        /// </summary>
        public Vector3 Center
        {
            get
            {
                // Midpoint of the corners: Min (0, 2, 4) and Max (2, 4, 8) sum to (2, 6, 12),
                // which is halved to (1, 3, 6).
                Vector3 sum;
                Vector3.Add(ref Min, ref Max, out sum);
                return Vector3.Multiply(ref sum, 0.5f);
            }
        }

        /// <summary>
        /// Constructs a bounding box with the min and max vectors specified.
        /// </summary>
        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
            // Swaps any axis where min exceeds max, so corners may be passed in any order. This
            // also means the constructor cannot produce the empty state that Invalidate sets.
            Normalize();
        }

        #region Merge
        /// <summary>
        /// Smallest box holding both inputs: the per-axis minimum of the Mins and maximum of the
        /// Maxes. An invalidated input acts as identity, because its float.MaxValue Min and
        /// float.MinValue Max lose these comparisons to any finite value, so merging into an empty
        /// box yields the other box.
        /// </summary>
        public static void CreateMerged(
            ref BoundingBox original,
            ref BoundingBox additional,
            out BoundingBox result)
        {
            var ax = original.Min.X < additional.Min.X ? original.Min.X : additional.Min.X;
            var ay = original.Min.Y < additional.Min.Y ? original.Min.Y : additional.Min.Y;
            var az = original.Min.Z < additional.Min.Z ? original.Min.Z : additional.Min.Z;
            var bx = original.Max.X > additional.Max.X ? original.Max.X : additional.Max.X;
            var by = original.Max.Y > additional.Max.Y ? original.Max.Y : additional.Max.Y;
            var bz = original.Max.Z > additional.Max.Z ? original.Max.Z : additional.Max.Z;
            // Going through the constructor normalizes the result. When both inputs are
            // invalidated, this swaps the extremes into a box spanning the whole float range.
            result = new BoundingBox(new Vector3(ax, ay, az), new Vector3(bx, by, bz));
        }

        public static BoundingBox CreateMerged(
            ref BoundingBox original,
            ref BoundingBox additional)
        {
            BoundingBox result;
            BoundingBox.CreateMerged(ref original, ref additional, out result);
            return result;
        }
        #endregion

        #region Sphere

        /// <summary>
        /// Cube with half-side Radius around the sphere's Center. A negative radius gives min above
        /// max, which the constructor swaps: center (1, 0, 0) with radius -2 becomes Min (-1, -2,
        /// -2), Max (3, 2, 2).
        /// </summary>
        public static BoundingBox CreateFromSphere(
            ref BoundingSphere sphere)
        {
            return new BoundingBox(
                new Vector3(
                    sphere.Center.X - sphere.Radius,
                    sphere.Center.Y - sphere.Radius,
                    sphere.Center.Z - sphere.Radius),
                new Vector3(
                    sphere.Center.X + sphere.Radius,
                    sphere.Center.Y + sphere.Radius,
                    sphere.Center.Z + sphere.Radius));
        }

        public static void CreateFromSphere(
            ref BoundingSphere sphere,
            out BoundingBox result)
        {
            result = new BoundingBox(
                new Vector3(
                    sphere.Center.X - sphere.Radius,
                    sphere.Center.Y - sphere.Radius,
                    sphere.Center.Z - sphere.Radius),
                new Vector3(
                    sphere.Center.X + sphere.Radius,
                    sphere.Center.Y + sphere.Radius,
                    sphere.Center.Z + sphere.Radius));
        }

        /// <summary>
        /// Starts from the invalidated state, so the first point sets both corners and each later
        /// point only widens them. With no points the result stays invalidated, with Min above Max
        /// on every axis. A null sequence throws when enumerated.
        /// </summary>
        public static void CreateFromPoints(
            IEnumerable<Vector3> points,
            out BoundingBox result)
        {
            result = new BoundingBox();
            result.Invalidate();
            foreach (var p in points)
            {
                // The foreach variable is read-only and cannot be passed by ref, hence the copy.
                var point = p;
                result.ExtendBy(ref point);
            }
        }

        public static BoundingBox CreateFromPoints(
            IEnumerable<Vector3> points)
        {
            BoundingBox result;
            BoundingBox.CreateFromPoints(points, out result);
            return result;
        }
        #endregion

        public override string ToString()
        {
            // Numbers are formatted with the current culture, giving text such as "Min (0, 0, 0)
            // Max (1, 1, 1)".
            return string.Format(
                "Min ({0}, {1}, {2}) Max ({3}, {4}, {5})",
                Min.X,
                Min.Y,
                Min.Z,
                Max.X,
                Max.Y,
                Max.Z);
        }

        /// <summary>
        /// Test if a point is inside this bounding box
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool Contains(ref Vector3 point)
        {
            // Bounds are inclusive on every face, so a point on the surface counts as inside. Any
            // NaN coordinate fails its comparisons and gives false, and an invalidated box
            // contains no point.
            if (point.X >= Min.X && point.X <= Max.X)
                if (point.Y >= Min.Y && point.Y <= Max.Y)
                    if (point.Z >= Min.Z && point.Z <= Max.Z)
                        return true;

            return false;
        }

        public bool Contains(float x, float y, float z)
        {
            // Same inclusive test on separate coordinates, without building a Vector3.
            if (x >= Min.X && x <= Max.X)
                if (y >= Min.Y && y <= Max.Y)
                    if (z >= Min.Z && z <= Max.Z)
                        return true;

            return false;
        }

        /// <summary>
        /// Resets the bounding box to be emtpy so it can be extended by calling ExtendBy
        /// </summary>
        public void Invalidate()
        {
            // Extreme opposite values put the box in an empty state that the first ExtendBy call
            // overwrites. Normalize would instead swap it into a box covering the whole float
            // range.
            Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        }

        /// <summary>
        /// Offsets this bounding box by the vector specified.
        /// </summary>
        public void Offset(ref Vector3 offset)
        {
            // Both corners move by the same vector, so the size is unchanged.
            Vector3.Add(ref Min, ref offset, out Min);
            Vector3.Add(ref Max, ref offset, out Max);
        }

        /// <summary>
        /// Extends the bounding box to contain the given point.
        /// </summary>
        public void ExtendBy(ref Vector3 point)
        {
            // Each axis is checked against both corners independently, not with else. On an
            // invalidated box the first point therefore sets Min and Max together: extending by
            // (3, 5, 7) gives Min = Max = (3, 5, 7).
            if (point.X < Min.X)
                Min.X = point.X;
            if (point.X > Max.X)
                Max.X = point.X;
            if (point.Y < Min.Y)
                Min.Y = point.Y;
            if (point.Y > Max.Y)
                Max.Y = point.Y;
            if (point.Z < Min.Z)
                Min.Z = point.Z;
            if (point.Z > Max.Z)
                Max.Z = point.Z;
        }

        /// <summary>
        /// If this bounding box has invalid data (min larger than max), then will correct the data.
        /// </summary>
        public void Normalize()
        {
            // Swaps per axis only where Max is below Min. Equal or already ordered axes are left
            // as they are.
            float v;
            if (Max.X < Min.X)
            {
                v = Min.X;
                Min.X = Max.X;
                Max.X = v;
            }
            if (Max.Y < Min.Y)
            {
                v = Min.Y;
                Min.Y = Max.Y;
                Max.Y = v;
            }
            if (Max.Z < Min.Z)
            {
                v = Min.Z;
                Min.Z = Max.Z;
                Max.Z = v;
            }
        }

        /// <summary>
        /// Test if this bounding box intersects or contains a bounding sphere.
        /// </summary>
        /// <param name="sphere"></param>
        /// <returns></returns>
        public bool Intersects(ref BoundingSphere sphere)
        {
            // Tests each axis on its own: it returns false only when the center lies outside a
            // face by more than Radius, and gaps on different axes are never combined. With a box
            // spanning 0 to 1 on all axes and a sphere at (2, 2, 2) with radius 1.5, every axis
            // gap is 1, so it returns true.
            if (sphere.Center.X < Min.X)
            {
                if (Min.X - sphere.Center.X > sphere.Radius)
                    return false;
            }
            else if (sphere.Center.X > Max.X)
            {
                if (sphere.Center.X - Max.X > sphere.Radius)
                    return false;
            }

            if (sphere.Center.Y < Min.Y)
            {
                if (Min.Y - sphere.Center.Y > sphere.Radius)
                    return false;
            }
            else if (sphere.Center.Y > Max.Y)
            {
                if (sphere.Center.Y - Max.Y > sphere.Radius)
                    return false;
            }

            if (sphere.Center.Z < Min.Z)
            {
                if (Min.Z - sphere.Center.Z > sphere.Radius)
                    return false;
            }
            else if (sphere.Center.Z > Max.Z)
            {
                if (sphere.Center.Z - Max.Z > sphere.Radius)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the 8 corners of the bounding box
        /// </summary>
        public Vector3 GetCorner(int corner)
        {
            // Corners 0 to 3 lie on the Min.Z face and 4 to 7 on the Max.Z face; 0 is Min and 4 is
            // Max. Any index outside 0 to 7 falls through to the exception.
            switch (corner)
            {
                case 0: return Min;
                case 1: return new Vector3(Min.X, Max.Y, Min.Z);
                case 2: return new Vector3(Max.X, Max.Y, Min.Z);
                case 3: return new Vector3(Max.X, Min.Y, Min.Z);
                case 4: return Max;
                case 5: return new Vector3(Min.X, Max.Y, Max.Z);
                case 6: return new Vector3(Min.X, Min.Y, Max.Z);
                case 7: return new Vector3(Max.X, Min.Y, Max.Z);
            }
            throw new System.ArgumentOutOfRangeException("corner");
        }

        /// <summary>
        /// Returns a new bounding box, transformed by the given matrix. This results in a larger
        /// bounding box than the original - the size is extended to contain all 8 points
        /// transformed to the new space. Useful for calculation the bounding box in world space
        /// by transforming it by the world matrix.
        /// </summary>
        public BoundingBox Transform(Matrix matrix)
        {
            // Maps all eight corners and grows an invalidated box around them, so the result stays
            // axis-aligned and can be larger than the moved box itself. TransformCoordinate
            // divides by X*M30 + Y*M31 + Z*M32 + M33, and throws ArgumentException when that value
            // is within Constants.Epsilon of zero.
            BoundingBox result = new BoundingBox();
            result.Invalidate();
            for (int i = 0; i < 8; i++)
            {
                var corner = GetCorner(i);
                Vector3.TransformCoordinate(ref corner, ref matrix, out corner);
                result.ExtendBy(ref corner);
            }
            return result;
        }

        /// <summary>
        /// Transform a box based on a rotation and translation.
        /// Takes advantage of the fact that a box as 3 parrlell sets of sides to speed up the computation.
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public BoundingBox TransformFast(Matrix matrix)
        {
            // Create the rotation only matrix.
            float[,] rotationMatrix = new float[3, 3];
            // Copies the upper-left 3x3 part of the matrix, indexed [row, column] like
            // M(row)(column). The bottom row M30 to M33 is not read.
            rotationMatrix[0, 0] = matrix.M00;
            rotationMatrix[1, 0] = matrix.M10;
            rotationMatrix[2, 0] = matrix.M20;

            rotationMatrix[0, 1] = matrix.M01;
            rotationMatrix[1, 1] = matrix.M11;
            rotationMatrix[2, 1] = matrix.M21;

            rotationMatrix[0, 2] = matrix.M02;
            rotationMatrix[1, 2] = matrix.M12;
            rotationMatrix[2, 2] = matrix.M22;

            float[] currentMin = new float[3];
            float[] currentMax = new float[3];
            currentMin[0] = this.Min.X;
            currentMax[0] = this.Max.X;

            currentMin[1] = this.Min.Y;
            currentMax[1] = this.Max.Y;

            currentMin[2] = this.Min.Z;
            currentMax[2] = this.Max.Z;

            float[] resultMin = new float[3];
            float[] resultMax = new float[3];

            // Each output axis starts at the translation. Then, for each input axis, it gains the
            // smaller product into the minimum and the larger into the maximum.
            resultMin[0] = resultMax[0] = matrix.Translation.X;
            resultMin[1] = resultMax[1] = matrix.Translation.Y;
            resultMin[2] = resultMax[2] = matrix.Translation.Z;

            // Find the minimum and maximum values.
            for (int row = 0; row < 3; ++row)
            {
                for (int column = 0; column < 3; ++column)
                {
                    float fromMin = rotationMatrix[row, column] * currentMin[column];
                    float fromMax = rotationMatrix[row, column] * currentMax[column];

                    // A negative coefficient flips which input bound gives the smaller product.
                    // With M00 = -1, Min.X = 2 and Max.X = 5, fromMin is -2 and fromMax is -5, so
                    // -5 goes into resultMin and -2 into resultMax.
                    if (fromMin < fromMax)
                    {
                        resultMin[row] += fromMin;
                        resultMax[row] += fromMax;
                    }
                    else
                    {
                        resultMin[row] += fromMax;
                        resultMax[row] += fromMin;
                    }
                }
            }

            return new BoundingBox(new Vector3(resultMin[0], resultMin[1], resultMin[2]), 
                new Vector3(resultMax[0], resultMax[1], resultMax[2]));
        }


        public static bool operator ==(BoundingBox lhs, BoundingBox rhs)
        {
            // Exact float comparison of all six components, with no tolerance. A NaN component
            // makes a box unequal even to itself.
            return lhs.Min.X == rhs.Min.X && lhs.Min.Y == rhs.Min.Y && lhs.Min.Z == rhs.Min.Z
                && lhs.Max.X == rhs.Max.X && lhs.Max.Y == rhs.Max.Y && lhs.Max.Z == rhs.Max.Z;
        }

        public static bool operator !=(BoundingBox lhs, BoundingBox rhs)
        {
            return !(lhs == rhs);
        }

        public override int GetHashCode()
        {
            // XOR of the two corner hashes, each of which Vector3 builds by summing its component
            // hashes. As a result, a box whose Min equals Max hashes to 0.
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Casts only when obj is a BoundingBox, so null or another type gives false.
            return (obj is BoundingBox && this == (BoundingBox)obj);
        }

        public bool Equals(BoundingBox other)
        {
            return this == other;
        }
    }
}
