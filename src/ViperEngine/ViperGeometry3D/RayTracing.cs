namespace Autodesk.ViperGeometry3D
{
	/// <summary>
	/// Where a ray hits a mesh, a type that graphs take as an input.
	/// </summary>
	public class RayTraceIntersection
	{
	}

	/// <summary>
	/// The meshes a ray is traced against, a type that graphs take as an input.
	/// </summary>
	public class RayTraceScene
	{
	}

	/// <summary>
	/// Vertices sorted in space, a type that graphs take as an input.
	/// </summary>
	public class VertexOctree
	{
	}
}
