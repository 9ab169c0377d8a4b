using System.Collections.Generic;
using System.Linq;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
	/// <summary>
	/// A triangle mesh: its MeshData (vertices, three indices per face, channels).
	/// </summary>
	public class TriMesh
	{
		public MeshData MeshData { get; }

		public TriMesh(MeshData meshData)
		{
			MeshData = meshData;
		}

		public TriMesh(IArray<Vector3> vertices, IArray<int> indices) : this(new MeshData(vertices, indices))
		{
		}

		/// <summary>
		/// Indices 0..n-1: every three vertices make a face.
		/// </summary>
		public TriMesh(IArray<Vector3> vertices) : this(vertices, ImmutableArray.Range(vertices.Count))
		{
		}

		public IArray<Vector3> Vertices
		{
			get { return MeshData.Vertices; }
		}

		public IArray<int> Indices
		{
			get { return MeshData.Indices; }
		}

		public int NumFaces
		{
			get { return MeshData.NumFaces; }
		}

		/// <summary>
		/// For each face the index of its connected element (faces joined through shared vertices), numbered in face order.
		/// </summary>
		public IArray<int> SubObjectFaces()
		{
			var parent = Enumerable.Range(0, Vertices.Count).ToArray();
			int Root(int v)
			{
				while (parent[v] != v)
					v = parent[v] = parent[parent[v]];
				return v;
			}
			for (int i = 0; i < Indices.Count; i++)
				parent[Root(Indices[i])] = Root(Indices[i - i % 3]);
			var ids = new Dictionary<int, int>();
			return ImmutableArray.Select(ImmutableArray.Range(NumFaces), f =>
			{
				int r = Root(Indices[f * 3]);
				if (!ids.ContainsKey(r))
					ids[r] = ids.Count;
				return ids[r];
			});
		}

		/// <summary>
		/// One mesh per distinct group id, in ascending id order, holding the faces with that id, only their vertices, and
		/// every channel cut down by its type.
		/// </summary>
		public IArray<TriMesh> MeshElements(IArray<int> groupIds)
		{
			return ImmutableArray.ToIArray(Enumerable.Range(0, NumFaces).GroupBy(f => groupIds[f]).OrderBy(g => g.Key).Select(g =>
			{
				var corners = g.SelectMany(f => new[] { f * 3, f * 3 + 1, f * 3 + 2 }).ToList();
				var vertices = corners.Select(c => Indices[c]).Distinct().ToList();
				var map = new Dictionary<int, int>();
				for (int i = 0; i < vertices.Count; i++)
					map[vertices[i]] = i;
				return new TriMesh(MeshData.Remap(ImmutableArray.ToIArray(vertices), ImmutableArray.ToIArray(corners),
					ImmutableArray.ToIArray(corners.Select(c => map[Indices[c]]))));
			}));
		}
	}
}
