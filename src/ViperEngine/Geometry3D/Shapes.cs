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
	/// A quad's four points and its normal.
	/// </summary>
	public class Face4
	{
		public IArray<Vector3> Points { get; }
		public Vector3 Normal { get; }

		public Face4(IArray<Vector3> points, Vector3 normal)
		{
			Points = points;
			Normal = normal;
		}
	}

	/// <summary>
	/// A mesh of quads: vertices and four indices per face.
	/// </summary>
	public class QuadMesh
	{
		public IArray<Vector3> Vertices { get; }
		public IArray<int> Indices { get; }

		public QuadMesh(IArray<Vector3> vertices, IArray<int> indices)
		{
			Vertices = vertices;
			Indices = indices;
		}
	}

	/// <summary>
	/// A line segment between two points.
	/// </summary>
	public class Line
	{
		public Vector3 Start { get; }
		public Vector3 End { get; }

		public Line(Vector3 start, Vector3 end)
		{
			Start = start;
			End = end;
		}
	}

	/// <summary>
	/// A mesh edge: the indices of its two vertices.
	/// </summary>
	public class Edge
	{
		public int A { get; }
		public int B { get; }

		public Edge(int a, int b)
		{
			A = a;
			B = b;
		}
	}

	/// <summary>
	/// An axis-aligned rectangle from its lower to its upper corner.
	/// </summary>
	public class Rectangle
	{
		public Vector2 Min { get; }
		public Vector2 Max { get; }

		public Rectangle(Vector2 min, Vector2 max)
		{
			Min = min;
			Max = max;
		}
	}
}
