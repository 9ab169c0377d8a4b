using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
	/// <summary>
	/// A triangle's three points and its normal (the cross product of its edges, not normalized).
	/// </summary>
	public class Face3
	{
		public IArray<Vector3> Points { get; }
		public Vector3 Normal { get; }

		public Face3(IArray<Vector3> points, Vector3 normal)
		{
			Points = points;
			Normal = normal;
		}
	}

	/// <summary>
	/// A quad face, a type that graphs take as an input.
	/// </summary>
	public class Face4
	{
	}

	/// <summary>
	/// A mesh of quads, a type that graphs take as an input.
	/// </summary>
	public class QuadMesh
	{
	}

	/// <summary>
	/// A line segment, a type that graphs take as an input.
	/// </summary>
	public class Line
	{
	}

	/// <summary>
	/// A mesh edge, a type that graphs take as an input.
	/// </summary>
	public class Edge
	{
	}

	/// <summary>
	/// An axis-aligned rectangle, a type that graphs take as an input.
	/// </summary>
	public class Rectangle
	{
	}
}
