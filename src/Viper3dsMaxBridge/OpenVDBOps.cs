using System.Collections.Generic;
using System.Linq;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using OpenVDB;

namespace ViperMaxOperators
{
	/// <summary>
	/// Volume grid operators. Files being made are kept in memory by path until written; the readers read the file on disk.
	/// </summary>
	public static class OpenVDBOps
	{
		private static readonly Dictionary<string, VDBFile> OpenFiles = new Dictionary<string, VDBFile>();

		/// <summary>
		/// A new empty file for the path, replacing one open there.
		/// </summary>
		public static bool CreateNewOpenVDBFile(string path)
		{
			OpenFiles[path] = new VDBFile();
			return true;
		}

		/// <summary>
		/// Puts the grid of that name, replacing one there; each value goes to the voxel that holds its world position.
		/// </summary>
		public static bool PutFloatArrayAsGrid(string path, string gridName, Matrix transform, IArray<Vector3> positions, IArray<float> values, float background)
		{
			if (!OpenFiles.TryGetValue(path, out var file))
			{
				return false;
			}
			var grid = new FloatGrid { Name = gridName, Transform = transform, Background = background };
			foreach (var (p, v) in positions.Zip(values))
			{
				grid.ActiveVoxels[grid.WorldToIndex(p)] = v;
			}
			file.Grids.RemoveAll(g => g.Name == gridName);
			file.Grids.Add(grid);
			return true;
		}

		public static bool WriteOpenVDBFile(string path)
		{
			if (!OpenFiles.TryGetValue(path, out var file))
			{
				return false;
			}
			file.Write(path);
			return true;
		}

		public static IArray<string> GetGridNames(string path)
		{
			return ImmutableArray.ToIArray(VDBFile.Read(path).Grids.Select(g => g.Name));
		}

		/// <summary>
		/// The world positions of the grid's active voxels whose tree depth lies in [minDepth, maxDepth].
		/// </summary>
		public static IArray<Vector3> GetGridVertices(string path, string gridName, int minDepth, int maxDepth)
		{
			var grid = VDBFile.Read(path).Grids.First(g => g.Name == gridName);
			var inRange = minDepth <= FloatGrid.LeafDepth && FloatGrid.LeafDepth <= maxDepth;
			return ImmutableArray.ToIArray(inRange ? grid.ActiveVoxels.Keys.Select(grid.IndexToWorld) : Enumerable.Empty<Vector3>());
		}
	}
}
