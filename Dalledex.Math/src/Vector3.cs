using System;
using Dalledex.Math.Single_Precision;

namespace Dalledex.Math
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// Maps 0, 1 and 2 to X, Y and Z; any other index throws. It is private, so only this
        /// struct can use it.
        /// </summary>
        private float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
        }
        
        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public static Vector3 One
        {
            get { return new Vector3(1f, 1f, 1f); }
        }

        public static Vector3 UnitX
        {
            get { return new Vector3(1f, 0f, 0f); }
        }

        public static Vector3 UnitY
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public static Vector3 UnitZ
        {
            get { return new Vector3(0f, 0f, 1f); }
        }

        public static Vector3 Zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        /// <summary>
        /// Gets the forward vector.
        /// </summary>
        /// <value>The forward vector.</value>
        public static Vector3 Forward
        {
            // Forward is +Z and Backward is -Z here; the same value as UnitZ.
            get { return new Vector3(0f, 0f, 1f); }
        }

        /// <summary>
        /// Gets the backward vector.
        /// </summary>
        /// <value>The backward vector.</value>
        public static Vector3 Backward
        {
            get { return new Vector3(0f, 0f, -1f); }
        }

        /// <summary>
        /// Gets the up vector.
        /// </summary>
        /// <value>The up vector.</value>
        public static Vector3 Up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        /// <summary>
        /// Gets the down vector.
        /// </summary>
        /// <value>The down vector.</value>
        public static Vector3 Down
        {
            get { return new Vector3(0f, -1f, 0f); }
        }

        /// <summary>
        /// Gets the left vector.
        /// </summary>
        /// <value>The left vector.</value>
        public static Vector3 Left
        {
            get { return new Vector3(-1f, 0f, 0f); }
        }

        /// <summary>
        /// Gets the right vector.
        /// </summary>
        /// <value>The right vector.</value>
        public static Vector3 Right
        {
            get { return new Vector3(1f, 0f, 0f); }
        }

        public override int GetHashCode()
        {
            // Sum of the component hashes, so vectors that differ only by permuting components,
            // such as (1,2,3) and (3,2,1), share a hash.
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
        }

        public override string ToString()
        {
            return "Vector3: (" + X + ", " + Y + ", " + Z + ")";
        }

        public static Vector3 Add(ref Vector3 value1, ref Vector3 value2)
        {
            return new Vector3(
                value1.X + value2.X,
                value1.Y + value2.Y,
                value1.Z + value2.Z);
        }

        /// <summary>
        /// Adds all the values of value1 and value2 to together and stores the result in value.
        /// value.X = value1.X + value2.X;
        /// value.Y = value1.Y + value2.Y;
        /// value.Z = value1.Z + value2.Z;
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="value"></param>
        public static void Add(ref Vector3 value1, ref Vector3 value2, out Vector3 value)
        {
            value.X = value1.X + value2.X;
            value.Y = value1.Y + value2.Y;
            value.Z = value1.Z + value2.Z;
        }

        /// <summary>
        /// Adds value1 X to value2 X
        /// Adds value1 Y to value2 Y 
        /// Adds value1 Z to value2 Z
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3 Subtract(ref Vector3 value1, ref Vector3 value2)
        {
            return new Vector3(
                value1.X - value2.X,
                value1.Y - value2.Y,
                value1.Z - value2.Z);
        }

        public static void Subtract(ref Vector3 value1, ref Vector3 value2, out Vector3 value)
        {
            value.X = value1.X - value2.X;
            value.Y = value1.Y - value2.Y;
            value.Z = value1.Z - value2.Z;
        }

        /// <summary>
        /// Subtracts the values of value2 from the values of value1.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static Vector3 operator -(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        public static Vector3 Multiply(ref Vector3 value1, ref Vector3 value2)
        {
            return new Vector3(
                value1.X * value2.X,
                value1.Y * value2.Y,
                value1.Z * value2.Z);
        }

        public static void Multiply(ref Vector3 value1, ref Vector3 value2, out Vector3 value)
        {
            value.X = value1.X * value2.X;
            value.Y = value1.Y * value2.Y;
            value.Z = value1.Z * value2.Z;
        }

        /// <summary>
        /// Multiplies the values of left by right.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Vector3 operator *(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X * right.X, left.Y * right.Y, left.Z * right.Z);
        }

        public static Vector3 Multiply(ref Vector3 value1, float value2)
        {
            return new Vector3(
                value1.X * value2,
                value1.Y * value2,
                value1.Z * value2);
        }

        public static void Multiply(ref Vector3 value1, float value2, out Vector3 value)
        {
            value.X = value1.X * value2;
            value.Y = value1.Y * value2;
            value.Z = value1.Z * value2;
        }

        /// <summary>
        /// Multiplies all the values of the vector with the float.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Vector3 operator *(Vector3 left, float right)
        {
            return new Vector3(left.X * right, left.Y * right, left.Z * right);
        }

        public static Vector3 operator *(float left, Vector3 right)
        {
            return new Vector3(left * right.X, left * right.Y, left * right.Z);
        }

        public static Vector3 Divide(ref Vector3 value1, ref Vector3 value2)
        {
            return new Vector3(
                value1.X / value2.X,
                value1.Y / value2.Y,
                value1.Z / value2.Z);
        }

        public static void Divide(ref Vector3 value1, ref Vector3 value2, out Vector3 value)
        {
            value.X = value1.X / value2.X;
            value.Y = value1.Y / value2.Y;
            value.Z = value1.Z / value2.Z;
        }

        /// <summary>
        /// Divides the values of left by right.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Vector3 operator /(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X / right.X, left.Y / right.Y, left.Z / right.Z);
        }

        public static Vector3 Divide(ref Vector3 value1, float value2)
        {
            return new Vector3(
                value1.X / value2,
                value1.Y / value2,
                value1.Z / value2);
        }

        public static void Divide(ref Vector3 value1, float value2, out Vector3 value)
        {
            value.X = value1.X / value2;
            value.Y = value1.Y / value2;
            value.Z = value1.Z / value2;
        }

        /// <summary>
        /// Divides all the values of the vector by the float.
        /// </summary>		
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Vector3 operator /(Vector3 left, float right)
        {
            return new Vector3(left.X / right, left.Y / right, left.Z / right);
        }

        public static Vector3 operator /(float left, Vector3 right)
        {
            return new Vector3(left / right.X, left / right.Y, left / right.Z);
        }

        public static Vector3 Negate(ref Vector3 value1)
        {
            return new Vector3(-value1.X, -value1.Y, -value1.Z);
        }

        /// <summary>
        /// Negates all the values of the vector
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector3 operator -(Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }

        /// <summary>
        /// Tests if this object is equal to the parameter obj. 
        /// Returns true if: 
        /// - the object is a Vector3
        /// - the Vector3.x == this.x 
        /// - the Vector3.y == this.y 
        /// - the Vector3.z == this.z
        /// Returns false in every other cases
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is Vector3)
                return Equals((Vector3)obj);
            return false;
        }

        public bool Equals(ref Vector3 value1)
        {
            // Exact component comparison with no epsilon, so results that differ only by rounding
            // compare unequal.
            if (X == value1.X && Y == value1.Y && Z == value1.Z)
                return true;
            return false;
        }

        public bool Equals(Vector3 value1)
        {
            if (X == value1.X && Y == value1.Y && Z == value1.Z)
                return true;
            return false;
        }

        /// <summary>
        /// Tests if the two Vector3's are equal to one another by check to see if all the x, y, z values are equal.
        /// Returns true if they are. False if not.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static bool operator ==(Vector3 value1, Vector3 value2)
        {
            return value1.Equals(ref value2);
        }

        /// <summary>
        /// Tests if the two Vector3's are equal to one another by check to see if one of x, y, z value is different.
        /// Returns false only if all three values are the same. Returns true if one of them is different.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static bool operator !=(Vector3 value1, Vector3 value2)
        {
            return !value1.Equals(ref value2);
        }

        /// <summary>
        /// Scales the x, y, z values by the inverse of the vector's length so that it has a length of 1.
        /// </summary>
        public void Normalize()
        {
            // There is no zero-length guard; a zero vector gets an infinite factor and its
            // components become NaN.
            float inverseLength = 1.0f / Length(ref this);
            X *= inverseLength;
            Y *= inverseLength;
            Z *= inverseLength;
        }

        /// <summary>
        /// Returns a copy of value1 scaled to a length of 1.
        /// </summary>
        /// <param name="value1"></param>
        /// <returns></returns>
        public static Vector3 Normalize(ref Vector3 value1)
        {
            var result = value1;
            result.Normalize();
            return result;
        }

        /// <summary>
        /// Returns the length of the value1's x, y, z values
        /// as the square root of its squared length.
        /// </summary>
        /// <param name="value1"></param>
        /// <returns></returns>
        public static float Length(ref Vector3 value1)
        {
            // The square root is taken in double and the result narrowed back to float.
            return (float)System.Math.Sqrt(LengthSquared(ref value1));
        }

        /// <summary>
        /// Returns the dot product of the value1's x, y, z values
        /// </summary>
        /// <param name="value1"></param>
        /// <returns></returns>
        public static float LengthSquared(ref Vector3 value1)
        {
            return Dot(ref value1, ref value1);
        }

        /// <summary>
        /// Returns the the distance between the two vectors
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static float Distance(ref Vector3 value1, ref Vector3 value2)
        {
            return (float)System.Math.Sqrt(DistanceSquared(ref value1, ref value2));
        }

        /// <summary>
        /// Returns the squared length the difference between the vector3's value1 and value2
        /// Essentially getting the distance between the two vectors without taking the square root at the end. 
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static float DistanceSquared(ref Vector3 value1, ref Vector3 value2)
        {
            Vector3 result;
            Subtract(ref value1, ref value2, out result);
            return LengthSquared(ref result);
        }

        public static Vector3 TransformCoordinate(ref Vector3 value, ref Matrix transform)
        {
            // The fourth row of the matrix yields the homogeneous w used for the perspective
            // divide.
            float divide = ((value.X * transform.M30) + (value.Y * transform.M31)) + ((value.Z * transform.M32) + transform.M33);
            // A w within about 2.4e-7 of zero is rejected with ArgumentException instead of being
            // divided by.
            if ((divide < Constants.Epsilon) && (divide > -Constants.Epsilon))
                throw new ArgumentException("Invalid matrix passed into TransformCoordinate", "transform");

            float inverseDivide = 1f / divide;
            return new Vector3(
                (((value.X * transform.M00) + (value.Y * transform.M01)) + ((value.Z * transform.M02) + transform.M03)) * inverseDivide,
                (((value.X * transform.M10) + (value.Y * transform.M11)) + ((value.Z * transform.M12) + transform.M13)) * inverseDivide,
                (((value.X * transform.M20) + (value.Y * transform.M21)) + ((value.Z * transform.M22) + transform.M23)) * inverseDivide);
        }

        public static void TransformCoordinate(ref Vector3 value, ref Matrix transform, out Vector3 result)
        {
            // Same w computation and near-zero rejection as the returning overload.
            float divide = ((value.X * transform.M30) + (value.Y * transform.M31)) + ((value.Z * transform.M32) + transform.M33);
            if ((divide < Constants.Epsilon) && (divide > -Constants.Epsilon))
                throw new ArgumentException("Invalid matrix passed into TransformCoordinate", "transform");

            float inverseDivide = 1f / divide;
            result = new Vector3(
                (((value.X * transform.M00) + (value.Y * transform.M01)) + ((value.Z * transform.M02) + transform.M03)) * inverseDivide,
                (((value.X * transform.M10) + (value.Y * transform.M11)) + ((value.Z * transform.M12) + transform.M13)) * inverseDivide,
                (((value.X * transform.M20) + (value.Y * transform.M21)) + ((value.Z * transform.M22) + transform.M23)) * inverseDivide);
        }

        public static Vector3 TransformCoordinate(ref Vector3 value, ref Quaternion rotation)
        {
            // Rotates by the quaternion as v + 2w(q×v) + 2(q×(q×v)), where q is the quaternion's
            // vector part. This is only a pure rotation when the quaternion has unit length.
            var quatVec = new Vector3(rotation.X, rotation.Y, rotation.Z);
            var uv = Cross(ref quatVec, ref value);
            var uuv = Cross(ref quatVec, ref uv);

            // Scaling uv in place through out is valid here because each component is read before
            // it is written.
            Multiply(ref uv, Constants.Two * rotation.W, out uv);
            Multiply(ref uuv, Constants.Two, out uuv);

            Vector3 result;
            Add(ref value, ref uv, out result);
            Add(ref result, ref uuv, out result);
            return result;
        }

        public static void TransformCoordinate(ref Vector3 value, ref Quaternion rotation, out Vector3 result)
        {
            var quatVec = new Vector3(rotation.X, rotation.Y, rotation.Z);
            var uv = Cross(ref quatVec, ref value);
            var uuv = Cross(ref quatVec, ref uv);

            Multiply(ref uv, (Constants.Two * rotation.W), out uv);
            Multiply(ref uuv, Constants.Two, out uuv);
            Add(ref value, ref uv, out result);
            // result is both input and output; this works because each component is read before it
            // is written.
            Add(ref result, ref uuv, out result);
        }

        public static Vector3 TransformNormal(
            ref Vector3 value,
            ref Matrix transform)
        {
            // Uses only the upper 3x3 of the matrix, so translation and the w divide are ignored,
            // unlike TransformCoordinate.
            var x = (value.X * transform.M00) + (value.Y * transform.M01) + (value.Z * transform.M02);
            var y = (value.X * transform.M10) + (value.Y * transform.M11) + (value.Z * transform.M12);
            var z = (value.X * transform.M20) + (value.Y * transform.M21) + (value.Z * transform.M22);
            return new Vector3(x, y, z);
        }

        public static void TransformNormal(
            ref Vector3 value,
            ref Matrix transform,
            out Vector3 result)
        {
            // Built whole, so value is read in full before result, which may be value itself, changes.
            result = new Vector3(
                (value.X * transform.M00) + (value.Y * transform.M01) + (value.Z * transform.M02),
                (value.X * transform.M10) + (value.Y * transform.M11) + (value.Z * transform.M12),
                (value.X * transform.M20) + (value.Y * transform.M21) + (value.Z * transform.M22));
        }

        public static Vector3 TransformNormal(ref Vector3 value, ref Quaternion rotation)
        {
            // A rotation has no translation part, so normals and points transform the same way.
            return TransformCoordinate(ref value, ref rotation);
        }

        public static void TransformNormal(ref Vector3 value, ref Quaternion rotation, out Vector3 result)
        {
            TransformCoordinate(ref value, ref rotation, out result);
        }

        /// <summary>
        /// No bounds or overlap checks are made; indices past either array throw
        /// IndexOutOfRangeException partway through, leaving earlier elements already written.
        /// </summary>
        public static void TransformCoordinates(Vector3[] sourceArray, int sourceIndex, ref Matrix matrix, Vector3[] destinationArray, int destinationIndex, int length)
        {
            for (int i = 0; i < length; i++)
                TransformCoordinate(ref sourceArray[sourceIndex + i], ref matrix, out destinationArray[destinationIndex + i]);
        }

        public static void TransformNormals(Vector3[] sourceArray, int sourceIndex, ref Matrix matrix, Vector3[] destinationArray, int destinationIndex, int length)
        {
            for (int i = 0; i < length; i++)
                TransformNormal(ref sourceArray[sourceIndex + i], ref matrix, out destinationArray[destinationIndex + i]);
        }

        public static Vector3 Min(ref Vector3 value1, ref Vector3 value2)
        {
            return new Vector3(
                System.Math.Min(value1.X, value2.X),
                System.Math.Min(value1.Y, value2.Y),
                System.Math.Min(value1.Z, value2.Z));
        }

        public static Vector3 Max(ref Vector3 value1, ref Vector3 value2)
        {
            return new Vector3(
                System.Math.Max(value1.X, value2.X),
                System.Math.Max(value1.Y, value2.Y),
                System.Math.Max(value1.Z, value2.Z));
        }

        /// <summary>
        /// Returns the X, Y, Z cross products of the two vectors
        /// value1 ^ value2
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static Vector3 Cross(ref Vector3 value1, ref Vector3 value2)
        {
            return new Vector3(
                value1.Y * value2.Z - value1.Z * value2.Y,
                value1.Z * value2.X - value1.X * value2.Z,
                value1.X * value2.Y - value1.Y * value2.X);
        }

        /// <summary>
        /// Returns the dot products of the value1 and value2 vectors
        /// value1.x * value2.x + value1.y * value2.y + value1.z * value2.z
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static float Dot(ref Vector3 value1, ref Vector3 value2)
        {
            return value1.X * value2.X + value1.Y * value2.Y + value1.Z * value2.Z;
        }

        /// <summary>
        /// Min is tested first, so if min exceeds max on an axis the result is min for values below
        /// it and max for values above it.
        /// </summary>
        public static Vector3 Clamp(ref Vector3 value1, ref Vector3 min, ref Vector3 max)
        {
            return new Vector3(
                (value1.X < min.X) ? min.X : ((value1.X > max.X) ? max.X : value1.X),
                (value1.Y < min.Y) ? min.Y : ((value1.Y > max.Y) ? max.Y : value1.Y),
                (value1.Z < min.Z) ? min.Z : ((value1.Z > max.Z) ? max.Z : value1.Z));
        }

        /// <summary>
        /// Returns v1 when f and g are both 0, v2 when f is 1 and g is 0, and v3 when f is 0 and g
        /// is 1.
        /// </summary>
        public static Vector3 Barycentric(ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float f, float g)
        {
            return new Vector3(
                v1.X + f * (v2.X - v1.X) + g * (v3.X - v1.X),
                v1.Y + f * (v2.Y - v1.Y) + g * (v3.Y - v1.Y),
                v1.Z + f * (v2.Z - v1.Z) + g * (v3.Z - v1.Z));
        }

        /// <summary>
        /// The amount is not clamped; 0 gives left, 1 gives right, and values outside that range
        /// extrapolate. For example, 0.5 between (0,0,0) and (2,4,6) gives (1,2,3).
        /// </summary>
        public static Vector3 Lerp(ref Vector3 left, ref Vector3 right, float amount)
        {
            return new Vector3(
                left.X + amount * (right.X - left.X),
                left.Y + amount * (right.Y - left.Y),
                left.Z + amount * (right.Z - left.Z));
        }

        public static void Lerp(ref Vector3 left, ref Vector3 right, float amount, out Vector3 result)
        {
            result = new Vector3(
                left.X + amount * (right.X - left.X),
                left.Y + amount * (right.Y - left.Y),
                left.Z + amount * (right.Z - left.Z));
        }

        public static Vector3 Hermite(
            ref Vector3 v1,
            ref Vector3 t1,
            ref Vector3 v2,
            ref Vector3 t2,
            float s)
        {
            // Cubic Hermite basis weights. At s = 0 only v1's weight is 1 and at s = 1 only v2's
            // weight is 1, so the curve starts at v1 and ends at v2; t1 and t2 are the tangents
            // there.
            float sSquared = s * s;
            float sCubed = s * sSquared;
            float h1 = (2f * sCubed - 3f * sSquared) + 1f;
            float h2 = (-2f * sCubed) + (3f * sSquared);
            float h3 = (sCubed - 2f * sSquared) + s;
            float h4 = sCubed - sSquared;

            return new Vector3(
                h1 * v1.X + h2 * v2.X + h3 * t1.X + h4 * t2.X,
                h1 * v1.Y + h2 * v2.Y + h3 * t1.Y + h4 * t2.Y,
                h1 * v1.Z + h2 * v2.Z + h3 * t1.Z + h4 * t2.Z);
        }

        public static Vector3 CatmullRom(
            ref Vector3 v1,
            ref Vector3 v2,
            ref Vector3 v3,
            ref Vector3 v4,
            float s)
        {
            // Catmull-Rom weights, where the curve passes through v2 at s = 0 and through v3 at s
            // = 1; v1 and v4 only shape the tangents. The weights sum to 1 for every s.
            float sSquared = s * s;
            float sCubed = s * sSquared;
            float weight1 = ((-0.5f * sCubed) + sSquared) - (0.5f * s);
            float weight2 = ((1.5f * sCubed) - (2.5f * sSquared)) + 1f;
            float weight3 = ((-1.5f * sCubed) + (2f * sSquared)) + (0.5f * s);
            float weight4 = (0.5f * sCubed) - (0.5f * sSquared);

            return new Vector3(
                weight1 * v1.X + weight2 * v2.X + weight3 * v3.X + weight4 * v4.X,
                weight1 * v1.Y + weight2 * v2.Y + weight3 * v3.Y + weight4 * v4.Y,
                weight1 * v1.Z + weight2 * v2.Z + weight3 * v3.Z + weight4 * v4.Z);
        }
    }
}
