using System.Collections.Generic;
using System;
using Lantedor.DeviceIntegration.Drivers.Common.Model.Mathematics;
using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// extensions for vector list comparison
	/// </summary>
	internal static class VectorExtension
	{
		/// <summary>
		/// Coordinates within 0.25 of each other count as equal, for example 10.1 and 10.3.
		/// </summary>
		private const float VectorEpsilon = 0.25f;

		/// <summary>
		/// check if two polygon points are equivalent
		/// </summary>
		/// <param name="firstListVectors">first vector </param>
		/// <param name="secondListVectors">second point </param>
		/// <returns>true if both the vectors are the same</returns>
		public static bool IsEquivalentTo(this IReadOnlyList<Vector> firstListVectors, IReadOnlyList<Vector> secondListVectors)
		{
			if (firstListVectors == null || secondListVectors == null)
			{
				return false;
			}
			// Point order matters only up to rotation; a polygon listed in the opposite direction
			// is not equivalent.
			if (firstListVectors.Count != secondListVectors.Count)
			{
				return false;
			}

			// Two empty polygons are equivalent.
			if (firstListVectors.Count == 0)
			{
				return true;
			}

			// Both lists are rotated to begin at the same canonical point, so the same polygon
			// starting at a different vertex still matches.
			int firstBeginListIndex = GetIndexOfStartingPoint(firstListVectors);
			firstListVectors = MakeListStartAtIndex(firstBeginListIndex, firstListVectors);

			int secondBeginListIndex = GetIndexOfStartingPoint(secondListVectors);
			secondListVectors = MakeListStartAtIndex(secondBeginListIndex, secondListVectors);

			return AreEquivalent(firstListVectors, secondListVectors);
		}

		/// <summary>
		/// Gets the index of the point list that has the starting point.
		/// The starting point is the lowest x value and lowest y value if multiple sharing lowest x.
		/// </summary>
		private static int GetIndexOfStartingPoint(IReadOnlyList<Vector> vectors)
		{
			var indexResult = 0;

			(float x, float y) startingPoint = (float.MaxValue, float.MaxValue);
			for (var index = 0 ; index < vectors.Count ; index++)
			{
				var vector =  vectors[index];
				// An X within the tolerance of the current best only wins on a lower Y, so
				// near-ties in X are decided by Y.
				if (IsBetterX(startingPoint, vector) || IsSameXButBetterY(startingPoint, vector))
				{
					indexResult = index;
					startingPoint.x = vector.X;
					startingPoint.y = vector.Y;
				}
			}

			return indexResult;
		}

		/// <summary>
		/// Check if the value is better because of the Y value. Since we calculate normalized value, its not the value but lower is better
		/// </summary>
		private static bool IsSameXButBetterY((float x, float y) startingPoint, Vector vector)
		{
			return vector.X.IsEquivalentTo(startingPoint.x, VectorEpsilon) && vector.Y < startingPoint.y;
		}

		/// <summary>
		/// Check if the value is better because of the X value. Since we calculate normalized value, its not the value but lower is better
		/// </summary>
		private static bool IsBetterX((float x, float y) startingPoint, Vector vector)
		{
			return !vector.X.IsEquivalentTo(startingPoint.x, VectorEpsilon) && vector.X < startingPoint.x;
		}

		/// <summary>
		/// Makes a the back of the list the front of the list. This way we can start comparing with a unified starting point.
		/// </summary>
		private static IReadOnlyList<Vector> MakeListStartAtIndex(int index, IReadOnlyList<Vector> vectors)
		{
		    if (index == 0)
		    {
				return vectors;
		    }

			List<Vector> resultList = new List<Vector>();

			for (var i = 0 ; i < vectors.Count ; i++)
			{
				// Modulo wraps the end back to the start, for example with 4 points and index 2
				// the order is 2,3,0,1.
				resultList.Add(vectors[(i + index) % vectors.Count]);
			}

			return resultList;
		}

		private static bool AreEquivalent(IReadOnlyList<Vector> firstListVectors, IReadOnlyList<Vector> secondListVectors)
		{
			bool result;
			for (int i = 0 ; i < firstListVectors.Count ; i++)
			{
				// Counts are already equal, so indexing the second list by i stays in range.
				result =  firstListVectors[i].X.IsEquivalentTo(secondListVectors[i].X, VectorEpsilon);
				if (!result)
				{
					return false;
				}

				result =  firstListVectors[i].Y.IsEquivalentTo(secondListVectors[i].Y, VectorEpsilon);
				if (!result)
				{
					return false;
				}
			}

			return true;
		}
	}
}
