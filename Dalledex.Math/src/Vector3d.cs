namespace Dalledex.Math {
	using System;
	using Dalledex.Math.Double_Precision;
	
	/// <summary>
	/// Describes a 3D-vector.
	/// </summary>
	public struct Vector3d : IEquatable<Vector3d> {
		#region Public Fields

		/// <summary>
		/// The x coordinate of this <see cref="Vector3d"/>.
		/// </summary>
		public double X;

		/// <summary>
		/// The y coordinate of this <see cref="Vector3d"/>.
		/// </summary>
		public double Y;

		/// <summary>
		/// The z coordinate of this <see cref="Vector3d"/>.
		/// </summary>
		public double Z;

		#endregion

		#region Private Properties

		/// <summary>
		/// Maps index 0, 1 and 2 to X, Y and Z. Any other index throws ArgumentOutOfRangeException,
		/// both for reading and writing.
		/// </summary>
		private double this[int index] {
			get {
				switch(index) {
					case 0:
						return X;

					case 1:
						return Y;

					case 2:
						return Z;
				}
				throw new ArgumentOutOfRangeException("index");
			}
			set {
				switch(index) {
					case 0:
						X = value;
						break;

					case 1:
						Y = value;
						break;

					case 2:
						Z = value;
						break;

					default:
						throw new ArgumentOutOfRangeException("index");
				}
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a vector with a given x, y, and z value.
		/// </summary>
		/// <param name="x">The x value of this <see cref="Vector3d"/>.</param>
		/// <param name="y">The y value of this <see cref="Vector3d"/>.</param>
		/// <param name="z">The z value of this <see cref="Vector3d"/>.</param> 
		public Vector3d(double x, double y, double z) {
			X = x;
			Y = y;
			Z = z;
		}

		#endregion
		
		#region Public Static Properties
		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 1, 1, 1
		/// </summary>
		public static Vector3d One { 
			get { 
				// Each static property builds a new value on every call, so callers may change the
				// copy they get without affecting others.
				return new Vector3d(1d,1d,1d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 1, 0, 0
		/// </summary>
		public static Vector3d UnitX { 
			get { 
				return new Vector3d(1d,0d,0d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 0, 1, 0
		/// </summary>
		public static Vector3d UnitY { 
			get { 
				return new Vector3d(0d,1d,0d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 0, 0, 1
		/// </summary>
		public static Vector3d UnitZ { 
			get { 
				return new Vector3d(0d,0d,1d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 0, 0, 0
		/// </summary>
		public static Vector3d Zero { 
			get { 
				return new Vector3d(0d,0d,0d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 0, 0, 1
		/// </summary>
		public static Vector3d Forward { 
			// Forward is +Z and Backward is -Z, while Left is -X and Right is +X.
			get { 
				return new Vector3d(0d,0d,1d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 0, 0, -1
		/// </summary>
		public static Vector3d Backward { 
			get { 
				return new Vector3d(0d,0d,-1d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 0, 1, 0
		/// </summary>
		public static Vector3d Up { 
			get { 
				return new Vector3d(0d,1d,0d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 0, -1, 0
		/// </summary>
		public static Vector3d Down { 
			get { 
				return new Vector3d(0d,-1d,0d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to -1, 0, 0
		/// </summary>
		public static Vector3d Left { 
			get { 
				return new Vector3d(-1d,0d,0d); 
			} 
		}

		/// <summary>
		/// A <see cref="Vector3d"/> initialized to 1, 0, 0
		/// </summary>
		public static Vector3d Right { 
			get { 
				return new Vector3d(1d,0d,0d); 
			} 
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Returns a <see cref="String"/> representation of this <see cref="Vector3d"/> in the format:
		/// Vector3d: ([<see cref="X"/>], [<see cref="Y"/>], [<see cref="Z"/>])
		/// </summary>
		/// <returns>A <see cref="String"/> representation of this <see cref="Vector3d"/>.</returns>
		public override string ToString() {
			// X.ToString() uses the current culture, so the decimal separator can be a comma,
			// which makes the text hard to parse across locales.
			return "Vector3d: (" +X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + ")";
		}

		/// <summary>
		/// Gets the hash code of this <see cref="Vector3d"/>.
		/// </summary>
		/// <returns>Hash code of this <see cref="Vector3d"/>.</returns>
		public override int GetHashCode() {
			// The three hashes are summed, so vectors with their components swapped, such as (1,
			// 2, 3) and (3, 2, 1), share a hash code. Equal vectors still hash alike, which is all
			// Equals requires.
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
		}

		#endregion
		
	#region Public Static Methods
		/// <summary>
		/// Adds two vectors.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the add sign.</param>
		/// <param name="value2">Source <see cref="Vector3d"/> on the right of the add sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the addition.</returns> 
		public static Vector3d Add(ref Vector3d value1, ref Vector3d value2) {
			return new Vector3d(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
		}

		/// <summary>
		/// Adds two vectors.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the add sign.</param>
		/// <param name="value2">Source <see cref="Vector3d"/> on the right of the add sign.</param>
		/// <param name="value">[OutAttribute] An <see cref="Vector3d"/> containing the result of the addition.</param>
		public static void Add(ref Vector3d value1, ref Vector3d value2, out Vector3d value) {
			value.X = value1.X + value2.X;
			value.Y = value1.Y + value2.Y;
			value.Z = value1.Z + value2.Z;
		}

		/// <summary>
		/// Adds two vectors.
		/// </summary>
		/// <param name="left">Source <see cref="Vector3d"/> on the left of the add sign.</param>
		/// <param name="right">Source <see cref="Vector3d"/> on the right of the add sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the addition.</returns>
		public static Vector3d operator +(Vector3d left, Vector3d right) {
			return new Vector3d(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}

		/// <summary>
		/// Subtracts a <see cref="Vector3d"/> from a <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the sub sign.</param>
		/// <param name="value2">Source <see cref="Vector3d"/> on the right of the sub sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the subtraction.</returns>
		public static Vector3d Subtract(ref Vector3d value1, ref Vector3d value2) {
			return new Vector3d(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
		}

		/// <summary>
		/// Subtracts a <see cref="Vector3d"/> from a <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the sub sign.</param>
		/// <param name="value2">Source <see cref="Vector3d"/> on the right of the sub sign.</param>
		/// <param name="value">[OutAttribute] An <see cref="Vector3d"/> containing the result of the subtraction.</param>
		public static void Subtract(ref Vector3d value1, ref Vector3d value2, out Vector3d value) {
			value.X = value1.X - value2.X;
			value.Y = value1.Y - value2.Y;
			value.Z = value1.Z - value2.Z;
		}

		/// <summary>
		/// Subtracts a <see cref="Vector3d"/> from a <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the sub sign.</param>
		/// <param name="value2">Source <see cref="Vector3d"/> on the right of the sub sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the subtraction.</returns>
		public static Vector3d operator -(Vector3d value1, Vector3d value2) {
			return new Vector3d(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
		}

		/// <summary>
		/// Multiplies the components of two vectors by each other.		
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the mul sign.</param>
		/// <param name="value2">Source <see cref="Vector3d"/> on the right of the mul sign.</param> 
		/// <returns>An <see cref="Vector3d"/> containing the result of the multiplication.</returns>
		public static Vector3d Multiply(ref Vector3d value1, ref Vector3d value2) {
			return new Vector3d(value1.X * value2.X, value1.Y * value2.Y, value1.Z * value2.Z);
		}

		/// <summary>
		/// Multiplies the components of two vectors by each other.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the mul sign.</param>
		/// <param name="value2">Source <see cref="Vector3d"/> on the right of the mul sign.</param>
		/// <param name="value">[OutAttribute] An <see cref="Vector3d"/> containing the result of the multiplication.</param>
		public static void Multiply(ref Vector3d value1, ref Vector3d value2, out Vector3d value) {
			value.X = value1.X * value2.X;
			value.Y = value1.Y * value2.Y;
			value.Z = value1.Z * value2.Z;
		}
		
		/// <summary>
		/// Multiplies the components of two vectors by each other.	
		/// </summary>
		/// <param name="left">Source <see cref="Vector3d"/> on the left of the mul sign.</param>
		/// <param name="right">Source <see cref="Vector3d"/> on the right of the mul sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the multiplication.</returns>
		public static Vector3d operator *(Vector3d left, Vector3d right) {
			return new Vector3d(left.X * right.X, left.Y * right.Y, left.Z * right.Z);
		}

		/// <summary>
		/// Multiplies a vector by a scalar.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the mul sign.</param>
		/// <param name="value2">Scalar value on the right of the mul sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the multiplication.</returns>
		public static Vector3d Multiply(ref Vector3d value1, double value2) {
			return new Vector3d(value1.X * value2, value1.Y * value2, value1.Z * value2);
		}

		/// <summary>
		/// Multiplies a vector by a scalar.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the mul sign.</param>
		/// <param name="value2">Scalar value on the right of the mul sign.</param>
		/// <param name="value">[OutAttribute] An <see cref="Vector3d"/> containing the result of the multiplication.</param>
		public static void Multiply(ref Vector3d value1, double value2, out Vector3d value) {
			value.X = value1.X * value2;
			value.Y = value1.Y * value2;
			value.Z = value1.Z * value2;
		}

		/// <summary>
		/// Multiplies a vector by a scalar.
		/// </summary>
		/// <param name="left">Source <see cref="Vector3d"/> on the left of the mul sign.</param>
		/// <param name="right">Scalar value on the right of the mul sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the multiplication.</returns>
		public static Vector3d operator *(Vector3d left, double right) {
			return new Vector3d(left.X * right, left.Y * right, left.Z * right);
		}

		/// <summary>
		/// Multiplies a vector by a scalar.
		/// </summary>
		/// <param name="left">Scalar value on the left of the mul sign.</param>
		/// <param name="right">Source <see cref="Vector3d"/> on the right of the mul sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the multiplication.</returns>
		public static Vector3d operator *(double left, Vector3d right) {
			return new Vector3d(left * right.X, left * right.Y, left * right.Z);
		}
		
		/// <summary>
		/// Divides the components of a <see cref="Vector3d"/> by the components of another <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the div sign.</param>
		/// <param name="value2">Divisor <see cref="Vector3d"/> on the right of the div sign.</param> 
		/// <returns>An <see cref="Vector3d"/> containing the result of the division.</returns>
		public static Vector3d Divide(ref Vector3d value1, ref Vector3d value2) {
			return new Vector3d(value1.X / value2.X, value1.Y / value2.Y, value1.Z / value2.Z);
		}

		/// <summary>
		/// Divides the components of a <see cref="Vector3d"/> by the components of another <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the div sign.</param>
		/// <param name="value2">Divisor <see cref="Vector3d"/> on the right of the div sign.</param>
		/// <param name="value">[OutAttribute] An <see cref="Vector3d"/> containing the result of the division.</param>
		public static void Divide(ref Vector3d value1, ref Vector3d value2, out Vector3d value) {
			value.X = value1.X / value2.X;
			value.Y = value1.Y / value2.Y;
			value.Z = value1.Z / value2.Z;
		}
		
		/// <summary>
		/// Divides the components of a <see cref="Vector3d"/> by the components of another <see cref="Vector3d"/>.	
		/// </summary>
		/// <param name="left">Source <see cref="Vector3d"/> on the left of the div sign.</param>
		/// <param name="right">Divisor <see cref="Vector3d"/> on the right of the div sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the division.</returns>
		public static Vector3d operator /(Vector3d left, Vector3d right) {
			return new Vector3d(left.X / right.X, left.Y / right.Y, left.Z / right.Z);
		}

		/// <summary>
		/// Divides the components of a <see cref="Vector3d"/> by a scalar.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the div sign.</param>
		/// <param name="value2">Divisor scalar on the right of the div sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the division.</returns>
		public static Vector3d Divide(ref Vector3d value1, double value2) {
			return new Vector3d(value1.X / value2, value1.Y / value2, value1.Z / value2);
		}

		/// <summary>
		/// Divides the components of a <see cref="Vector3d"/> by a scalar.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/> on the left of the div sign.</param>
		/// <param name="value2">Divisor scalar on the right of the div sign.</param>
		/// <param name="value">[OutAttribute] An <see cref="Vector3d"/> containing the result of the division.</param>
		public static void Divide(ref Vector3d value1, double value2, out Vector3d value) {
			value.X = value1.X / value2;
			value.Y = value1.Y / value2;
			value.Z = value1.Z / value2;
		}
		
		/// <summary>
		/// Divides the components of a <see cref="Vector3d"/> by a scalar.
		/// </summary>
		/// <param name="left">Source <see cref="Vector3d"/> on the left of the div sign.</param>
		/// <param name="right">Divisor scalar on the right of the div sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the division.</returns>
		public static Vector3d operator /(Vector3d left, double right) {
			return new Vector3d(left.X / right, left.Y / right, left.Z / right);
		}

		/// <summary>
		/// Divides a scalar by each component of a <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="left">Scalar on the left of the div sign.</param>
		/// <param name="right">Divisor <see cref="Vector3d"/> on the right of the div sign.</param>
		/// <returns>An <see cref="Vector3d"/> containing the result of the division.</returns>
		public static Vector3d operator /(double left, Vector3d right) {
			return new Vector3d(left / right.X, left / right.Y, left / right.Z);
		}
		
		/// <summary>
		/// Reverses the direction of a given vector.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/>.</param>
		/// <returns>An <see cref="Vector3d"/> facing the opposite direction.</returns>
		public static Vector3d Negate(ref Vector3d value1) {
			return new Vector3d(-value1.X, -value1.Y, -value1.Z);
		}

		/// <summary>
		/// Reverses the direction of a given vector.
		/// </summary>
		/// <param name="value">Source <see cref="Vector3d"/>.</param>
		/// <returns>An <see cref="Vector3d"/> facing the opposite direction.</returns>
		public static Vector3d operator -(Vector3d value) {
			return new Vector3d(-value.X, -value.Y, -value.Z);
		}
		
		/// <summary>
		/// Returns a boolean indicating whether the given <see cref="Object"/> is equal to this <see cref="Vector3d"/> instance.
		/// </summary>
		/// <param name="obj">The <see cref="Object"/> to compare to this instance.</param>
		/// <returns><c>true</c> if the other <see cref="Object"/> is equal to this instance; <c>false</c> otherwise.</returns>
		public override bool Equals(object obj) { 
			// An unboxed Vector3d is compared component-wise. Any other type, or null, gives
			// false.
			return (obj is Vector3d) ? Equals((Vector3d)obj) : false; 
		}

		/// <summary>
		/// Returns a boolean indicating whether the given <see cref="Vector3d"/> is equal to this <see cref="Vector3d"/> instance.
		/// </summary>
		/// <param name="value1">The <see cref="Vector3d"/> to compare to this instance.</param>
		/// <returns><c>true</c> if the other <see cref="Vector3d"/> is equal to this instance; <c>false</c> otherwise.</returns>
		public bool Equals(ref Vector3d value1) {
			// This is exact == comparison of doubles. NaN components make a vector unequal to
			// itself, and 0.0 and -0.0 compare equal. No tolerance is applied.
			return (X == value1.X) && (Y == value1.Y) && (Z == value1.Z);
		}

		/// <summary>
		/// Returns a boolean indicating whether the given <see cref="Vector3d"/> is equal to this <see cref="Vector3d"/> instance.
		/// </summary>
		/// <param name="value1">The <see cref="Vector3d"/> to compare to this instance.</param>
		/// <returns><c>true</c> if the other <see cref="Vector3d"/> is equal to this instance; <c>false</c> otherwise.</returns>
		public bool Equals(Vector3d value1) {
			return (X == value1.X) && (Y == value1.Y) && (Z == value1.Z);
		}
		
		/// <summary>
		/// Compares whether two <see cref="Vector3d"/> instances are equal.
		/// </summary>
		/// <param name="value1"><see cref="Vector3d"/> instance on the left of the equal sign.</param>
		/// <param name="value2"><see cref="Vector3d"/> instance on the right of the equal sign.</param>
		/// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
		public static bool operator ==(Vector3d value1, Vector3d value2) {
			// The operator passes its own copy by ref, so the caller's variables are never
			// changed.
			return value1.Equals(ref value2);
		}

		/// <summary>
		/// Compares whether two <see cref="Vector3d"/> instances are not equal.
		/// </summary>
		/// <param name="value1"><see cref="Vector3d"/> instance on the left of the not equal sign.</param>
		/// <param name="value2"><see cref="Vector3d"/> instance on the right of the not equal sign.</param>
		/// <returns><c>true</c> if the instances are not equal; <c>false</c> otherwise.</returns>
		public static bool operator !=(Vector3d value1, Vector3d value2) {
			return !value1.Equals(ref value2);
		}
		
		/// <summary>
		/// Turns the current vector into a unit vector. The result is a vector one world unit in length pointing in the same direction as the original vector.
		/// </summary>
		public void Normalize() {
			// A zero-length vector gives 1/0 = +Infinity here. Its components become NaN (0 × ∞),
			// and no exception is thrown. For (3, 0, 4) the length is 5, inverseLength is 0.2, and
			// the result is (0.6, 0, 0.8).
			double inverseLength = 1.0 / Length(ref this);
			this.X *= inverseLength;
			this.Y *= inverseLength;
			this.Z *= inverseLength;
		}

		/// <summary>
		/// Creates a new <see cref="Vector3d"/> that contains a normalized values from another <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/>.</param> 
		/// <returns>Unit vector.</returns>
		public static Vector3d Normalize(ref Vector3d value1) {
			// The struct is copied so that the caller's value1 stays unchanged. The copy is then
			// normalized in place.
			Vector3d result = value1;
			result.Normalize();
			return result;
		}
		
		/// <summary>
		/// Gets the length of a <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/>.</param>
		/// <returns>The length of the <see cref="Vector3d"/>.</returns>	
		public static double Length(ref Vector3d value1) {
			// Uses LengthSquared so that both share one dot-product path. Use LengthSquared
			// directly when comparing lengths, to skip the square root.
			return System.Math.Sqrt(LengthSquared(ref value1));
		}

		/// <summary>
		/// Gets the squared length of a <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="value1">Source <see cref="Vector3d"/>.</param>
		/// <returns>The squared length of the <see cref="Vector3d"/>.</returns>
		public static double LengthSquared(ref Vector3d value1) {
			return Dot(ref value1, ref value1);
		}
		
		/// <summary>
		/// Returns the Euclidean distance between two points in space.
		/// </summary>
		/// <param name="value1">
		/// <see cref="Vector3d"/> representing the first point to test.
		/// </param>
		/// <param name="value2">
		/// <see cref="Vector3d"/> representing the second point to test.
		/// </param>
		/// <returns>
		/// The distance between the two specified points.
		/// </returns>
		public static double Distance(ref Vector3d value1, ref Vector3d value2) {
			return System.Math.Sqrt(DistanceSquared(ref value1, ref value2));
		}

		/// <summary>
		/// Returns the squared Euclidean distance between two points in space. 
		/// </summary>
		/// <param name="value1">
		/// <see cref="Vector3d"/> representing the first point to test.
		/// </param>
		/// <param name="value2">
		/// <see cref="Vector3d"/> representing the second point to test.
		/// </param>
		/// <returns>
		/// The squared distance between the two specified points.
		/// </returns>
		public static double DistanceSquared(ref Vector3d value1, ref Vector3d value2) {
			Vector3d result;
			// The difference goes into a local through the out overload, so no temporary is
			// returned by value.
			Subtract(ref value1, ref value2, out result);
			return LengthSquared(ref result); 
		}

		/// <summary>
		/// Transforms a 3D vector by the given <see cref="Matrixd"/>.
		/// </summary>
		/// <param name="value">The source <see cref="Vector3d"/>.</param>
		/// <param name="transform">The transformation <see cref="Matrixd"/>.</param>
		/// <returns>The transformed <see cref="Vector3d"/>.</returns>
		public static Vector3d TransformCoordinate(ref Vector3d value, ref Matrixd transform) {
			// Row 3 of the matrix supplies w. For an affine matrix M30 = M31 = M32 = 0 and M33 =
			// 1, so divide is 1 and the result is the plain affine transform.
			double divide = transform.M30 * value.X + transform.M31 * value.Y + transform.M32 * value.Z + transform.M33;
			// The divisor is the homogeneous w of the transformed point. Within about one double
			// machine epsilon of zero (2.22e-16) the projection is undefined, so the call throws
			// rather than return infinite or NaN components. A point on the camera plane of a
			// perspective matrix lands here.
			if(divide < Constants.Epsilon && divide > -Constants.Epsilon)
				throw new ArgumentException("Invalid matrix passed into TransformCoordinate", "transform");

			// Taking the reciprocal once turns three divisions into three multiplications. With
			// divide = 2, a transformed (4, 6, 8) becomes (2, 3, 4).
			double inverseDivide = 1.0 / divide;
			// The matrix is applied as rows times a column vector, with M03, M13 and M23 as the
			// translation. A matrix laid out the other way round gives a different result here.
			return new Vector3d((value.X * transform.M00 + value.Y * transform.M01 + value.Z * transform.M02 + transform.M03) * inverseDivide,
			                     (value.X * transform.M10 + value.Y * transform.M11 + value.Z * transform.M12 + transform.M13) * inverseDivide,
			                     (value.X * transform.M20 + value.Y * transform.M21 + value.Z * transform.M22 + transform.M23) * inverseDivide);
		}

		/// <summary>
		/// Transforms a 3D vector by the given <see cref="Matrixd"/>.
		/// </summary>
		/// <param name="value">The source <see cref="Vector3d"/>.</param>
		/// <param name="transform">The transformation <see cref="Matrixd"/>.</param>
		/// <param name="result">[OutAttribute] The transformed <see cref="Vector3d"/>.</param>
		public static void TransformCoordinate(ref Vector3d value, ref Matrixd transform, out Vector3d result) {
			// The out overload fills result whole after the throw check, so when it throws, result
			// is never written, and value is read in full before result, which may be value itself,
			// changes.
			double divide = transform.M30 * value.X + transform.M31 * value.Y + transform.M32 * value.Z + transform.M33;
			// Same epsilon guard as the returning overload. If the two are changed, change them
			// together so both overloads reject the same matrices.
			if(divide < Constants.Epsilon && divide > -Constants.Epsilon)
				throw new ArgumentException("Invalid matrix passed into TransformCoordinate", "transform");

			double inverseDivide = 1.0 / divide;
			result = new Vector3d((value.X * transform.M00 + value.Y * transform.M01 + value.Z * transform.M02 + transform.M03) * inverseDivide,
			                      (value.X * transform.M10 + value.Y * transform.M11 + value.Z * transform.M12 + transform.M13) * inverseDivide,
			                      (value.X * transform.M20 + value.Y * transform.M21 + value.Z * transform.M22 + transform.M23) * inverseDivide);
		}

		/// <summary>
		/// Transforms a 3D vector by the specified <see cref="Quaterniond"/> rotation.
		/// </summary>
		/// <param name="value">The vector to rotate.</param>
		/// <param name="rotation">The <see cref="Quaterniond"/> rotation to apply.</param>
		/// <returns>
		/// The transformed <see cref="Vector3d"/>.
		/// </returns>
		public static Vector3d TransformCoordinate(ref Vector3d value, ref Quaterniond rotation) {
			Vector3d result;
			// This is the rotation v' = v + 2w(q × v) + 2(q × (q × v)), where q is the vector part
			// of the quaternion. It equals q v q* only when the quaternion has unit length; a
			// non-unit quaternion also scales and skews the result.
			Vector3d quatVec = new Vector3d(rotation.X, rotation.Y, rotation.Z);
			Vector3d uv = Cross(ref quatVec, ref value);
			Vector3d uuv = Cross(ref quatVec, ref uv);
			// The factor 2w is folded into one scalar multiply. For a 90° turn about Z, q = (0, 0,
			// 0.7071) and w = 0.7071. Rotating (1, 0, 0) gives (0, 1, 0).
			Multiply(ref uv, Constants.Two * rotation.W, out uv);
			Multiply(ref uuv, Constants.Two, out uuv);
			// The order of the two adds does not change the value, but result must be written by
			// the first Add before it is read as input to the second.
			Add(ref value, ref uv, out result);
			Add(ref result, ref uuv, out result);
			return result;
		}

		/// <summary>
		/// Transforms a 3D vector by the specified <see cref="Quaterniond"/> rotation.
		/// </summary>
		/// <param name="value">The vector to rotate.</param>
		/// <param name="rotation">The <see cref="Quaterniond"/> rotation to apply.</param>
		/// <param name="result">[OutAttribute] The transformed <see cref="Vector3d"/>.</param>
		public static void TransformCoordinate(ref Vector3d value, ref Quaterniond rotation, out Vector3d result)
		{
			// Same formula as the returning overload. The second Add reads result as both input
			// and output, which is fine because each component is read before it is written.
			Vector3d quatVec = new Vector3d(rotation.X, rotation.Y, rotation.Z);
			Vector3d uv = Cross(ref quatVec, ref value);
			Vector3d uuv = Cross(ref quatVec, ref uv);
			Multiply(ref uv, Constants.Two * rotation.W, out uv);
			Multiply(ref uuv, Constants.Two, out uuv);
			Add(ref value, ref uv, out result);
			Add(ref result, ref uuv, out result);
		}
		
		/// <summary>
		/// Transforms a normal vector by the upper 3x3 part of a <see cref="Matrixd"/>.
		/// </summary>
		/// <param name="value">The source vector.</param>
		/// <param name="transform">The transformation <see cref="Matrixd"/>.</param>
		/// <returns>Transformed normal by the specified <see cref="Matrixd"/>.</returns>
		public static Vector3d TransformNormal(ref Vector3d value, ref Matrixd transform) {
			// Only the upper 3x3 is used, so translation and the w row have no effect and no
			// divide happens. The result is not renormalized, and it is not multiplied by the
			// inverse transpose. It stays perpendicular to a surface only under rotations and
			// uniform scales.
			return new Vector3d((value.X * transform.M00 + value.Y * transform.M01 + value.Z * transform.M02),
			                     (value.X * transform.M10 + value.Y * transform.M11 + value.Z * transform.M12),
			                     (value.X * transform.M20 + value.Y * transform.M21 + value.Z * transform.M22));
		}

		/// <summary>
		/// Transforms a normal vector by the upper 3x3 part of a <see cref="Matrixd"/>.
		/// </summary>
		/// <param name="value">The source vector.</param>
		/// <param name="transform">The transformation <see cref="Matrixd"/>.</param>
		/// <param name="result">[OutAttribute] Transformed normal by the specified <see cref="Matrixd"/>.</param>
		public static void TransformNormal(ref Vector3d value, ref Matrixd transform, out Vector3d result) {
			result = new Vector3d((value.X * transform.M00 + value.Y * transform.M01 + value.Z * transform.M02),
			                       (value.X * transform.M10 + value.Y * transform.M11 + value.Z * transform.M12),
			                       (value.X * transform.M20 + value.Y * transform.M21 + value.Z * transform.M22));
		}
		
		/// <summary>
		/// Transforms a normal by a <see cref="Quaterniond"/> rotation.
		/// </summary>
		/// <param name="value">The normal to transform.</param>
		/// <param name="rotation">The <see cref="Quaterniond"/> rotation to apply.</param>
		/// <returns>Transformed normal by the specified <see cref="Quaterniond"/>.</returns>
		public static Vector3d TransformNormal(ref Vector3d value, ref Quaterniond rotation) {
			// A rotation keeps lengths and angles, so a normal is rotated in the same way as any
			// coordinate.
			return TransformCoordinate(ref value, ref rotation);
		}

		/// <summary>
		/// Transforms a normal by a <see cref="Quaterniond"/> rotation.
		/// </summary>
		/// <param name="value">The normal to transform.</param>
		/// <param name="rotation">The <see cref="Quaterniond"/> rotation to apply.</param>
		/// <param name="result">[OutAttribute] Transformed normal by the specified <see cref="Quaterniond"/>.</param>
		public static void TransformNormal(ref Vector3d value, ref Quaterniond rotation, out Vector3d result) {
			// Delegates to the out overload of TransformCoordinate, so both rotation paths share
			// one implementation.
			TransformCoordinate(ref value, ref rotation, out result);
		}
		
		/// <summary>
		/// Transforms an array of coordinates by a <see cref="Matrixd"/>.
		/// </summary>
		/// <param name="sourceArray">The array of coordinates to transform.</param>
		/// <param name="sourceIndex">The starting index of the source array.</param>
		/// <param name="matrix">The transform matrix.</param>
		/// <param name="destinationArray">Destination array where the transformed vectors are stored.</param>
		/// <param name="destinationIndex">The starting index of destination array.</param>
		/// <param name="length">The number of coordinates to be transformed.</param>
		public static void TransformCoordinates(Vector3d[] sourceArray, int sourceIndex, ref Matrixd matrix, Vector3d[] destinationArray, int destinationIndex, int length) {
			// No bounds are checked up front. An out-of-range index throws
			// IndexOutOfRangeException partway through, and the elements before it have already
			// been written. A length of zero or less writes nothing. When the source and
			// destination arrays overlap, each element is read before it is written.
			for(int i = 0; i < length; i++)
				TransformCoordinate(ref sourceArray[sourceIndex + i], ref matrix, out destinationArray[destinationIndex + i]);
		}

		/// <summary>
		/// Transforms an array of normals by a <see cref="Matrixd"/>.
		/// </summary>
		/// <param name="sourceArray">The array of normal to transform.</param>
		/// <param name="sourceIndex">The starting Index of vectors array to transform.</param>
		/// <param name="matrix">The transform matrix</param>
		/// <param name="destinationArray">Destination array where the transformed vectors are stored.</param>
		/// <param name="destinationIndex">The starting index of destination array.</param>
		/// <param name="length">The number of normals to be transformed.</param>
		public static void TransformNormals(Vector3d[] sourceArray, int sourceIndex, ref Matrixd matrix, Vector3d[] destinationArray, int destinationIndex, int length) {
			// Same indexing rules as TransformCoordinates: the loop stops at the first bad index,
			// and a length of zero or less does nothing.
			for(int i = 0; i < length; i++)
				TransformNormal(ref sourceArray[sourceIndex + i], ref matrix, out destinationArray[destinationIndex + i]);
		}
		
		/// <summary>
		/// Returns a vector that contains the lowest value from each matching pair of components.
		/// </summary>
		/// <param name="value1">The first source vector.</param>
		/// <param name="value2">The second source vector.</param>
		/// <returns>The minimized vector.</returns>
		public static Vector3d Min(ref Vector3d value1, ref Vector3d value2) {
			return new Vector3d(System.Math.Min(value1.X, value2.X), System.Math.Min(value1.Y, value2.Y), System.Math.Min(value1.Z, value2.Z));
		}

		/// <summary>
		/// Returns a vector that contains the highest value from each matching pair of components.
		/// </summary>
		/// <param name="value1">The first source vector.</param>
		/// <param name="value2">The second source vector.</param>
		/// <returns>The maximized vector.</returns>
		public static Vector3d Max(ref Vector3d value1, ref Vector3d value2) {
			return new Vector3d(
			System.Math.Max(value1.X, value2.X),
				System.Math.Max(value1.Y, value2.Y),
				System.Math.Max(value1.Z, value2.Z)); 
		}

		///<summary> 
		///Calculates the cross product of two vectors.
		///</summary>
		///<param name="value1">The first vector.</param>
		///<param name="value2">The second vector.</param>
		///<returns>The cross product of the two vectors.</returns>                  
		public static Vector3d Cross(ref Vector3d value1, ref Vector3d value2) {
			// This follows the right-hand rule: UnitX × UnitY = UnitZ. Swapping the operands
			// negates the result.
			return new Vector3d(((value1.Y * value2.Z) - (value1.Z * value2.Y)), ((value1.Z * value2.X) - (value1.X * value2.Z)), ((value1.X * value2.Y) - (value1.Y * value2.X)));
		}

		///<summary> 
		///Calculates the dot product of two vectors. If the two vectors are unit vectors, the dot product returns a floating point value between -1 and 1 that can be used to determine some properties of the angle between two vectors. For example, it can show whether the vectors are orthogonal (if the dot product is 0), or show if they point in the same direction (if the dot product is 1). It can also be used to calculate the angle that is formed by the two vectors.
		///</summary>
		///<param name="value1">The first of two  vectors.</param>
		///<param name="value2">The second of two  vectors.</param>
		///<returns>The dot product of the two vectors.</returns>  
		public static double Dot(ref Vector3d value1, ref Vector3d value2) {
			return (value1.X * value2.X) + (value1.Y * value2.Y) + (value1.Z * value2.Z);
		}

		///<summary> 
		///Restricts a value to be within a specified range.
		///</summary> 
		///<param name="value1">The value to clamp.</param>
		///<param name="min">The minimum value. If value is less than min, min will be returned.</param>
		///<param name="max">The maximum value. If value is greater than max, max will be returned.</param>
		///<returns>The clamped value.</returns> 
		public static Vector3d Clamp(ref Vector3d value1, ref Vector3d min, ref Vector3d max) {
			// The min test runs first, so if min > max on an axis, a value below min returns min
			// and a value above max returns max. With min 0 and max 10, 12 becomes 10 and -3
			// becomes 0.
			return new Vector3d(value1.X < min.X ? min.X : value1.X > max.X ? max.X : value1.X, value1.Y < min.Y ? min.Y : value1.Y > max.Y ? max.Y : value1.Y, value1.Z < min.Z ? min.Z : value1.Z > max.Z ? max.Z : value1.Z);
		}

		///<summary> 
		///Returns the Cartesian coordinate for one axis of a point that is defined by a given triangle and two normalized barycentric (areal) coordinates. 
		///</summary>
		///<param name="v1">The first vector of triangle.</param>
		///<param name="v2">The second vector of triangle.</param>
		///<param name="v3">The third vector of triangle.</param>
		///<param name="f">Barycentric coordinate between v1 and v2.</param>
		///<param name="g">Barycentric coordinate between v1 and v3.</param>
		///<returns>Cartesian coordinate of the specified point with respect to the x, y, and z axes.</returns>   
		public static Vector3d Barycentric(ref Vector3d v1, ref Vector3d v2, ref Vector3d v3, double f, double g) {
			// Computes v1 + f(v2 − v1) + g(v3 − v1). f = g = 0 gives v1, f = 1 gives v2, and g = 1
			// gives v3. The point lies inside the triangle only when f ≥ 0, g ≥ 0 and f + g ≤ 1.
			return new Vector3d(v1.X + (f * (v2.X - v1.X)) + (g * (v3.X - v1.X)), v1.Y + (f * (v2.Y - v1.Y)) + (g * (v3.Y - v1.Y)), v1.Z + (f * (v2.Z - v1.Z)) + (g * (v3.Z - v1.Z)));
		}

		///<summary> 
		///Performs a linear interpolation between two <see cref="Vector3d"/> based on the given weighting.
		///</summary>
		///<param name="left">Source <see cref="Vector3d"/>.</param>
		///<param name="right">Source <see cref="Vector3d"/>.</param>
		///<param name="amount">Weighting factor.</param>
		///<returns>An interpolated <see cref="Vector3d"/>.</returns>        
		public static Vector3d Lerp(ref Vector3d left, ref Vector3d right, double amount) {
			// amount is not clamped. 0 gives left, 1 gives right, 0.5 gives the midpoint, and
			// values outside [0, 1] extrapolate.
			return new Vector3d(left.X + amount * (right.X - left.X), left.Y + amount * (right.Y - left.Y), left.Z + amount * (right.Z - left.Z));
		}

		///<summary> 
		///Performs a linear interpolation between two <see cref="Vector3d"/> based on the given weighting.
		///</summary>
		///<param name="left">Source <see cref="Vector3d"/>.</param>
		///<param name="right">Source <see cref="Vector3d"/>.</param>
		///<param name="amount">Weighting factor.</param>
		///<param name="result">[OutAttribute] An interpolated <see cref="Vector3d"/>.</param>        
		public static void Lerp(ref Vector3d left, ref Vector3d right, double amount, out Vector3d result) {
			result = new Vector3d(left.X + amount * (right.X - left.X), left.Y + amount * (right.Y - left.Y), left.Z + amount * (right.Z - left.Z));
		}

		///<summary> 
		///Performs a Hermite spline interpolation.
		///</summary>
		///<param name="v1">Source position <see cref="Vector3d"/>.</param>
		///<param name="t1">Source tangent <see cref="Vector3d"/>.</param>
		///<param name="v2">Source position <see cref="Vector3d"/>.</param>
		///<param name="t2">Source tangent <see cref="Vector3d"/>.</param>
		///<param name="s">Weighting factor.</param>
		///<returns>Interpolated value.</returns>         
		public static Vector3d Hermite(ref Vector3d v1, ref Vector3d t1, ref Vector3d v2, ref Vector3d t2, double s) {
			// These are the cubic Hermite basis functions. At s = 0, h1 = 1 and the others are 0,
			// giving v1. At s = 1, h2 = 1, giving v2. At s = 0.5 the weights are 0.5, 0.5, 0.125
			// and -0.125.
			double sSquared = s * s;
			double sCubed = s * sSquared;
			double h1 = 2.0 * sCubed - 3.0 * sSquared + 1.0;
			double h2 = -2.0 * sCubed + 3.0 * sSquared;
			double h3 = sCubed - 2.0 * sSquared + s;
			double h4 = sCubed - sSquared;
			return new Vector3d(h1 * v1.X + h2 * v2.X + h3 * t1.X + h4 * t2.X, h1 * v1.Y + h2 * v2.Y + h3 * t1.Y + h4 * t2.Y, h1 * v1.Z + h2 * v2.Z + h3 * t1.Z + h4 * t2.Z);
		}

		///<summary> 
		///Performs a Catmull-Rom interpolation using the specified positions. 
		///</summary>
		///<param name="v1">The first position in the interpolation.</param>
		///<param name="v2">The second position in the interpolation.</param>
		///<param name="v3">The third position in the interpolation.</param>
		///<param name="v4">The fourth position in the interpolation.</param>
		///<param name="s">Weighting factor.</param>
		///<returns>A vector that is the result of the Catmull-Rom interpolation.</returns>
		public static Vector3d CatmullRom(ref Vector3d v1, ref Vector3d v2, ref Vector3d v3, ref Vector3d v4, double s) {
			// These are the Catmull-Rom weights with tension 0.5. The curve passes through v2 at s
			// = 0 (weight2 = 1) and v3 at s = 1 (weight3 = 1). v1 and v4 only shape the
			// tangents. At s = 0.5 the weights are -0.0625, 0.5625, 0.5625 and -0.0625.
			double sSquared = s * s;
			double sCubed = s * sSquared;
			double weight1 = -(((.5 * sCubed) - sSquared) + (.5 * s));
			double weight2 = ((1.5 * sCubed) - (2.5 * sSquared)) + 1.0;
			double weight3 = ((-1.5 * sCubed) + (2.0 * sSquared)) + (.5 * s);
			double weight4 = (.5 * sCubed) - (.5 * sSquared);
			return new Vector3d(weight1 * v1.X + weight2 * v2.X + weight3 * v3.X + weight4 * v4.X, weight1 * v1.Y + weight2 * v2.Y + weight3 * v3.Y + weight4 * v4.Y, weight1 * v1.Z + weight2 * v2.Z + weight3 * v3.Z + weight4 * v4.Z);
		}
		#endregion
	}
}
