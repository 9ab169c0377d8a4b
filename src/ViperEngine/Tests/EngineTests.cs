/*
 * Engine tests that build small node graphs with the Node, Compound and Fxn helpers, compile them
 * and compare the results. They check type errors, lazy inputs, evaluating each node once, generic
 * compounds typed at each use, a separate cache per compound instance, the order compounds load
 * in, and reading constants back from their text.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using ViperEngine.Util;

namespace ViperEngine.Tests
{
	[TestFixture]
	public class EngineTests : ViperTestFramework
	{
		[SetUp]
		public void SetUp()
		{
			// Runs before every test and loads the compounds, so names such as Add, At, Range and
			// Array2 resolve.
			Viper3dsMaxBridge.Main.RegisterOperatorsWithViper(true);
		}

		[Test]
		public void TypeErrorsAreReported()
		{
			// Both adding an int to a string and leaving an input missing fail at compile time.
			Assert.Throws<InvalidOperationException>(() => CompileNode(Node("Add", 1, "one")));
			Assert.Throws<InvalidOperationException>(() => CompileNode(Node("Add", 1)));
		}

		[Test]
		public void IfAndAndAlsoRunOnlyTheSideTheyNeed()
		{
			// Index 5 into a Range of 1 is out of bounds, so this node would throw if it were ever
			// evaluated. The tests pass only because AndAlso's second input and If's third input
			// are left unevaluated.
			var outOfRange = Node("At", Node("Range", 1), 5);
			TestNode(Node("AndAlso", false, Node("Equal", outOfRange, 0)), false);
			TestNode(Node("If", true, 1, outOfRange), 1);
		}

		[Test]
		public void EachNodeRunsOncePerCall()
		{
			var random = Node("RandomFloat");
			// One node feeds both inputs; since it is evaluated once, the two random values are
			// equal.
			TestNode(Node("Equal", random, random), true);
		}

		[Test]
		public void GenericCompoundIsTypedAtEachUse()
		{
			var twice = Compound("Twice", Node("Add", Node("Input: any"), Node("Input: any")));
			var onInts = twice.Instance();
			onInts.Inputs[0] = Node("Pass-through: Int32", 3);
			onInts.Inputs[1] = Node("Pass-through: Int32", 4);
			var onVectors = twice.Instance();
			onVectors.Inputs[0] = Node("Vector3", 1f, 2f, 3f);
			onVectors.Inputs[1] = Node("Vector3", 1f, 1f, 1f);
			// One compound adds 3 + 4 to give 7, and adds (1,2,3) + (1,1,1), whose X is 2.
			TestNode(Node("Array2", Node("Equal", onInts, 7), Node("Equal", Node("X", onVectors), 2f)), new[] { true, true });
		}

		[Test]
		public void EachUseOfACompoundKeepsItsOwnCache()
		{
			var timesTen = Compound("CachedTimesTen", Node("CachedValue", Node("CreateStaticCache", Fxn("Multiply", Node("Input: Int32"), 10)), 0));
			var first = timesTen.Instance();
			first.Inputs[0] = Node("Pass-through: Int32", 1);
			var second = timesTen.Instance();
			second.Inputs[0] = Node("Pass-through: Int32", 2);
			// Inputs 1 and 2 give 10 and 20; if the two instances shared a cache, both would give
			// 10.
			TestNode(Node("Array2", first, second), new[] { 10, 20 });
		}

		[Test]
		public void CompoundsLoadAfterTheCompoundsTheyUse()
		{
			var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(directory);
			var helper = Compound("Helper", Node("Add", Node("Input: Int32"), 100));
			var user = helper.Instance();
			user.Inputs[0] = Node("Input: Int32");
			GraphXML.Save(Compound("AUsesHelper", user).Graph, Path.Combine(directory, "AUsesHelper" + ViperFileExtensions.Instance.CompoundFileExt));
			GraphXML.Save(helper.Graph, Path.Combine(directory, "Helper" + ViperFileExtensions.Instance.CompoundFileExt));
			try
			{
				// Sorted by file name, AUsesHelper comes before Helper, so the loader itself must
				// register Helper first. The result is then 5 + 100 = 105.
				ViperCompound.LoadAndRegisterCompounds(Directory.GetFiles(directory).OrderBy(file => file).Select(file => new GraphXML(file)), true);
				TestNode(Node("AUsesHelper", 5), 105);
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}

		[Test]
		public void ConstantsReadBackTheirText()
		{
			foreach (var value in new object[] { 2f, -3, 0.25f, true, "5", new Vector3(1, 0.5f, -2) })
				Assert.AreEqual(value, ViperConstant.Parse(new ViperConstant(value).ToText()).Value);
		}
	}
}
