using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using Viper3dsMaxBridge;

namespace ViperMaxOperators
{
	/// <summary>
	/// Per-mesh data (map channels, per-vertex data, selections, visible edges, smoothing groups, material ids, sub-object
	/// level) kept as MeshData channels under fixed names, face extrusion and polygon ids.
	/// </summary>
	public static class GeometryOps
	{
		internal const string VisibleEdgesName = "VisibleEdges";
		const string MaterialIdsName = "MaterialIds", SmoothingGroupsName = "SmoothingGroups";

		/// <summary>
		/// Names of map channels -2..1; the others are "Map channel " + id.
		/// </summary>
		static readonly string[] MapNames = { "Alpha", "Illumination", "Vertex color", "UV" };

		static string MapName(int id)
		{
			return id >= -2 && id <= 1 ? MapNames[id + 2] : "Map channel " + id;
		}

		static string PerVertexName(int id)
		{
			return "Per-vertex data " + id;
		}

		static TriMesh WithChannel<T>(TriMesh mesh, string name, MeshData.ChannelType type, IArray<T> data)
		{
			return new TriMesh(mesh.MeshData.CreateAndAssignChannel(name, type, data));
		}

		/// <summary>
		/// The data of the named channel, or an empty array.
		/// </summary>
		static IArray<T> ChannelData<T>(TriMesh mesh, string name)
		{
			return (mesh.MeshData.GetChannel(name) as MeshData.Channel<T>)?.Data ?? ImmutableArray.Create<T>();
		}

		static MapChannel NotNull(MapChannel channel, MethodBase op)
		{
			if (channel == null)
				throw new ViperNullArgumentException(op, op.GetParameters()[0]);
			return channel;
		}

		/// <summary>
		/// Sets map channel id (-2..99): its values and three indices into them per face.
		/// </summary>
		public static TriMesh SetMapChannel(TriMesh mesh, int id, IArray<Vector3> vertices, IArray<int> indices)
		{
			return new TriMesh(mesh.MeshData.CreateAndAssignChannel(new MeshData.IndirectChannel<Vector3>(MapName(id), vertices, indices)));
		}

		/// <summary>
		/// Map channel id, or null when the mesh has none.
		/// </summary>
		public static MapChannel GetMapChannel(TriMesh mesh, int id)
		{
			var c = mesh.MeshData.GetChannel(MapName(id)) as MeshData.IndirectChannel<Vector3>;
			return c == null ? null : new MapChannel(c);
		}

		public static bool Mesh_Has_MapChannel(TriMesh mesh, int id)
		{
			return GetMapChannel(mesh, id) != null;
		}

		public static IArray<int> Mesh_Available_MapChannel_Ids(TriMesh mesh)
		{
			return ImmutableArray.ToIArray(Enumerable.Range(-2, 102).Where(id => Mesh_Has_MapChannel(mesh, id)));
		}

		public static int MapChannel_Id(MapChannel channel)
		{
			var name = NotNull(channel, MethodBase.GetCurrentMethod()).Channel.Name;
			int i = Array.IndexOf(MapNames, name);
			return i >= 0 ? i - 2 : int.Parse(name.Substring("Map channel ".Length));
		}

		public static IArray<Vector3> MapChannelVertexBuffer(MapChannel channel)
		{
			return NotNull(channel, MethodBase.GetCurrentMethod()).Channel.Data;
		}

		public static IArray<int> MapChannelIndexBuffer(MapChannel channel)
		{
			return NotNull(channel, MethodBase.GetCurrentMethod()).Channel.Indices;
		}

		/// <summary>
		/// Sets map channel 0 to one color per face corner.
		/// </summary>
		public static TriMesh SetVertexColorMapChannel(TriMesh mesh, IArray<Vector3> colors)
		{
			return SetMapChannel(mesh, 0, colors, ImmutableArray.Range(colors.Count));
		}

		/// <summary>
		/// Sets map channel -1 to one value per face corner.
		/// </summary>
		public static TriMesh SetIlluminationMapChannel(TriMesh mesh, IArray<Vector3> values)
		{
			return SetMapChannel(mesh, -1, values, ImmutableArray.Range(values.Count));
		}

		public static MapChannel VertexColorChannel(TriMesh mesh)
		{
			return GetMapChannel(mesh, 0);
		}

		public static MapChannel UVChannel(TriMesh mesh)
		{
			return GetMapChannel(mesh, 1);
		}

		public static MapChannel AlphaChannel(TriMesh mesh)
		{
			return GetMapChannel(mesh, -2);
		}

		public static MapChannel IlluminationChannel(TriMesh mesh)
		{
			return GetMapChannel(mesh, -1);
		}

		/// <summary>
		/// Sets per-vertex data channel id (0..99): one value per vertex.
		/// </summary>
		public static TriMesh SetPerVertexData(TriMesh mesh, int id, IArray<float> data)
		{
			return WithChannel(mesh, PerVertexName(id), MeshData.ChannelType.VERTEX, data);
		}

		public static IArray<float> PerVertexData(TriMesh mesh, int id)
		{
			return ChannelData<float>(mesh, PerVertexName(id));
		}

