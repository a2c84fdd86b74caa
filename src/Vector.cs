using System;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// X and Y related as a container. Represents a vector.
	/// </summary>
	internal struct Vector : IEquatable<Vector>, IComparable<Vector>
	{
		/// <summary>
		/// Creates a new vector from an parameter
		/// </summary>
		public Vector(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// X value
		/// </summary>
		public float X { get; }

		/// <summary>
		/// Y value
		/// </summary>
		public float Y { get; }

		/// <summary>
		/// Determines whether a specified vector is equal to another vector
		/// </summary>
		public static bool operator ==(Vector left, Vector right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Determines whether a specified vector is not equal to another vector
		/// </summary>
		public static bool operator !=(Vector left, Vector right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// Determines whether a vector is less than another vector
		/// </summary>
		public static bool operator <(Vector left, Vector right)
		{
			return left.CompareTo(right) < 0;
		}

		/// <summary>
		/// Determines whether a vector is greater than another vector
		/// </summary>
		public static bool operator >(Vector left, Vector right)
		{
			return left.CompareTo(right) > 0;
		}

		/// <summary>
		/// Determines whether a vector is less than or equal to another vector
		/// </summary>
		public static bool operator <=(Vector left, Vector right)
		{
			return left.CompareTo(right) <= 0;
		}

		/// <summary>
		/// Determines whether a vector is greater than or equal to another vector
		/// </summary>
		public static bool operator >=(Vector left, Vector right)
		{
			return left.CompareTo(right) >= 0;
		}

		/// <inheritdoc />
		public bool Equals(Vector other)
		{
			// Exact float equality, unlike the 0.25 tolerance that polygon comparison uses.
			return X.Equals(other.X) && Y.Equals(other.Y);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Vector vector && Equals(vector);
		}

		/// <summary>
		/// Serves as the default hash function.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				// Multiplying by 397 keeps swapped coordinates such as (1,2) and (2,1) from always
				// hashing alike; unchecked lets the product wrap around.
				return (X.GetHashCode() * 397) ^ Y.GetHashCode();
			}
		}

		/// <inheritdoc />
		public int CompareTo(Vector other)
		{
			// Orders by X first and by Y only when X ties, for example (1,5) sorts before (2,0).
			var x = X.CompareTo(other.X);
			return x == 0 ? Y.CompareTo(other.Y) : x;
		}
	}
}
