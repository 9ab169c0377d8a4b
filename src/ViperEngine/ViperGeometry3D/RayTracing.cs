using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.ViperGeometry3D
{
	/// <summary>
	/// Where a ray hits a mesh: the face, the point and the distance along the ray.
	/// </summary>
	public class RayTraceIntersection
	{
		public int Face { get; }
		public Vector3 Point { get; }
		public float Distance { get; }

		public RayTraceIntersection(int face, Vector3 point, float distance)
		{
			Face = face;
			Point = point;
			Distance = distance;
		}
	}

	/// <summary>
	/// The meshes a ray is traced against.
	/// </summary>
	public class RayTraceScene
	{
		public IArray<TriMesh> Meshes { get; }

		public RayTraceScene(IArray<TriMesh> meshes)
		{
			Meshes = meshes;
		}
	}

	/// <summary>
	/// Vertices with the box that bounds them.
	/// </summary>
	public class VertexOctree
	{
		public BoundingBox Bounds { get; }
		public IArray<Vector3> Vertices { get; }

		public VertexOctree(BoundingBox bounds, IArray<Vector3> vertices)
		{
			Bounds = bounds;
			Vertices = vertices;
		}
	}
}
