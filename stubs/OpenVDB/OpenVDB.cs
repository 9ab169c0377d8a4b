// Stand-in for the OpenVDB volume library, whose native code no registry here serves for .NET. It keeps only
// what the volume operators use: named float grids with an index-to-world transform, a background value and a
// sparse set of active voxels, and files of several grids stored in a plain binary format of its own (not .vdb).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace OpenVDB
{
	public readonly record struct Coord(int X, int Y, int Z);

	public class FloatGrid
	{
		/// <summary>
		/// The tree depth of every voxel: the leaf level of OpenVDB's standard tree.
		/// </summary>
		public const int LeafDepth = 3;

		public string Name { get; set; }
		/// <summary>
		/// From voxel indices to world space.
		/// </summary>
		public Matrix Transform { get; set; } = Matrix.Identity;
		public float Background { get; set; }
		public Dictionary<Coord, float> ActiveVoxels { get; } = new Dictionary<Coord, float>();

		public Vector3 IndexToWorld(Coord c)
		{
			return Vector3.Transform(new Vector3(c.X, c.Y, c.Z), Transform);
		}

		/// <summary>
		/// The voxel whose centre is nearest to the world position.
		/// </summary>
		public Coord WorldToIndex(Vector3 p)
		{
			var i = Vector3.Transform(p, Matrix.Invert(Transform));
			return new Coord((int)MathF.Floor(i.X + 0.5f), (int)MathF.Floor(i.Y + 0.5f), (int)MathF.Floor(i.Z + 0.5f));
		}
	}

	public class VDBFile
	{
		public List<FloatGrid> Grids { get; } = new List<FloatGrid>();

		public void Write(string path)
		{
			using var w = new BinaryWriter(File.Create(path));
			w.Write(Grids.Count);
			foreach (var g in Grids)
			{
				w.Write(g.Name);
				foreach (var f in Matrix.ToFloatArray(g.Transform))
				{
					w.Write(f);
				}
				w.Write(g.Background);
				w.Write(g.ActiveVoxels.Count);
				foreach (var (c, v) in g.ActiveVoxels)
				{
					w.Write(c.X);
					w.Write(c.Y);
					w.Write(c.Z);
					w.Write(v);
				}
			}
		}

		public static VDBFile Read(string path)
		{
			using var r = new BinaryReader(File.OpenRead(path));
			var file = new VDBFile();
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				var g = new FloatGrid { Name = r.ReadString() };
				var m = Enumerable.Range(0, 16).Select(_ => r.ReadSingle()).ToArray();
				g.Transform = new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
				g.Background = r.ReadSingle();
				for (int k = r.ReadInt32(); k > 0; k--)
				{
					g.ActiveVoxels[new Coord(r.ReadInt32(), r.ReadInt32(), r.ReadInt32())] = r.ReadSingle();
				}
				file.Grids.Add(g);
			}
			return file;
		}
	}
}
