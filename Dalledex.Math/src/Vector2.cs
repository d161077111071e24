/*
 * A two-float vector with by-reference arithmetic helpers. Equals and the == and != operators
 * share one componentwise comparison.
 */
using System;

namespace Dalledex.Math
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public override int GetHashCode()
        {
            // The sum is order-blind, so (1,2) and (2,1) get the same hash.
            return X.GetHashCode() + Y.GetHashCode();
        }

        /// <summary>
        /// The ref parameters pass the structs without copying. These methods only read them and
        /// never assign them.
        /// </summary>
        public static Vector2 Add(ref Vector2 value1, ref Vector2 value2)
        {
            return new Vector2(value1.X + value2.X, value1.Y + value2.Y);
        }

        public static Vector2 Subtract(ref Vector2 value1, ref Vector2 value2)
        {
            return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
        }

        public static Vector2 operator -(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
        }

        public static Vector2 Multiply(ref Vector2 value1, ref float value2)
        {
            return new Vector2(value1.X * value2, value1.Y * value2);
        }

        public static float Length(ref Vector2 value1)
        {
            // Squares are summed in float, then the root is taken in double and narrowed: (3,4)
            // gives 5.
            return (float)System.Math.Sqrt(value1.X * value1.X + value1.Y * value1.Y);
        }

        public override bool Equals(object obj)
        {
            if (obj is Vector2)
                return Equals((Vector2)obj);
            return false;
        }

        public bool Equals(ref Vector2 value1)
        {
            // Float == makes a vector with a NaN component unequal to itself, and treats 0 and -0
            // as equal.
            return X == value1.X && Y == value1.Y;
        }

        public bool Equals(Vector2 value1)
        {
            return X == value1.X && Y == value1.Y;
        }

        public static bool operator ==(Vector2 value1, Vector2 value2)
        {
            // value2 is a by-value parameter, so passing it by ref touches only the operator's
            // copy.
            return value1.Equals(ref value2);
        }

        public static bool operator !=(Vector2 value1, Vector2 value2)
        {
            return !value1.Equals(ref value2);
        }
    }
}
