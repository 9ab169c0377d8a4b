/*
 * NUnit checks of bridge operators. They cover the MAXScript list wrappers, the message for a null
 * argument, how combined meshes keep their polygons, that SetPixel leaves its input bitmap
 * unchanged, an OpenVDB write-and-read round trip, and the choice between compound versions. Tests
 * that touch the disk use random temporary paths and delete their files afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using ViperEngine;
using ViperMaxOperators;

namespace Viper3dsMaxBridge.Tests
{
	[TestFixture]
	public class BridgeTests : TestFramework
	{
		[Test]
		public void OneColumnListsAddInsertRemoveAndClear()
		{
			var ints = IntList.CreateInstance();
			ints.AddElement(1);
			ints.AddElement(3);
			// InsertElement takes the value and then the index. Inserting 2 at 1 gives [1,2,3],
			// and inserting 4 at 3, which equals the count, appends to give [1,2,3,4].
			ints.InsertElement(2, 1);
			ints.InsertElement(4, 3);
			CollectionAssert.AreEqual(new[] { 1, 2, 3, 4 }, ints.GetList());
			ints.RemoveElement(0);
			CollectionAssert.AreEqual(new[] { 2, 3, 4 }, ints.GetList());
			// After the removal the count is 3. Inserting at 5 is beyond the end, and removing at
			// 3 is one past the last element, so both throw.
			Assert.Throws<ArgumentOutOfRangeException>(() => ints.InsertElement(9, 5));
			Assert.Throws<ArgumentOutOfRangeException>(() => ints.RemoveElement(3));
			var strings = StringList.CreateInstance();
			strings.AddElement("a");
			// The list is taken before Clear; the test expects it to keep its one element while a
			// fresh GetList comes back empty.
			var list = strings.GetList();
			strings.Clear();
			Assert.AreEqual(1, list.Count);
			Assert.AreEqual(0, strings.GetList().Count);
			var booleans = BooleanList.CreateInstance();
			booleans.AddElement(true);
			CollectionAssert.AreEqual(new[] { true }, booleans.GetList());
		}

		[Test]
		public void TwoColumnListAddInsertRemoveAndClear()
		{
			// Two-column elements take both values first and then the index.
			var pairs = new BaseMAXScriptTwoColListTemplate<int, string>();
			pairs.AddElement(1, "one");
			// Inserting at 0 gives [(0,"zero"),(1,"one")]; removing index 1 then leaves only the
			// zero pair.
			pairs.InsertElement(0, "zero", 0);
			pairs.RemoveElement(1);
			CollectionAssert.AreEqual(new[] { Tuple.Create(0, "zero") }, pairs.GetList());
			pairs.Clear();
			Assert.AreEqual(0, pairs.GetList().Count);
		}

		[Test]
		public void NullMapChannelNamesTheParameter()
		{
			var e = Assert.Catch<ArgumentException>(() => GeometryOps.MapChannelVertexBuffer(null));
			// The parameter name is read by reflection, so the expected message follows it if the
			// parameter is renamed.
			var name = typeof(GeometryOps).GetMethod("MapChannelVertexBuffer").GetParameters()[0].Name;
			Assert.AreEqual("Parameter 0 (" + name + ") of operator MapChannelVertexBuffer cannot be null.", e.Message);
		}

		[Test]
		public void CombinedMeshKeepsTheEdgesOfAMeshWithoutVisibleEdgesShown()
		{
			var combined = ViperMaxTriMeshOps.CombineMeshes(ViperMaxTriMeshOps.CreateBox(1f, 1f, 1f), MeshBuilder.Icosahedron(1f));
			// The box counts as 6 polygons and the icosahedron as 20 triangles, so 26 distinct
			// polygon ids are expected.
			Assert.AreEqual(6 + 20, GeometryOps.Mesh_Face_Polygon_Ids(combined).Distinct().Count());
		}

		[Test]
		public void SetPixelLeavesItsInputAsItWas()
		{
			var black = MapOps.CreateBitmap(1, 1);
			MapOps.SetPixel(black, 0, 0, Vector3.One);
			// The original one-pixel bitmap must still read black after SetPixel.
			Assert.AreEqual(Vector3.Zero, MapOps.GetPixel(black, 0, 0));
		}

		[Test]
		public void GridVerticesOnlyAtTheLeafDepthAndOnlyForAnOpenFile()
		{
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".vdb");
			var positions = ImmutableArray.Create(Vector3.Zero, Vector3.One);
			// Writing a grid before the file has been created reports false.
			Assert.IsFalse(OpenVDBOps.PutFloatArrayAsGrid(path, "grid", Matrix.Identity, positions, ImmutableArray.Create(1f, 2f), 0f));
			OpenVDBOps.CreateNewOpenVDBFile(path);
			OpenVDBOps.PutFloatArrayAsGrid(path, "grid", Matrix.Identity, positions, ImmutableArray.Create(1f, 2f), 0f);
			OpenVDBOps.WriteOpenVDBFile(path);
			// Both positions come back when the last two arguments span depth 3, the leaf depth
			// the test name refers to; a span of 0 to 2 returns nothing.
			Assert.AreEqual(2, OpenVDBOps.GetGridVertices(path, "grid", 3, 3).Count);
			Assert.AreEqual(0, OpenVDBOps.GetGridVertices(path, "grid", 0, 2).Count);
			File.Delete(path);
		}

		[Test]
		public void HigherCompoundVersionWinsOverTheSystemFolder()
		{
			var system = Path.Combine(CompoundsDirectory, "PlusOne" + ViperFileExtensions.Instance.CompoundFileExt);
			var user = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ViperFileExtensions.Instance.CompoundFileExt);
			// The user copy differs only in its version, raised from 1 to 2; this relies on the
			// system file containing version="1".
			File.WriteAllText(user, File.ReadAllText(system).Replace("version=\"1\"", "version=\"2\""));
			var log = new StringBuilder();
			var files = new Dictionary<string, List<GraphXML>> { { "PlusOne", new List<GraphXML> { new GraphXML(system), new GraphXML(user) } } };
			Assert.AreEqual(user, Main.FindHighestCompoundVersions(log, files)["PlusOne"].fileName);
			// The system file that was passed over must be named in the log.
			StringAssert.Contains(system, log.ToString());
			File.Delete(user);
		}
	}
}
