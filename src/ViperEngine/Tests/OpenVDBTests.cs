/*
 * Round-trips an OpenVDB file through graph operators. It creates a .vdb file in the temp
 * directory, stores 1000 random floats at 1000 random points as grid "gridFloat", writes the file,
 * and reads its vertices and grid names back.
 */
using System.IO;
using ViperEngine;
using ViperEngine.Util;
using NUnit.Framework;

namespace ViperEngine.Tests
{
	[TestFixture]
	public class OpenVDBTests : ViperTestFramework
	{
		public static string ViperBaseDirectory
		{
			get { return Path.Combine(AssemblyDirectory, "MaxCreationGraph"); }
		}


		public static string CompoundsDirectory
		{
			get { return Path.Combine(ViperBaseDirectory, "Compounds"); }
		}



		[SetUp]
		public void SetUp()
		{
			Viper3dsMaxBridge.Main.RegisterOperatorsWithViper(false);
			ViperCompound.LoadAndRegisterCompounds(CompoundsDirectory, false);
		}

		[Test]
		public void TestOpenVDBWriteAndRead()
		{
			// Test a simple openVDB where we will populate a new openVDB file, write it, and read from it.

			string tempFile = Path.GetRandomFileName();
			tempFile = Path.ChangeExtension(tempFile, ".vdb");
			// Random name plus the .vdb extension, placed under the system temp path.
			tempFile = Path.Combine(Path.GetTempPath(), tempFile);

			try
			{
				ViperNode randFloats = Node("ArrayOfFunction", Fxn("RandomFloat"), 1000);
				ViperNode randVector3 = Node("ArrayOfFunction",
					Fxn("Vector3", Node("RandomFloat"), Node("RandomFloat"), Node("RandomFloat")), 1000);

				ViperNode newFile = Node("CreateNewOpenVDBFile", tempFile);

				ViperNode addFloatGrid = Node("PutFloatArrayAsGrid", tempFile, "gridFloat", Node("ScaleMatrix", 0.001f), randVector3,
					randFloats, 0f);

				ViperNode okFile = Node("WriteOpenVDBFile", tempFile);

				ViperNode test = Node("AndAlso",
					Node("AndAlso", newFile, addFloatGrid), okFile);

				TestNode(test, true);


				ViperNode vertices = Node("GetGridVertices", tempFile, "gridFloat", 3, 7);
				// 1000 points indexed from 0 give a last index of 999.
				TestNode(Node("LastIndex", vertices), 999);

				ViperNode gridNames = Node("GetGridNames", tempFile);
				// Last index 0 means exactly one grid name.
				TestNode(Node("LastIndex", gridNames), 0);




				ViperNode test2 = Node("AndAlso",
					Node("AndAlso",
						Node("AndAlso", newFile, addFloatGrid), addFloatGrid), okFile);

				TestNode(test2, true);
				// Still one grid even though the chain uses addFloatGrid twice.
				TestNode(Node("LastIndex", gridNames), 0);
			}
			finally
			{
				// Deletes the file even when a check throws.
				File.Delete(tempFile);
			}
		}

	}
}
