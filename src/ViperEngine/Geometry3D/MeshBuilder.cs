using System;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
	public static class MeshBuilder
	{
		/// <summary>
		/// 12 shared vertices at distance radius from the origin, 20 faces wound counter-clockwise seen from outside.
		/// </summary>
		public static TriMesh Icosahedron(float radius)
		{
			float t = (1f + MathF.Sqrt(5f)) / 2f;
			var v = ImmutableArray.Select(ImmutableArray.Create(
				new Vector3(-1, t, 0), new Vector3(1, t, 0), new Vector3(-1, -t, 0), new Vector3(1, -t, 0),
				new Vector3(0, -1, t), new Vector3(0, 1, t), new Vector3(0, -1, -t), new Vector3(0, 1, -t),
				new Vector3(t, 0, -1), new Vector3(t, 0, 1), new Vector3(-t, 0, -1), new Vector3(-t, 0, 1)),
				p => Vector3.Normalize(p) * radius);
			return new TriMesh(v, ImmutableArray.Create(
				0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11,
				1, 5, 9, 5, 11, 4, 11, 10, 2, 10, 7, 6, 7, 1, 8,
				3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9,
				4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1));
		}

		/// <summary>
		/// 4 vertices on alternate corners of a cube of edge size centred on the origin, 4 faces.
		/// </summary>
		public static TriMesh Tetrahedron(float size)
		{
			float h = size / 2f;
			return new TriMesh(ImmutableArray.Create(new Vector3(h, h, h), new Vector3(h, -h, -h), new Vector3(-h, h, -h), new Vector3(-h, -h, h)),
				ImmutableArray.Create(0, 1, 2, 0, 3, 1, 0, 2, 3, 1, 3, 2));
		}
	}
}
