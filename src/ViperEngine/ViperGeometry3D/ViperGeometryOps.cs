using System;
using System.Linq;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.ViperGeometry3D
{
	public static class ViperGeometryOps
	{
		public static class TriMeshOps
		{
			public static TriMesh EmptyMesh()
			{
				return new TriMesh(ImmutableArray.Create<Vector3>(), ImmutableArray.Create<int>());
			}

			public static bool Mesh_Is_Empty(TriMesh mesh)
			{
				return mesh.Vertices.Count == 0;
			}

			public static IArray<Vector3> MeshVertices(TriMesh mesh)
			{
				return mesh.Vertices;
			}

			public static IArray<int> MeshIndices(TriMesh mesh)
			{
				return mesh.Indices;
			}

			public static TriMesh Icosahedron(float radius)
			{
				return MeshBuilder.Icosahedron(radius);
			}

			/// <summary>
			/// The face's three points and the cross product of its edges (zero for a zero-area face).
			/// </summary>
			public static Face3 MeshFace(TriMesh mesh, int face)
			{
				var p = ImmutableArray.Select(ImmutableArray.Range(3), k => mesh.Vertices[mesh.Indices[face * 3 + k]]);
				return new Face3(p, Vector3.Cross(p[1] - p[0], p[2] - p[0]));
			}
		}

		public static class RandomOps
		{
			/// <summary>
			/// The index-th draw (from 0) of a generator seeded with seed: min included, max excluded.
			/// </summary>
			public static int Random_Integer_in_Range(int seed, int index, int min, int max)
			{
				var r = new Random(seed);
				for (int i = 0; i < index; i++)
					r.Next();
				return r.Next(min, max);
			}

			/// <summary>
			/// The first count draws of a generator seeded with seed: min included, max excluded.
			/// </summary>
			public static IArray<int> Array_of_Random_Integers_in_Range(int seed, int count, int min, int max)
			{
				var r = new Random(seed);
				return ImmutableArray.ToIArray(Enumerable.Range(0, count).Select(i => r.Next(min, max)));
			}
		}
	}
}
