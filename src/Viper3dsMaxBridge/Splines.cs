using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace ViperMaxOperators
{
	/// <summary>
	/// A spline through its knots, closed or open.
	/// </summary>
	public class Spline
	{
		public IArray<Vector3> Knots { get; }
		public bool Closed { get; }

		public Spline(IArray<Vector3> knots, bool closed)
		{
			Knots = knots;
			Closed = closed;
		}
	}

	public static class SplineOps
	{
		public static Spline CreateSplineFromKnots(IArray<Vector3> knots, bool closed)
		{
			return new Spline(knots, closed);
		}

		/// <summary>
		/// One segment between each pair of neighbouring knots, plus one from the last knot to the first when closed.
		/// </summary>
		public static int SplineSegmentCount(Spline spline)
		{
			int n = spline.Knots.Count;
			return n < 2 ? 0 : spline.Closed ? n : n - 1;
		}
	}

	/// <summary>
	/// A shape of splines, a type that graphs take as an input.
	/// </summary>
	public class ShapeObject
	{
	}

	/// <summary>
	/// A particle system, a type that graphs take as an input.
	/// </summary>
	public class ParticleObject
	{
	}
}
