using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace ViperMaxOperators
{
	public static class ViperMaxTriMeshOps
	{
		/// <summary>
		/// A box on the XY plane (width along X, length along Y, height up Z) with 8 shared vertices and 12 faces; each
		/// side is two triangles (a,b,c), (a,c,d) whose shared diagonal is hidden (SetVisibleEdges).
		/// </summary>
		public static TriMesh CreateBox(float width, float length, float height)
		{
			float x = width / 2, y = length / 2;
			var v = ImmutableArray.Create(
				new Vector3(-x, -y, 0), new Vector3(x, -y, 0), new Vector3(x, y, 0), new Vector3(-x, y, 0),
				new Vector3(-x, -y, height), new Vector3(x, -y, height), new Vector3(x, y, height), new Vector3(-x, y, height));
			var sides = new[] { 0, 3, 2, 1, 4, 5, 6, 7, 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 3, 0, 4, 7 };
			var indices = Enumerable.Range(0, 6).SelectMany(s => new[] { 0, 1, 2, 0, 2, 3 }.Select(k => sides[s * 4 + k]));
			var visible = Enumerable.Repeat(new[] { true, true, false, false, true, true }, 6).SelectMany(e => e);
			return GeometryOps.SetVisibleEdges(new TriMesh(v, ImmutableArray.ToIArray(indices)), ImmutableArray.ToIArray(visible));
		}

		/// <summary>
		/// a's vertices and faces followed by b's, with their channels joined. A mesh without visible edges shows them all,
		/// so it keeps them visible in the joined channel.
		/// </summary>
		public static TriMesh CombineMeshes(TriMesh a, TriMesh b)
		{
			if (a.MeshData.GetChannel(GeometryOps.VisibleEdgesName) != null || b.MeshData.GetChannel(GeometryOps.VisibleEdgesName) != null)
			{
				a = GeometryOps.SetVisibleEdges(a, GeometryOps.VisibleEdges(a));
				b = GeometryOps.SetVisibleEdges(b, GeometryOps.VisibleEdges(b));
			}
			return new TriMesh(a.MeshData.Combine(b.MeshData));
		}

		/// <summary>
		/// The mesh split into its connected elements.
		/// </summary>
		public static IArray<TriMesh> MeshElements(TriMesh mesh)
		{
			return mesh.MeshElements(mesh.SubObjectFaces());
		}

		/// <summary>
		/// Rotates the vertices about axis (through the origin) by up to angle radians, in proportion to their height along
		/// the axis, from none at the lowest vertex to angle at the highest.
		/// </summary>
		public static TriMesh Twist(TriMesh mesh, Vector3 axis, float angle)
		{
			var n = Vector3.Normalize(axis);
			var h = mesh.Vertices.Select(v => Vector3.Dot(v, n)).DefaultIfEmpty().ToList();
			float min = h.Min(), range = h.Max() - min;
			return Move(mesh, (v, i) => Vector3.Transform(v, Matrix.CreateFromAxisAngle(n, range > 0 ? angle * (h[i] - min) / range : 0)));
		}

		/// <summary>
		/// Moves the vertices by amount percent of the way onto the sphere about the centre of their bounding box whose radius
		/// is half the box's largest side (negative amounts move them away from it).
		/// </summary>
		public static TriMesh Spherify(TriMesh mesh, float amount)
		{
			var b = BoundingBox.CreateFromPoints(mesh.Vertices.DefaultIfEmpty());
			var c = (b.Min + b.Max) / 2;
			var s = b.Max - b.Min;
			float r = Math.Max(s.X, Math.Max(s.Y, s.Z)) / 2;
			return Move(mesh, (v, i) => v == c ? v : Vector3.Lerp(v, c + Vector3.Normalize(v - c) * r, amount / 100));
		}

		/// <summary>
		/// Moves each vertex by amount along its vertex normal.
		/// </summary>
		public static TriMesh PushMeshVertices(TriMesh mesh, float amount)
		{
			var n = VertexNormals(mesh);
			return Move(mesh, (v, i) => v + n[i] * amount);
		}

		/// <summary>
		/// Moves each vertex along its vertex normal by a random distance between 0 and amount (the same for every call).
		/// </summary>
		public static TriMesh PushRandom(TriMesh mesh, float amount)
		{
			var n = VertexNormals(mesh);
			var r = new Random(0);
			return Move(mesh, (v, i) => v + n[i] * amount * (float)r.NextDouble());
		}

		/// <summary>
		/// Gives each face its own three vertices, copying the vertex data.
		/// </summary>
		public static TriMesh DetachFaces(TriMesh mesh)
		{
			var corners = ImmutableArray.Range(mesh.Indices.Count);
			return new TriMesh(mesh.MeshData.Remap(mesh.Indices, corners, corners));
		}

		/// <summary>
		/// Moves each vertex toward the mean of its neighbours weighted by the inverse of the edge lengths, by the fraction
		/// amount / (1 + amount) of the way.
		/// </summary>
		public static TriMesh WeightedRelax(TriMesh mesh, float amount)
		{
			var vs = mesh.Vertices;
			var sum = new Vector3[vs.Count];
			var weight = new float[vs.Count];
			for (int i = 0; i < mesh.Indices.Count; i++)
			{
				int a = mesh.Indices[i], b = mesh.Indices[i % 3 == 2 ? i - 2 : i + 1];
				float w = 1 / Math.Max(Vector3.Distance(vs[a], vs[b]), 1e-6f);
				sum[a] += vs[b] * w;
				weight[a] += w;
				sum[b] += vs[a] * w;
				weight[b] += w;
			}
			float t = amount / (1 + amount);
			return Move(mesh, (v, i) => weight[i] > 0 ? Vector3.Lerp(v, sum[i] / weight[i], t) : v);
		}

		static TriMesh Move(TriMesh mesh, Func<Vector3, int, Vector3> f)
		{
			return new TriMesh(mesh.MeshData.WithVertices(ImmutableArray.Select(mesh.Vertices, f)));
		}

		/// <summary>
		/// The normalized sum of the area-weighted normals of the faces around each vertex.
		/// </summary>
		static Vector3[] VertexNormals(TriMesh mesh)
		{
			var n = new Vector3[mesh.Vertices.Count];
			for (int f = 0; f < mesh.NumFaces; f++)
			{
				int a = mesh.Indices[f * 3], b = mesh.Indices[f * 3 + 1], c = mesh.Indices[f * 3 + 2];
				var fn = Vector3.Cross(mesh.Vertices[b] - mesh.Vertices[a], mesh.Vertices[c] - mesh.Vertices[a]);
				n[a] += fn;
				n[b] += fn;
				n[c] += fn;
			}
			return n.Select(v => v == Vector3.Zero ? v : Vector3.Normalize(v)).ToArray();
		}
	}
}