		public static bool Mesh_Has_Per_Vertex_Data_Channel(TriMesh mesh, int id)
		{
			return mesh.MeshData.GetChannel(PerVertexName(id)) != null;
		}

		public static IArray<int> Mesh_Available_Per_Vertex_Data_Channel_Ids(TriMesh mesh)
		{
			return ImmutableArray.ToIArray(Enumerable.Range(0, 100).Where(id => Mesh_Has_Per_Vertex_Data_Channel(mesh, id)));
		}

		public static TriMesh SetVertexSelection(TriMesh mesh, IArray<bool> selection)
		{
			return WithChannel(mesh, "VertexSelection", MeshData.ChannelType.VERTEX, selection);
		}

		public static IArray<bool> VertexSelection(TriMesh mesh)
		{
			return ChannelData<bool>(mesh, "VertexSelection");
		}

		public static TriMesh SetFaceSelection(TriMesh mesh, IArray<bool> selection)
		{
			return WithChannel(mesh, "FaceSelection", MeshData.ChannelType.FACE, selection);
		}

		public static IArray<bool> FaceSelection(TriMesh mesh)
		{
			return ChannelData<bool>(mesh, "FaceSelection");
		}

		/// <summary>
		/// One flag per face corner: corner k of a face stands for its edge from corner k to corner k + 1.
		/// </summary>
		public static TriMesh SetEdgeSelection(TriMesh mesh, IArray<bool> selection)
		{
			return WithChannel(mesh, "EdgeSelection", MeshData.ChannelType.POINT, selection);
		}

		public static IArray<bool> EdgeSelection(TriMesh mesh)
		{
			return ChannelData<bool>(mesh, "EdgeSelection");
		}

		/// <summary>
		/// One flag per face corner, as for the edge selection.
		/// </summary>
		public static TriMesh SetVisibleEdges(TriMesh mesh, IArray<bool> visible)
		{
			return WithChannel(mesh, VisibleEdgesName, MeshData.ChannelType.POINT, visible);
		}

		/// <summary>
		/// All true when the mesh has no visible-edges channel.
		/// </summary>
		public static IArray<bool> VisibleEdges(TriMesh mesh)
		{
			return (mesh.MeshData.GetChannel(VisibleEdgesName) as MeshData.Channel<bool>)?.Data ?? ImmutableArray.Repeat(true, mesh.Indices.Count);
		}

		public static TriMesh SetSmoothingGroups(TriMesh mesh, IArray<int> groups)
		{
			return WithChannel(mesh, SmoothingGroupsName, MeshData.ChannelType.FACE, groups);
		}

		public static IArray<int> SmoothingGroups(TriMesh mesh)
		{
			return ChannelData<int>(mesh, SmoothingGroupsName);
		}

		public static TriMesh SetMaterialIds(TriMesh mesh, IArray<int> ids)
		{
			return WithChannel(mesh, MaterialIdsName, MeshData.ChannelType.FACE, ids);
		}

		public static IArray<int> MaterialIds(TriMesh mesh)
		{
			return ChannelData<int>(mesh, MaterialIdsName);
		}

		public static TriMesh Mesh_Set_SubObject_Level(TriMesh mesh, int level)
		{
			return WithChannel(mesh, "SubObjectLevel", MeshData.ChannelType.MESH, ImmutableArray.Create(level));
		}

		/// <summary>
		/// 0 when never set.
		/// </summary>
		public static int Mesh_SubObject_Level(TriMesh mesh)
		{
			return ChannelData<int>(mesh, "SubObjectLevel").FirstOrDefault();
		}

