using System.Collections.Generic;
using System.Linq;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
	/// <summary>
	/// A mesh's vertices, its indices (three per face) and its named channels. Immutable: every change returns a new MeshData.
	/// Splitting (Remap) and joining (Combine) carry each channel according to its ChannelType.
	/// </summary>
	public class MeshData
	{
		public enum ChannelType
		{
			/// <summary>Whole-mesh data, copied whole into each part.</summary>
			MESH,
			/// <summary>One value per face.</summary>
			FACE,
			/// <summary>One value per vertex.</summary>
			VERTEX,
			/// <summary>Three values per face, in corner order.</summary>
			POINT,
			/// <summary>Three values per face, in corner order.</summary>
			PER_TRIANGLE
		}

		public abstract class Channel
		{
			public string Name { get; }
			public ChannelType Type { get; }
			public abstract int ChannelDataSize { get; }

			protected Channel(string name, ChannelType type)
			{
				Name = name;
				Type = type;
			}

			/// <summary>
			/// The channel for a mesh whose vertex i copies old vertex vertices[i] and whose corner c copies old corner corners[c].
			/// </summary>
			internal abstract Channel Remap(IArray<int> vertices, IArray<int> corners);

			/// <summary>
			/// This channel followed by other's (the same kind of channel), for mesh this's mesh combined with other's.
			/// </summary>
			internal abstract Channel Join(Channel other);

			/// <summary>
			/// A channel of this kind and name filled with default values, sized for mesh m.
			/// </summary>
			internal abstract Channel Blank(MeshData m);
		}

		public class Channel<T> : Channel
		{
			public IArray<T> Data { get; }

			public Channel(string name, ChannelType type, IArray<T> data) : base(name, type)
			{
				Data = data;
			}

			public override int ChannelDataSize
			{
				get { return Data.Count; }
			}

			Channel<T> With(IEnumerable<T> data)
			{
				return new Channel<T>(Name, Type, ImmutableArray.ToIArray(data));
			}

			internal override Channel Remap(IArray<int> vertices, IArray<int> corners)
			{
				switch (Type)
				{
					case ChannelType.MESH:
						return this;
					case ChannelType.VERTEX:
						return With(vertices.Select(v => Data[v]));
					case ChannelType.FACE:
						return With(Enumerable.Range(0, corners.Count / 3).Select(f => Data[corners[f * 3] / 3]));
					default:
						return With(corners.Select(c => Data[c]));
				}
			}

			internal override Channel Join(Channel other)
			{
				var o = (Channel<T>)other;
				if (Type == ChannelType.MESH)
					return Data.Count > 0 ? this : o;
				return With(Data.Concat(o.Data));
			}

			internal override Channel Blank(MeshData m)
			{
				int n = Type == ChannelType.MESH ? 0 : Type == ChannelType.VERTEX ? m.Vertices.Count : Type == ChannelType.FACE ? m.NumFaces : m.Indices.Count;
				return With(Enumerable.Repeat(default(T), n));
			}
		}

		/// <summary>
		/// Values with their own index buffer of three per face (a map channel).
		/// </summary>
		public class IndirectChannel<T> : Channel
		{
			public IArray<T> Data { get; }
			public IArray<int> Indices { get; }

			public IndirectChannel(string name, IArray<T> data, IArray<int> indices) : base(name, ChannelType.PER_TRIANGLE)
			{
				Data = data;
				Indices = indices;
			}

			public override int ChannelDataSize
			{
				get { return Data.Count; }
			}

			/// <summary>
			/// Keeps only the values the picked corners use.
			/// </summary>
			internal override Channel Remap(IArray<int> vertices, IArray<int> corners)
			{
				var old = corners.Select(c => Indices[c]).ToList();
				var used = old.Distinct().ToList();
				var map = new Dictionary<int, int>();
				for (int i = 0; i < used.Count; i++)
					map[used[i]] = i;
				return new IndirectChannel<T>(Name, ImmutableArray.ToIArray(used.Select(i => Data[i])), ImmutableArray.ToIArray(old.Select(i => map[i])));
			}

			internal override Channel Join(Channel other)
			{
				var o = (IndirectChannel<T>)other;
				return new IndirectChannel<T>(Name, ImmutableArray.ToIArray(Data.Concat(o.Data)), ImmutableArray.ToIArray(Indices.Concat(o.Indices.Select(i => i + Data.Count))));
			}

			internal override Channel Blank(MeshData m)
			{
				return new IndirectChannel<T>(Name, ImmutableArray.Repeat(default(T), m.NumFaces > 0 ? 1 : 0), ImmutableArray.Repeat(0, m.Indices.Count));
			}
		}

		readonly Dictionary<string, Channel> channels;

		public IArray<Vector3> Vertices { get; }
		public IArray<int> Indices { get; }

		public MeshData(IArray<Vector3> vertices, IArray<int> indices)
			: this(vertices, indices, new Dictionary<string, Channel>())
		{
		}

		MeshData(IArray<Vector3> vertices, IArray<int> indices, Dictionary<string, Channel> channels)
		{
			Vertices = vertices;
			Indices = indices;
			this.channels = channels;
		}

		public int NumFaces
		{
			get { return Indices.Count / 3; }
		}

		public IEnumerable<Channel> Channels
		{
			get { return channels.Values; }
		}

		/// <summary>
		/// The channel of that name, or null.
		/// </summary>
		public Channel GetChannel(string name)
		{
			return channels.TryGetValue(name, out var c) ? c : null;
		}

		/// <summary>
		/// A copy with the channel added, replacing any channel of the same name.
		/// </summary>
		public MeshData CreateAndAssignChannel(Channel channel)
		{
			var cs = new Dictionary<string, Channel>(channels);
			cs[channel.Name] = channel;
			return new MeshData(Vertices, Indices, cs);
		}

		public MeshData CreateAndAssignChannel<T>(string name, ChannelType type, IArray<T> data)
		{
			return CreateAndAssignChannel(new Channel<T>(name, type, data));
		}

		/// <summary>
		/// A copy with the vertices moved (same count); the channels stay.
		/// </summary>
		public MeshData WithVertices(IArray<Vector3> vertices)
		{
			return new MeshData(vertices, Indices, channels);
		}

		/// <summary>
		/// A new mesh with the given indices, whose vertex i copies the data of old vertex vertices[i] and whose corner c
		/// (face c / 3) copies the data of old corner corners[c]; used to split, reorder or extend a mesh.
		/// </summary>
		public MeshData Remap(IArray<int> vertices, IArray<int> corners, IArray<int> indices)
		{
			return new MeshData(ImmutableArray.Select(vertices, v => Vertices[v]), indices,
				channels.ToDictionary(p => p.Key, p => p.Value.Remap(vertices, corners)));
		}

		/// <summary>
		/// This mesh followed by other: vertices appended, other's indices offset, channels joined (a channel missing on one
		/// side is filled with default values there).
		/// </summary>
		public MeshData Combine(MeshData other)
		{
			var cs = new Dictionary<string, Channel>();
			foreach (var name in channels.Keys.Union(other.channels.Keys))
			{
				var a = GetChannel(name);
				var b = other.GetChannel(name);
				cs[name] = (a ?? b.Blank(this)).Join(b ?? a.Blank(other));
			}
			return new MeshData(ImmutableArray.ToIArray(Vertices.Concat(other.Vertices)),
				ImmutableArray.ToIArray(Indices.Concat(other.Indices.Select(i => i + Vertices.Count))), cs);
		}
	}
}