		/// <summary>
		/// Extrudes each listed face on its own: its corners move the fraction inset toward its centre, then amount along the
		/// unit normal (the face's own when localNormals, else the mean of the listed faces'); the old corners stay, and three
		/// walls of two triangles each join them to the moved ones. The walls take materialId and smoothingGroup and show
		/// their outer edges, hiding each wall's diagonal. New points and corners copy the data of their source points and
		/// corners; map channels get new values alongside. Faces out of range or whose indices are not distinct are skipped;
		/// when none is left the same mesh comes back.
		/// </summary>
		public static TriMesh Mesh_Extrude_Faces(TriMesh mesh, IArray<int> faces, bool localNormals, float amount, float inset, int materialId, int smoothingGroup)
		{
			var ix = mesh.Indices;
			var vs = mesh.Vertices;
			var fs = faces.Distinct().Where(f => f >= 0 && f < mesh.NumFaces && ix[f * 3] != ix[f * 3 + 1] && ix[f * 3 + 1] != ix[f * 3 + 2] && ix[f * 3] != ix[f * 3 + 2]).ToList();
			if (fs.Count == 0)
				return mesh;
			Vector3 Unit(Vector3 v) => v == Vector3.Zero ? v : Vector3.Normalize(v);
			var normals = fs.Select(f => Unit(Vector3.Cross(vs[ix[f * 3 + 1]] - vs[ix[f * 3]], vs[ix[f * 3 + 2]] - vs[ix[f * 3]]))).ToList();
			var mean = Unit(normals.Aggregate(Vector3.Zero, Vector3.Add));
			var caps = fs.SelectMany(f => new[] { f * 3, f * 3 + 1, f * 3 + 2 }).ToList();
			var moved = caps.Select((c, i) =>
			{
				int f = c / 3;
				var centre = (vs[ix[f * 3]] + vs[ix[f * 3 + 1]] + vs[ix[f * 3 + 2]]) / 3;
				return Vector3.Lerp(vs[ix[c]], centre, inset) + (localNormals ? normals[i / 3] : mean) * amount;
			});
			// Wall corners copy the old corner at the same end of their edge.
			var wallCorners = caps.SelectMany(a =>
			{
				int b = a % 3 == 2 ? a - 2 : a + 1;
				return new[] { a, b, b, b, a, a };
			});
			int nv = vs.Count, ni = ix.Count, walls = fs.Count * 6;
			var md = mesh.MeshData.Remap(
				ImmutableArray.ToIArray(Enumerable.Range(0, nv).Concat(caps.Select(c => ix[c]))),
				ImmutableArray.ToIArray(Enumerable.Range(0, ni).Concat(wallCorners)),
				ExtrudedIndices(ix, nv, fs))
				.WithVertices(ImmutableArray.ToIArray(vs.Concat(moved)));
			foreach (var mc in mesh.MeshData.Channels.OfType<MeshData.IndirectChannel<Vector3>>())
				md = md.CreateAndAssignChannel(new MeshData.IndirectChannel<Vector3>(mc.Name,
					ImmutableArray.ToIArray(mc.Data.Concat(caps.Select(c => mc.Data[mc.Indices[c]]))), ExtrudedIndices(mc.Indices, mc.Data.Count, fs)));
			return new TriMesh(md
				.CreateAndAssignChannel(VisibleEdgesName, MeshData.ChannelType.POINT, ImmutableArray.ToIArray(VisibleEdges(mesh).Concat(Enumerable.Range(0, walls).SelectMany(w => new[] { true, true, false }))))
				.CreateAndAssignChannel(MaterialIdsName, MeshData.ChannelType.FACE, FaceValues(mesh, MaterialIdsName, materialId, walls))
				.CreateAndAssignChannel(SmoothingGroupsName, MeshData.ChannelType.FACE, FaceValues(mesh, SmoothingGroupsName, smoothingGroup, walls)));
		}

		/// <summary>
		/// Index buffer ix over n values after extruding faces fs: value n + 3 * j + k is the moved copy of the value at corner
		/// k of fs[j], which the face now uses; each edge a→b gets the wall (a, b, b'), (b', a', a).
		/// </summary>
		static IArray<int> ExtrudedIndices(IArray<int> ix, int n, List<int> fs)
		{
			var r = ix.ToList();
			for (int j = 0; j < fs.Count; j++)
				for (int k = 0; k < 3; k++)
				{
					int a = fs[j] * 3 + k, b = fs[j] * 3 + (k + 1) % 3, a2 = n + j * 3 + k, b2 = n + j * 3 + (k + 1) % 3;
					r[a] = a2;
					r.AddRange(new[] { ix[a], ix[b], b2, b2, a2, ix[a] });
				}
			return ImmutableArray.ToIArray(r);
		}

		/// <summary>
		/// The mesh's per-face values of the named channel (zeros when absent) followed by count times value.
		/// </summary>
		static IArray<int> FaceValues(TriMesh mesh, string name, int value, int count)
		{
			var old = mesh.MeshData.GetChannel(name) as MeshData.Channel<int>;
			return ImmutableArray.ToIArray((old?.Data ?? ImmutableArray.Repeat(0, mesh.NumFaces)).Concat(Enumerable.Repeat(value, count)));
		}

		/// <summary>
		/// For each face its polygon's id, numbered in face order: faces that share an edge hidden in both of them (see
		/// VisibleEdges) are one polygon.
		/// </summary>
		public static IArray<int> Mesh_Face_Polygon_Ids(TriMesh mesh)
		{
			var ix = mesh.Indices;
			var visible = VisibleEdges(mesh);
			(int, int) Key(int c)
			{
				int a = ix[c], b = ix[c % 3 == 2 ? c - 2 : c + 1];
				return a < b ? (a, b) : (b, a);
			}
			var parent = Enumerable.Range(0, mesh.NumFaces).ToArray();
			int Root(int f)
			{
				while (parent[f] != f)
					f = parent[f] = parent[parent[f]];
				return f;
			}
			var owner = new Dictionary<(int, int), int>();
			for (int c = 0; c < ix.Count; c++)
				if (!visible[c] && !owner.TryAdd(Key(c), c / 3))
					parent[Root(c / 3)] = Root(owner[Key(c)]);
			var ids = new Dictionary<int, int>();
			return ImmutableArray.Select(ImmutableArray.Range(mesh.NumFaces), f =>
			{
				ids.TryAdd(Root(f), ids.Count);
				return ids[Root(f)];
			});
		}
	}
}
