/*
 * An NUnit fixture that checks the node-graph engine from several sides. It loads every tool and
 * compound file from disk and checks the operator registry: unique keys, keys matching
 * identifiers, generated parameter and input ops, and display names against the operator XML. Most
 * tests build small graphs with the Node and Fxn helpers and hand each graph to TestNode with an
 * expected value or a predicate. Other tests compile a compound into a delegate and invoke it with
 * an InstanceState as the first argument, or call mesh and bitmap operators directly. The mesh
 * tests first fill meshes with known selection, channel and per-vertex data, then check that each
 * operator carries that data through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using Autodesk.Max.MaxPlus;
using Autodesk.Sequences;
using Autodesk.Geometry3D;
using ViperEngine;
using ViperEngine.Util;
using ViperEngine.Tests;
using ViperEngine.ViperPrimitiveOps;
using ViperEngine.ViperServices;
using ViperMaxOperators;
using ViperMaxOperators.BulletPhysicsOps;
using Autodesk.ViperGeometry3D;
using Assert = NUnit.Framework.Assert;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using Rectangle = Autodesk.Geometry3D.Rectangle;
using static ViperMaxOperators.GeometryOps;
using static ViperEngine.Util.ViperTestFramework;
using static Autodesk.ViperGeometry3D.ViperGeometryOps.RandomOps;

namespace Viper3dsMaxBridge.Tests {

    /// <summary>
    /// Graph Tests
    /// </summary>
    [TestFixture]
    public class CompoundTests : TestFramework {

        /// <summary>
        /// Runs once before all tests in the fixture, so whatever TestSetup prepares is shared by
        /// every test rather than rebuilt for each one.
        /// </summary>
        [TestFixtureSetUp]
        public void SetUp() {
            TestSetup();
        }

        // Log all Operators tested.
        [TestFixtureTearDown]
        public void FixtureTearDown() {
            // Runs once after all tests and writes the record of exercised operators to standard
            // output, so the log covers the whole fixture run.
            ViperTestFramework.LogTestedOperators(Console.Out);
        }

        [Test]
        public void TestToolsCanLoadAndAreValid() {
            // The base directory is required, but the tools directory below is optional.
            Assert.IsTrue(Directory.Exists(ViperBaseDirectory));

            // A missing tools directory is not a failure: the test returns and passes. A missing
            // base directory has already failed the assert above.
            if (!Directory.Exists(ToolsDirectory)) {
                return;
            }

            // Failures are collected instead of thrown, so every broken file is reported in one
            // run. The single assert at the end fails once if any file failed; for example, three
            // files with one bad one log one line and give one failure.
            bool errorsFound = false;
            foreach (var file in Directory.GetFiles(
                    ToolsDirectory,
                    ViperFileExtensions.Instance.ToolFilesFilter,
                    SearchOption.AllDirectories)) {
                try {
                    CompileAndValidateAsset(file);
                }
                catch (Exception exc) {
                    Console.WriteLine("Sample graph failed to load {0}: {1}", file, exc.Message);
                    errorsFound = true;
                }
            }
            Assert.That(!errorsFound, "One or more sample graphs failed to load");
        }

        [Test]
        public void TestUniquenessOfSystemCompounds() {

            Assert.IsTrue(Directory.Exists(ViperBaseDirectory));
            Assert.IsTrue(Directory.Exists(CompoundsDirectory));

            var errorsFound = false;
            var duplicateGUIDsFound = false;

            // Holds each ContentId seen so far. HashSet.Add returns false for a repeat, and that
            // makes the Assert.IsTrue below throw.
            var contentIds = new HashSet<Guid>();

            foreach (var file in Directory.GetFiles(
                        CompoundsDirectory,
                        ViperFileExtensions.Instance.CompoundFilesFilter,
                        SearchOption.AllDirectories)) {
                // Reset to null on each pass so that a file which fails to load is never checked
                // with the graph of the previous file.
                ProceduralAsset graph = null;
                try {
                    graph = new ProceduralAsset(file);
                }
                catch (Exception exc) {
                    Console.WriteLine("Failed to load {0}: {1}", file, exc.Message);
                    errorsFound = true;
                }
                if (graph != null) {   // Don't check UUID if it failed to load
                    try {
                        // A repeat throws the assertion exception. The general catch below catches
                        // it, logs it against the second file and sets a flag, so the scan
                        // continues. The first file with that id stays the one held in the set.
                        Assert.IsTrue(contentIds.Add(graph.Graph.ContentId));
                    }
                    catch (Exception) {
                        Console.WriteLine("UUID {0} from graph {1} is duplicated", graph.Graph.ContentId, graph.FileName);
                        duplicateGUIDsFound = true;
                    }
                }
            }
            Assert.That(!errorsFound, "One or more graphs failed to load");
            Assert.That(!duplicateGUIDsFound, "Found one or more graphs with duplicate UUIDs");
        }

        /// <summary>
        /// Test out of range access.
        /// </summary>
        [Test]
        [Ignore("Disabled, this test forces an exception for debugging purposes.")]
        public void ForceOutOfBoundsTest() {
            // Asks for index 10 of a five-element range, so evaluation is expected to fail before
            // the expected value 0 matters.
            TestNode(
                Node("At", Node("Range", 5), 10),
                0);
        }

        [Test]
        public void TestVectorArithmetic() {
            // Every operator here works per component. For example, (1,2,3)*(2,3,4) gives (2,6,12)
            // and (9,10,4)/(3,5,2) gives (3,2,2).
            TestNode(
                Node("Add", Node("Vector3", 0f, 1f, 0f), Node("Vector3", 1f, 0f, 0f)),
                new Vector3(1, 1, 0));

            TestNode(
                Node("Subtract", Node("Vector3", 9f, 9f, 9f), Node("Vector3", 1f, 2f, 3f)),
                new Vector3(8, 7, 6));

            TestNode(
                Node("Multiply", Node("Vector3", 1f, 2f, 3f), Node("Vector3", 2f, 3f, 4f)),
                new Vector3(2, 6, 12));

            TestNode(
                Node("Divide", Node("Vector3", 9f, 10f, 4f), Node("Vector3", 3f, 5f, 2f)),
                new Vector3(3, 2, 2));
        }

        [Test]
        public void TestMathOperatorsAndCompounds() {

            // Node Value Equality Tests
            TestNode(Node("Add", 4, 3), 7);
            // Integer inputs give integer results: 4 % 3 is 1 and 4 / 3 truncates to 1.
            TestNode(Node("Modulo", 4, 3), 1);
            TestNode(Node("Divide", 4, 3), 1);
            TestNode(Node("Subtract", 4, 3), 1);
            TestNode(Node("PlusOne", 7), 8);
            TestNode(Node("MinusOne", 7), 6);
            TestNode(Node("MultiplyByTwo", 7), 14);
            TestNode(Node("MultiplyByThree", 7), 21);

            // Test return value selection on comparison operators
            TestNode(Node("Greater", 3, 4), 4);
            // Greater and Lesser return one of their inputs, not a boolean. On the tie (4,4) the
            // shared value 4 comes back.
            TestNode(Node("Greater", 4, 3), 4);
            TestNode(Node("Greater", 4, 4), 4);
            TestNode(Node("Lesser", 3, 4), 3);
            TestNode(Node("Lesser", 4, 3), 3);
            TestNode(Node("Lesser", 4, 4), 4);

            // The strict comparisons are false on the tie (4,4), while the OrEqual variants below
            // are true on it. Each operator is pinned by three cases: both orderings and the tie.
            TestNode(Node("GreaterThan", 3, 4), false);
            TestNode(Node("GreaterThan", 4, 3), true);
            TestNode(Node("GreaterThan", 4, 4), false);
            TestNode(Node("LessThan", 3, 4), true);
            TestNode(Node("LessThan", 4, 3), false);
            TestNode(Node("LessThan", 4, 4), false);

            TestNode(Node("GreaterThanOrEqual", 3, 4), false);
            TestNode(Node("GreaterThanOrEqual", 4, 3), true);
            TestNode(Node("GreaterThanOrEqual", 4, 4), true);
            TestNode(Node("LessThanOrEqual", 3, 4), true);
            TestNode(Node("LessThanOrEqual", 4, 3), false);
            TestNode(Node("LessThanOrEqual", 4, 4), true);

            TestNode(Node("Equal", 3, 4), false);
            TestNode(Node("Equal", 4, 3), false);
            TestNode(Node("Equal", 4, 4), true);

            // Compare gives a three-way sign: -1 when the first argument is smaller, 1 when it is
            // larger, 0 when they are equal.
            TestNode(Node("Compare", 3, 4), -1);
            TestNode(Node("Compare", 4, 3), 1);
            TestNode(Node("Compare", 4, 4), 0);

        }

        [Test]
        public void TestGenericTypeInference() {
            // Test generic input/output type inference
            var comparisonFxn = Fxn("Lesser");
            // Wraps the bare function's node in a graph so the type transformations can run.
            // ParameterTypesAugmentedOperator is read only after ProcessGraphTransformations has
            // run.
            var graph = new ViperGraph(comparisonFxn.Node);
            graph.ProcessGraphTransformations();

            var argTypes = graph.RootNode.ParameterTypesAugmentedOperator;
            // Lesser is generic, so both of its inputs must resolve to one type. Matching Name
            // values show they were unified.
            Assert.AreEqual(argTypes[0].Name, argTypes[1].Name);

            // Test type inference from generic operator via uniform access operator
            var rng = Node("Range", 5);
            // Uses Lesser as the accumulator of Aggregate over Range(5), so its generic types must
            // be inferred through Aggregate. The test passes if Compile does not throw.
            var agg = Node("Aggregate", rng, 0, comparisonFxn);
            var compound = new ViperCompound("test", agg);
            var func = compound.Compile();
        }

        /// <summary>
        /// Returns cnt pseudo-random ints in [0, max). The fixed seed 123 makes the sequence the
        /// same on every call and every run. A cnt of 0 gives an empty array, and max 0 gives all
        /// zeros.
        /// </summary>
        public static int[] RandomInts(int cnt, int max) {
            var rnd = new Random(123);
            var xs = new int[cnt];
            for (var i = 0; i < cnt; i++)
                xs[i] = rnd.Next(max);
            return xs;
        }

        /// <summary>
        /// Sorts a copy, so the caller's array is left untouched. It then keeps each element that
        /// is at index 0 or differs from its predecessor, which gives the distinct values in
        /// ascending order. Example: [8,5,1,5] sorts to [1,5,5,8] and yields [1,5,8]. An empty
        /// input gives an empty array.
        /// </summary>
        public static int[] RemoveDuplicates(int[] xs) {
            var tmp = new int[xs.Length];
            xs.CopyTo(tmp, 0);
            Array.Sort(tmp);
            return tmp.Where((x, i) => i == 0 || x != tmp[i - 1]).ToArray();
        }

        /// <summary>
        /// Test performance of sorting values relative to indices
        /// </summary>
        [Test]
        public void TestOperatorPerformance() {

            // C# TEST: 4000
            var cnt = 4000;

            // SortedIndices over Range(4000) is compiled as a named compound. The range is already
            // ascending, so its expected result is the identity 0..3999.
            var rng = Node("Range", cnt);
            var compound = Compound("TestSortByIndex", Node("SortedIndices", rng));
            var compiledMethod = SaveAndCompileCompound(compound);

            var values = Enumerable.ToArray(Enumerable.Range(0, cnt));
            var indices = Enumerable.ToArray(Enumerable.Range(0, cnt));

            // CompareFunction receives a C# baseline, the compiled compound and an array comparer;
            // the assert passes only if it returns true. Array.Sort(indices, values) sorts the key
            // array and reorders values to match, so on the sorted input 0..3999 it returns
            // 0..3999 unchanged.
            Assert.IsTrue(Performance.CompareFunction("Sorting indices ",
                () => {
                    Array.Sort(indices, values);
                    return indices;
                },
                () => {
                    // The compiled delegate takes an InstanceState as its only argument. Each
                    // invocation builds a new one, so no cached state carries over between calls.
                    object[] args = { new InstanceState() };
                    return (IArray<int>)compiledMethod.DynamicInvoke(args);
                },
                ImmutableArray.CompareIArray));

            {
                var cnt2 = 3000;
                var maxIndex = 100;
                // Maps Range(3000) through Modulo with the first argument left open (null) and 100
                // bound as the divisor. This gives the values 0..99, each repeated 30 times.
                var rng2 = Node("Map",
                                Node("Range", cnt2),
                                Fxn("Modulo", null, maxIndex));
                var cmpnd2 = Compound("TestRemoveDups", Node("RemoveDuplicates", rng2));

                var compiledMethod2 = SaveAndCompileCompound(cmpnd2);

                // The C# expectation is computed once, before the comparison, with the local
                // RemoveDuplicates helper. The baseline lambda then just returns that array.
                var results = RemoveDuplicates(Enumerable.ToArray(Enumerable.Select(Enumerable.Range(0, cnt2), x => x % maxIndex)));

                Assert.IsTrue(Performance.CompareFunction("Remove duplicates",
                                                          () => results,
                                                          () => {
                                                              object[] args = { new InstanceState() };
                                                              return (IArray<int>)compiledMethod2.DynamicInvoke(args);
                                                          },
                                                          ImmutableArray.CompareIArray));
                // 3000 values taken modulo 100 produce exactly the 100 distinct values 0..99, so
                // the deduplicated length must equal maxIndex.
                Assert.IsTrue(results.Length == maxIndex);
            }
        }

        public void TestGeometryGraph(ViperNode node) {
            // Geometry operators are only checked for producing a non-null TriMesh. The shape of
            // the mesh is not compared.
            TestNode<TriMesh>(node,
                              mesh => mesh != null);
        }

        [Test]
        public void TestGeometry() {
            // Each graph starts from a radius-10 icosahedron. Spherify runs with 10, -10 and 5, so
            // negative and smaller amounts must also yield a mesh.
            TestGeometryGraph(Node("Twist",
                                     Node("Icosahedron", 10f),
                                     Node("Vector3", 0f, 0f, 1f),
                                     Node("Pi")));
            TestGeometryGraph(Node("Spherify",
                                Node("Icosahedron", 10f),
                                10f));
            TestGeometryGraph(Node("Spherify",
                                     Node("Icosahedron", 10f),
                                     -10f));
            TestGeometryGraph(Node("Spherify",
                                     Node("Icosahedron", 10f),
                                     5f));
            TestGeometryGraph(Node("PushMeshVertices",
                                     Node("Icosahedron", 10f),
                                     5f));
            TestGeometryGraph(Node("PushRandom",
                                     Node("Icosahedron", 10f),
                                     5f));
            TestGeometryGraph(Node("DetachFaces",
                                     Node("Icosahedron", 10f)));
            TestGeometryGraph(Node("WeightedRelax",
                                     Node("Icosahedron", 10f),
                                     3f));
        }   // TestGeometry()

        [Test]
        public void TestArrayOperatorsAndCompounds() {
            // Checks ImmutableArray.Aggregate directly before the graph versions. On the reversed
            // range [4,3,2,1,0] with seed 0, the min accumulator stays at 0 and the max
            // accumulator ends at 4.
            Assert.AreEqual(0, 
                            ImmutableArray.Aggregate(ImmutableArray.Reverse(ImmutableArray.Range(5)), 
                                                     0, 
                                                     (a, b) => a < b ? a : b
                                                     ));
            Assert.AreEqual(4, 
                            ImmutableArray.Aggregate(ImmutableArray.Reverse(ImmutableArray.Range(5)), 0, (a, b) => a > b ? a : b));

            // Aggregate with Add folds from the seed 0: 0+0+1+2+3+4 = 10.
            TestNode(Node("Aggregate", 
                          Node("Range", 5), 
                          0,
                          Fxn("Add")),
                     10);
            // The seed 0 takes part in the fold. With Lesser, the seed is already the minimum.
            // With Greater, the fold reaches 4 whatever the input order.
            TestNode(Node("Aggregate", Node("Range", 5), 0, Fxn("Lesser")), 0);
            TestNode(Node("Aggregate", Node("Range", 5), 0, Fxn("Greater")), 4);
            TestNode(Node("Aggregate", Node("Reverse", Node("Range", 5)), 0, Fxn("Greater")), 4);
            // Append adds 5 after the last element of Range(5), giving 0..5.
            TestNode(Node("Append", Node("Range", 5), 5), Enumerable.Range(0, 6));

            TestNode(Node("Array2", 0, 1), Enumerable.Range(0, 2));
            TestNode(Node("Array3", 0, 1, 2), Enumerable.Range(0, 3));
            TestNode(Node("Array4", 0, 1, 2, 3), Enumerable.Range(0, 4));
            TestNode(Node("ArrayOf", 3, 5), Enumerable.Repeat(3, 5));
            // ArrayOfFunction calls the zero-argument function Zero once per slot, giving five
            // zeros.
            TestNode(Node("ArrayOfFunction", Fxn("Zero"), 5), Enumerable.Repeat(0, 5));
            TestNode(Node("At", Node("Range", 5), 4), 4);
            // ChooseMaximums and ChooseMinimums pair elements by position. [0,1,2,3,4] against
            // [4,3,2,1,0] gives maxima [4,3,2,3,4] and minima [0,1,2,1,0].
            TestNode(Node("ChooseMaximums", Node("Range", 5), Node("Reverse", Node("Range", 5))), new[] { 4, 3, 2, 3, 4 });
            TestNode(Node("ChooseMinimums", Node("Range", 5), Node("Reverse", Node("Range", 5))), new[] { 0, 1, 2, 1, 0 });
            TestNode(Node("Combine", Node("Range", 5), Node("Range", 5), Fxn("Add")), new[] { 0, 2, 4, 6, 8 });
            TestNode(Node("Concatenate", Node("Range", 3), Node("Range", 2)), new[] { 0, 1, 2, 0, 1 });
            TestNode(Node("Count", Node("Range", 3)), 3);
            TestNode(Node("DropLast", Node("Range", 5)), Enumerable.Range(0, 4));
            TestNode(Node("Filter", Node("Range", 10), Fxn("Even")), new[] { 0, 2, 4, 6, 8 });
            TestNode(Node("First", Node("Range", 5)), 0);
            // FlatMap with ArrayOf(x, 2) turns each x into [x,x] and joins the results. Flatten
            // over Map on the next line must give the same [0,0,1,1,2,2].
            TestNode(Node("FlatMap", Node("Range", 3), Fxn("ArrayOf", null, 2)), new[] { 0, 0, 1, 1, 2, 2 });
            TestNode(Node("Flatten", Node("Map", Node("Range", 3), Fxn("ArrayOf", null, 2))), new[] { 0, 0, 1, 1, 2, 2 });
            // Generate starts at 0 and keeps applying PlusOne while LessThan(x, 5) holds, so it
            // yields 0..4. GenerateN instead stops after exactly 5 elements.
            TestNode(Node("Generate", 0, Fxn("LessThan", null, 5), Fxn("PlusOne")), Enumerable.Range(0, 5));
            TestNode(Node("GenerateN", 0, 5, Fxn("PlusOne")), Enumerable.Range(0, 5));
            TestNode(Node("IndexOfMinimum", Node("Range", 5)), 0);
            // On the reversed range [4,3,2,1,0] the minimum 0 sits at index 4, and below the
            // maximum 4 sits at index 0.
            TestNode(Node("IndexOfMinimum", Node("Reverse", Node("Range", 5))), 4);
            TestNode(Node("IndexOfMaximum", Node("Range", 5)), 4);
            TestNode(Node("IndexOfMaximum", Node("Reverse", Node("Range", 5))), 0);
            TestNode(Node("Indices", Node("ArrayOf", 0, 5)), Enumerable.Range(0, 5));
            // Insert places 9 at index 1 and shifts the rest right. SetValue below replaces index
            // 1 instead, so the length stays 3.
            TestNode(Node("Insert", Node("Range", 3), 9, 1), new[] { 0, 9, 1, 2 });
            TestNode(Node("Last", Node("Range", 5)), 4);
            TestNode(Node("Map", Node("Range", 5), Fxn("MultiplyByTwo")), new[] { 0, 2, 4, 6, 8 });
            // MapWithIndexes passes each element and its index to Add, so [3,3,3] becomes [3+0,
            // 3+1, 3+2].
            TestNode(Node("MapWithIndexes", Node("ArrayOf", 3, 3), Fxn("Add")), new[] { 3, 4, 5 });
            TestNode(Node("MaximumElement", Node("Range", 5)), 4);
            TestNode(Node("MinimumElement", Node("Range", 5)), 0);
            TestNode(Node("MaximumElement", Node("Reverse", Node("Range", 5))), 4);
            TestNode(Node("MinimumElement", Node("Reverse", Node("Range", 5))), 0);
            // MinAndMaxElement returns a two-element array: the minimum first, then the maximum.
            TestNode(Node("MinAndMaxElement", Node("Range", 5)), new[] { 0, 4 });
            TestNode(Node("ParallelCombine", Node("Range", 5), Node("Range", 5), Fxn("Add")), new[] { 0, 2, 4, 6, 8 });
            TestNode(Node("ParallelMap", Node("Range", 5), Fxn("MultiplyByTwo")), new[] { 0, 2, 4, 6, 8 });
            TestNode(Node("Prepend", Node("Range", 3), 9), new[] { 9, 0, 1, 2 });
            TestNode(Node("Range", 5), Enumerable.Range(0, 5));
            // RemoveDuplicates returns ascending values for both ints and floats: [8,5,1,5] gives
            // [1,5,8], and [2.4,0.2,2.4,0.2] gives [0.2,2.4].
            TestNode(Node("RemoveDuplicates", Node("Array4", 8, 5, 1, 5)), new[] { 1, 5, 8 });
            TestNode(Node("RemoveDuplicates", Node("Array4", 2.4f, 0.2f, 2.4f, 0.2f)), new[] { 0.2f, 2.4f });
            // SelectByIndex reads the reversed range at indices 0..4, so the result is the
            // reversed range itself.
            TestNode(Node("SelectByIndex", Node("Reverse", Node("Range", 5)), Node("Range", 5)), Enumerable.Reverse(Enumerable.Range(0, 5)));
            TestNode(Node("SetValue", Node("Range", 3), 1, 9), new[] { 0, 9, 2 });
            TestNode(Node("Skip", Node("Range", 5), 2), Enumerable.Range(2, 3));
            TestNode(Node("SkipOne", Node("Range", 5)), Enumerable.Range(1, 4));
            // Slice takes a start and a count: start 1 with count 3 gives [1,2,3]. Stride below
            // takes start 0 and step 2 over Range(10), giving the even numbers.
            TestNode(Node("Slice", Node("Range", 5), 1, 3), Enumerable.Range(1, 3));
            // Slices of length 2, flattened again, must rebuild [0,1,2,3], so slicing neither
            // drops nor reorders elements.
            TestNode(Node("Flatten", Node("Slices", Node("Range", 4), 2)), new[] { 0, 1, 2, 3 });
            // SameAsPreviousElement takes the index first. Index 0 has no predecessor and is
            // false; index 1 compares 1 with 1 and is true; index 2 compares 2 with 1 and is
            // false.
            TestNode(Node("SameAsPreviousElement", 0, Node("Array3", 1, 1, 2)), false);
            TestNode(Node("SameAsPreviousElement", 1, Node("Array3", 1, 1, 2)), true);
            TestNode(Node("SameAsPreviousElement", 2, Node("Array3", 1, 1, 2)), false);
            TestNode(Node("Sort", Node("Range", 5)), Enumerable.Range(0, 5));
            TestNode(Node("Sort", Node("Reverse", Node("Range", 5))), Enumerable.Range(0, 5));
            // SortedIndices lists positions in ascending order of value: 3.1 at 0, 3.3 at 2, 3.4
            // at 1, giving [0,2,1].
            TestNode(Node("SortedIndices", Node("Array3", 3.1f, 3.4f, 3.3f)), new int[] { 0, 2, 1 });
            TestNode(Node("Stride", Node("Range", 10), 0, 2), new[] { 0, 2, 4, 6, 8 });
            TestNode(Node("Sum", Node("Range", 5)), 10);
            TestNode(Node("Take", Node("Range", 5), 3), new[] { 0, 1, 2 });
            TestNode(Node("Unit", 1), new [] { 1 });
            // ZipWithIndices pairs each element with its index. Taking PairItem2 of each pair
            // gives back 0..4, which also pins the index as the pair's second item.
            TestNode(Node("Map", Node("ZipWithIndices", Node("ArrayOf", 3, 5)), Fxn("PairItem2")), Enumerable.Range(0, 5));
        }   // TestArrayOperatorsAndCompounds()

        /// <summary>
        /// Test expected results of array ops that only deal with empty arrays.
        /// </summary>
        [Test]
        public void TestEmptyArrayOperators() {
            // Each typed empty-array operator must give a count of 0, for value types and
            // reference types alike.
            TestNode(Node("Count", Node("Int32EmptyArray")), 0);
            TestNode(Node("Count", Node("BitmapEmptyArray")), 0);
            TestNode(Node("Count", Node("INodeEmptyArray")), 0);
            TestNode(Node("Count", Node("Vector3EmptyArray")), 0);
            TestNode(Node("Count", Node("TriMeshEmptyArray")), 0);
            TestNode(Node("Count", Node("LineEmptyArray")), 0);
            TestNode(Node("Count", Node("RayEmptyArray")), 0);
            TestNode(Node("Count", Node("PlaneEmptyArray")), 0);
            TestNode(Node("Count", Node("BoundingBoxEmptyArray")), 0);
            TestNode(Node("Count", Node("BoundingSphereEmptyArray")), 0);
            TestNode(Node("Count", Node("BoundingFrustumEmptyArray")), 0);
            TestNode(Node("Count", Node("QuaternionEmptyArray")), 0);
            TestNode(Node("Count", Node("MatrixEmptyArray")), 0);
            TestNode(Node("Count", Node("RandomEmptyArray")), 0);
            TestNode(Node("Count", Node("Face3EmptyArray")), 0);
            TestNode(Node("Count", Node("Face4EmptyArray")), 0);
            TestNode(Node("Count", Node("QuadMeshEmptyArray")), 0);
            TestNode(Node("Count", Node("MapChannelEmptyArray")), 0);
            TestNode(Node("Count", Node("RectangleEmptyArray")), 0);
            TestNode(Node("Count", Node("EdgeEmptyArray")), 0);
            TestNode(Node("Count", Node("RayTraceIntersectionEmptyArray")), 0);
            TestNode(Node("Count", Node("RayTraceSceneEmptyArray")), 0);

            // SingleEmptyArray checks FAppend
            TestNode(Node("At", Node("Append", Node("SingleEmptyArray"), 999.9f), 0), 999.9f);
        }
        /// <summary>
        /// Test operator name uniqueness.
        /// </summary>
        [Test]
        public void OperatorUniqunessTest() {
            // Groups the registry keys by value, drops the first member of each group and keeps
            // the rest, so only keys seen more than once remain; Distinct then lists each of them
            // once. Example: keys [a,b,a,a] give groups a:[a,a,a] and b:[b], leaving [a].
            List<string> multipleRegisrationKeys = ViperContext.GlobalContext.GetAllOps().Keys.ToList()
                .GroupBy(op => op).SelectMany(grp => grp.Skip(1)).Distinct().ToList();
            // Failure is raised as a plain exception that lists every repeated key, joined with
            // commas.
            if (multipleRegisrationKeys.Any()) {
                throw new Exception("Multiple Operator Registrations for: " +
                    string.Join(", ", multipleRegisrationKeys));
            }
        }

        /// <summary>
        /// Test operator names match registration key.
        /// </summary>
        [Test]
        public void OperatorNameTest() {
            var mismatchedNames = new List<KeyValuePair<string, ViperOp>>();
            // Compares each registry key with the Identifier of the op stored under it. Every
            // mismatch is kept, so the message lists them all as key:identifier pairs.
            foreach (var op in ViperContext.GlobalContext.GetAllOps()) {
                if (op.Key != op.Value.Identifier) {
                    mismatchedNames.Add(op);
                }
            }
            if (mismatchedNames.Any()) {
                throw new Exception("Operators registered Name differs from operator name: " +
                                    string.Join(", ", mismatchedNames.Select(
                                        op => op.Key + ":" + op.Value.Identifier)));
            }
        }

        /// <summary>
        /// Test that only one cache is generated on branch.
        /// </summary>
        [Test]
        public void TestCompilerIfBranching() {
            // The cache holds At(Map(Range(2), MultiplyByTwo), 0), which is element 0 of [0,2], so
            // each read through CachedValue must give 0.
            var cache = Node("CreateStaticCache", Fxn("At", Node("Map", Node("Range", 2), Fxn("MultiplyByTwo")), 0));
            var update = Node("ForceUpdateCache", cache);
            // Both branches of If refer to the same cache node, one directly and one through
            // ForceUpdateCache. The condition comes from a Boolean parameter named condition.
            var @if = Node("If", Param("Boolean", "condition"), cache, update);
            var cacheVal = Node("CachedValue", @if, 0);
            // The compiled delegate takes the InstanceState first and the condition second,
            // matching the argument arrays built below.
            Delegate compoundDelegate = CompileNode(cacheVal);
            var inst = new InstanceState();

            // The same InstanceState serves the false call and the true call. The buffer count
            // afterwards therefore shows whether the two branches shared one cache ID.
            var args = new List<object> { inst, false }.ToArray();
            Assert.AreEqual(0, compoundDelegate.DynamicInvoke(args));
            args = new List<object> { inst, true }.ToArray();
            Assert.AreEqual(0, compoundDelegate.DynamicInvoke(args));

            Assert.AreEqual(1, inst.CacheBuffers.Count,
                            "ViperComiler should generate only one cache ID for the same operator.");
        }

        [Test]
        public void MeshElementsTest() {
            // Two boxes joined by CombineMeshes must still split into exactly two mesh elements.
            TestNode<int>(Node(
                              "Count",
                              Node("MeshElements",
                                     Node("CombineMeshes",
                                            Node("CreateBox", 10f, 10f, 10f),
                                            Node("CreateBox", 10f, 10f, 10f)
                                     )
                              )
                          ),
                          2);
        }

        [Test]
        public void FaceToElementsMappingTests() {
            // Create 2 meshes - 1 with 20 faces and 1 with 4 faces
            var mesh = MeshBuilder.Icosahedron(10f);
            var mesh2 = MeshBuilder.Tetrahedron(10f);

            // Joining a 20-face icosahedron and a 4-face tetrahedron gives 24 faces.
            // SubObjectFaces maps each face to an element index.
            var combinedMesh = ViperMaxTriMeshOps.CombineMeshes(mesh, mesh2);
            // Test that 'SubObjectFaces' function returns the correct values
            var elementIndices = combinedMesh.SubObjectFaces();
            // Counts the faces for each element index. The assert accepts either numbering of the
            // two elements, but one element must have 20 faces and the other 4.
            var counts = new Dictionary<int, int>();
            foreach (var x in ImmutableArray.ToList(elementIndices)) {
                if (!counts.ContainsKey(x)) {
                    counts.Add(x, 0);
                }
                counts[x] += 1;
            }
            Assert.IsTrue((elementIndices.Count == 24) &&
                          ((counts[0] == 20 && counts[1] == 4) ||
                           (counts[1] == 20 && counts[0] == 4)),
                          "TriMesh::SubObjectFaces returned the wrong mapping.");
        }

        /// <summary>
        /// Test basic functionality of Spline operators
        /// </summary>
        [Test]
        public void BasicSplineTest() {
            TestNode(Node("SplineSegmentCount", 
                          Node("CreateSplineFromKnots", 
                               Node("Array2", 
                                    new Vector3(0.0f, 0.0f, 0.0f),
                                    new Vector3(1.0f, 0.0f, 0.0f)),
                               false)),
                1  // Two vertices should just make 1 segment. 
            );
        }

        /// <summary>
        /// Test 'SplitMeshByFace' function
        /// </summary>
        [Test]
        public void SplitMeshByFaceTests() {
            // Test the first index with one output mesh
            var multiMesh2 = MeshBuilder.Tetrahedron(10f).MeshData.CreateAndAssignChannel("test", MeshData.ChannelType.MESH, 
                ImmutableArray.Create<int>(
                    1, 2, 3, 
                    4, 5, 6, 
                    7, 8, 9, 
                    10, 11, 12, 
                    13, 14, 15, 
                    16, 17)); // first channel data
            // MESH channel data belongs to the whole mesh. With all four faces in element 1 the
            // split yields one mesh, and that mesh keeps all 17 values.
            var finalResults1 = 
                (new TriMesh(multiMesh2)).MeshElements(ImmutableArray.Create<int>(1, 1, 1, 1));
            Assert.AreEqual(1, finalResults1.Count);
            Assert.AreEqual(17, ImmutableArray.First(finalResults1).MeshData.GetChannel("test").ChannelDataSize);
            // Now test that every element has its correct channel attached to it
            var multiMesh1 = MeshBuilder.Tetrahedron(10f).MeshData.CreateAndAssignChannel("test", MeshData.ChannelType.FACE, ImmutableArray.Create<int>(1, 2, 3, 4)); // second channel data
            // A FACE channel holds one value per face. Putting each face in its own element 1..4
            // yields four single-triangle meshes, each carrying its own face's value, checked in
            // order with j.
            var finalResults = (new TriMesh(multiMesh1)).MeshElements(ImmutableArray.Create<int>(1, 2, 3, 4));
            Assert.AreEqual(4, finalResults.Count);
            int j = 1;
            foreach (var result in ImmutableArray.ToList(finalResults)) {
                Assert.AreEqual(3, result.Vertices.Count);
                var c = result.MeshData.GetChannel("test") as MeshData.Channel<int>;
                Assert.IsNotNull(c);
                Assert.AreEqual(1, c.ChannelDataSize);
                Assert.AreEqual(c.Data[0], j);
                j++;
            }
            {
                // A VERTEX channel with one value per vertex comes out with 3 values in each
                // single-face result, one for each vertex of its triangle.
                var multiMesh = MeshBuilder.Tetrahedron(10f).MeshData.CreateAndAssignChannel("test", MeshData.ChannelType.VERTEX, ImmutableArray.Create<int>(1, 2, 3, 4));
                var expected = ImmutableArray.Create<int>(1,2,3,4);
                var results = (new TriMesh(multiMesh)).MeshElements(expected);
                Assert.AreEqual(4, results.Count);
                foreach (var result in ImmutableArray.ToList(results)) {
                    Assert.AreEqual(3, result.Vertices.Count);
                    Assert.AreEqual(3, result.MeshData.GetChannel("test").ChannelDataSize);
                }
            }
            {
                // This POINT channel holds three values per face, 12 in all. Each single-face
                // result keeps its own face's three values: k, k, k.
                var multiMesh = MeshBuilder.Tetrahedron(10f).MeshData.CreateAndAssignChannel("test", MeshData.ChannelType.POINT, ImmutableArray.Create<int>(1,1,1, 2,2,2, 3,3,3, 4,4,4));
                var expected = ImmutableArray.Create<int>(1,2,3,4);
                var results = (new TriMesh(multiMesh)).MeshElements(expected);
                Assert.AreEqual(4, results.Count);
                // Test that each face has the correct channels
                int k = 1;
                foreach (var result in ImmutableArray.ToList(results)) {
                    Assert.AreEqual(3, result.Vertices.Count);
                    var c = result.MeshData.GetChannel("test") as MeshData.Channel<int>;
                    Assert.IsNotNull(c);
                    Assert.AreEqual(3, c.ChannelDataSize);
                    Assert.AreEqual(c.Data[0], k);
                    Assert.AreEqual(c.Data[1], k);
                    Assert.AreEqual(c.Data[2], k);
                    k++;
                }
            }

            {
                var multiMesh = MeshBuilder.Tetrahedron(10f).MeshData.CreateAndAssignChannel("test", MeshData.ChannelType.POINT, ImmutableArray.Create<int>(1,1,1, 2,2,2, 3,3,3, 4,4,4));
                // Selection [1,1,2,2] puts faces 0 and 1 in one element and faces 2 and 3 in
                // another. Each of the two results has 4 vertices and 6 channel values, 3 per
                // face.
                var selected = ImmutableArray.Create<int>(1,1,2,2);
                var results = (new TriMesh(multiMesh)).MeshElements(selected);
                Assert.AreEqual(2, results.Count);
                foreach (var result in ImmutableArray.ToList(results)) {
                    Assert.AreEqual(4, result.Vertices.Count);
                    Assert.AreEqual(6, result.MeshData.GetChannel("test").ChannelDataSize);
                }
            }

            {
                // With the same grouping, each result holds its first face's triple and then its
                // second face's triple. The first result reads 1,1,1,2,2,2 and the second
                // 3,3,3,4,4,4, so k advances by 2.
                var multiMesh = MeshBuilder.Tetrahedron(10f).MeshData.CreateAndAssignChannel("test", MeshData.ChannelType.PER_TRIANGLE, ImmutableArray.Create<int>(1,1,1, 2,2,2, 3,3,3, 4,4,4));
                var selected = ImmutableArray.Create<int>(1,1,2,2);
                var results = (new TriMesh(multiMesh)).MeshElements(selected);
                Assert.AreEqual(2, results.Count);
                // Test that each face has the correct channels
                int k = 1;
                foreach (var result in ImmutableArray.ToList(results)) {
                    Assert.AreEqual(4, result.Vertices.Count);
                    var c = result.MeshData.GetChannel("test") as MeshData.Channel<int>;
                    Assert.IsNotNull(c);
                    Assert.AreEqual(6, c.ChannelDataSize);
                    Assert.AreEqual(c.Data[0], k);
                    Assert.AreEqual(c.Data[1], k);
                    Assert.AreEqual(c.Data[2], k);
                    Assert.AreEqual(c.Data[3], k + 1);
                    Assert.AreEqual(c.Data[4], k + 1);
                    Assert.AreEqual(c.Data[5], k + 1);
                    k += 2;
                }
            }

            {
                var mesh3 = MeshBuilder.Tetrahedron(10f).MeshData.CreateAndAssignChannel("test", MeshData.ChannelType.MESH, 
                    ImmutableArray.Create<int>(1, 2, 3, 
                                                4, 5, 6, 
                                                7, 8, 9, 
                                                10, 11, 12,
                                                13, 14, 15, 
                                                16, 17)); // first channel data
                // Element ids [1,1,2,3] give three results, and each of them carries the full
                // 17-value MESH channel.
                var mesh3Results = (new TriMesh(mesh3)).MeshElements(ImmutableArray.Create<int>(1, 1, 2, 3));
                Assert.AreEqual(3, mesh3Results.Count);
                foreach (var result in ImmutableArray.ToList(mesh3Results)) {
                    Assert.AreEqual(17, result.MeshData.GetChannel("test").ChannelDataSize);
                }
            }
        }

        /// <summary>
        /// Basic test of bitmap tools
        /// </summary>
        [Test]
        public void BitmapTests() {
            Console.WriteLine("Test get/set on bitmap.");
            var blackBitMap1 = Node("CreateBitmap", 1, 1);
            // Colors are given as floats in 0..1. The values 1/255, 5/255 and 15/255 are chosen so
            // that multiplying the read-back channel by 255 gives exactly 1, 5 and 15, which
            // checks the byte round trip.
            var bitmap1 = Node("SetPixel", blackBitMap1, 0, 0,
                          new Vector3(1 / 255.0f, 5 / 255.0f, 15 / 255.0f));
            var node1 = Node("GetPixel", bitmap1, 0, 0);

            TestNode<float>(Node("Multiply", Node("X", node1), 255f), 1);
            TestNode<float>(Node("Multiply", Node("Y", node1), 255f), 5);
            TestNode<float>(Node("Multiply", Node("Z", node1), 255f), 15);

            Console.WriteLine("Test bitmap setting accross a grid.");
            // A 2-wide, 3-high bitmap is painted one pixel at a time. Each SetPixel takes the
            // previous bitmap node as its input, so bitmap6 carries all six writes for TestBitmap
            // to check.
            var blackBitMap = Node("CreateBitmap", 2, 3);
            var bitmap = Node("SetPixel", blackBitMap, 0, 0, new Vector3(0, 0, 0));
            var bitmap2 = Node("SetPixel", bitmap, 0, 1, new Vector3(1, 0, 0));
            var bitmap3 = Node("SetPixel", bitmap2, 0, 2, new Vector3(1, 1, 0));
            var bitmap4 = Node("SetPixel", bitmap3, 1, 0, new Vector3(0, 1, 0));
            var bitmap5 = Node("SetPixel", bitmap4, 1, 1, new Vector3(0, 0, 1));
            var bitmap6 = Node("SetPixel", bitmap5, 1, 2, new Vector3(0, 1, 1));

            TestBitmap(bitmap6, false);

            Console.WriteLine("Test writting and reading bitmap to file.");
            var blackBitMap2 = Node("CreateBitmap", 2, 3);
            var node2 = Node("GetPixel", blackBitMap2, 0, 0);
            // A freshly created bitmap reads back as black at (0,0).
            TestNode<float>(Node("X", node2), 0);
            TestNode<float>(Node("Y", node2), 0);
            TestNode<float>(Node("Z", node2), 0);
            var bitmap21 = Node("SetPixel", blackBitMap2, 0, 0, new Vector3(0, 0, 0));
            var bitmap22 = Node("SetPixel", bitmap21, 0, 1, new Vector3(1, 0, 0));
            var bitmap23 = Node("SetPixel", bitmap22, 0, 2, new Vector3(1, 1, 0));
            var bitmap24 = Node("SetPixel", bitmap23, 1, 0, new Vector3(0, 1, 0));
            var bitmap25 = Node("SetPixel", bitmap24, 1, 1, new Vector3(0, 0, 1));
            var bitmap26 = Node("SetPixel", bitmap25, 1, 2, new Vector3(0, 1, 1));

            var realBitmap = new Bitmap(2, 3);
            realBitmap.SetPixel(0, 0, Color.FromArgb(0, 0, 0));
            realBitmap.SetPixel(0, 1, Color.FromArgb(255, 0, 0));
            realBitmap.SetPixel(0, 2, Color.FromArgb(255, 255, 0));
            realBitmap.SetPixel(1, 0, Color.FromArgb(0, 255, 0));
            realBitmap.SetPixel(1, 1, Color.FromArgb(0, 0, 255));
            realBitmap.SetPixel(1, 2, Color.FromArgb(0, 255, 255));

            // Two separate random temp stubs keep the graph round trip and the direct MapOps round
            // trip from touching each other's files.
            var baseFileNameStub = System.IO.Path.GetRandomFileName();
            baseFileNameStub = System.IO.Path.Combine(System.IO.Path.GetTempPath(), baseFileNameStub);
            var baseFileNameStub2 = System.IO.Path.GetRandomFileName();
            baseFileNameStub2 = System.IO.Path.Combine(System.IO.Path.GetTempPath(), baseFileNameStub2);
            var pathsToTest1 = new List<KeyValuePair<string, bool>>();
            pathsToTest1.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub, "bmp"), false));
            pathsToTest1.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub, "gif"), false));
            // The bool marks entries whose read-back pixels are not compared. Only jpg is marked:
            // JPEG is lossy, so exact colors do not survive the round trip.
            pathsToTest1.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub, "jpg"), true));
            pathsToTest1.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub, "png"), false));
            pathsToTest1.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub, "tiff"), false));

            var pathsToTest2 = new List<KeyValuePair<string, bool>>();
            pathsToTest2.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub2, "bmp"), false));
            pathsToTest2.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub2, "gif"), false));
            pathsToTest2.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub2, "jpg"), true));
            pathsToTest2.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub2, "png"), false));
            pathsToTest2.Add(new KeyValuePair<string, bool>(System.IO.Path.ChangeExtension(baseFileNameStub2, "tiff"), false));

            foreach (var pair in pathsToTest1) {
                Console.WriteLine("Test writing compound Bitmap: " + pair.Key);
                // Saving is checked only for completing, since the predicate accepts any result.
                // The load below must then return bitmap26's six colors unless the entry is
                // marked.
                TestNode<System.Drawing.Bitmap>(Node("SaveBitmapToFile", bitmap26, pair.Key), n => true);

                Console.WriteLine("Test reading compound Bitmap: " + pair.Key);
                var bitmap7 = Node("LoadBitmapFromFile", pair.Key);
                TestBitmap(bitmap7, pair.Value);

                // Deletion errors are swallowed, so a temp file that cannot be removed does not
                // fail the test.
                try {
                    File.Delete(pair.Key);
                }
                catch (Exception) { }
            }
            foreach (var pair in pathsToTest2) {
                Console.WriteLine("Test writing Bitmap: " + pair.Key);
                // The same round trip without the graph, on a real Bitmap whose colors are
                // bitmap26's scaled to 0..255.
                MapOps.SaveBitmapToFile(realBitmap, pair.Key);

                Console.WriteLine("Test reading Bitmap: " + pair.Key);
                var bitmap8 = MapOps.LoadBitmapFromFile(pair.Key);
                TestRealBitmap(bitmap8, pair.Value);

                try {
                    File.Delete(pair.Key);
                }
                catch (Exception) { }
            }
            {
                Console.WriteLine("Test ConstructBitmap operator");
                // ConstructBitmap takes rows: the outer array indexes y and each inner array
                // indexes x. That is why (1,0,0), the second value of the first row, reads back as
                // red at (1,0).
                var bitmap9 = MapOps.ConstructBitmap(
                                        ImmutableArray.Create<IArray<Vector3>>(
                                            ImmutableArray.Create<Vector3>(
                                                new Vector3(0, 0, 0),
                                                new Vector3(1, 0, 0)
                                            ),
                                            ImmutableArray.Create<Vector3>(
                                                new Vector3(0, 1, 0),
                                                new Vector3(0, 0, 1)
                                            )
                                        ));
                var pixel6 = bitmap9.GetPixel(0, 0);
                Assert.AreEqual(pixel6.R, 0);
                pixel6 = bitmap9.GetPixel(0, 0);
                Assert.AreEqual(pixel6.G, 0);
                pixel6 = bitmap9.GetPixel(0, 0);
                Assert.AreEqual(pixel6.B, 0);
                pixel6 = bitmap9.GetPixel(1, 0);
                Assert.AreEqual(pixel6.R, 255);
                pixel6 = bitmap9.GetPixel(1, 0);
                Assert.AreEqual(pixel6.G, 0);
                pixel6 = bitmap9.GetPixel(1, 0);
                Assert.AreEqual(pixel6.B, 0);
                pixel6 = bitmap9.GetPixel(0, 1);
                Assert.AreEqual(pixel6.R, 0);
                pixel6 = bitmap9.GetPixel(0, 1);
                Assert.AreEqual(pixel6.G, 255);
                pixel6 = bitmap9.GetPixel(0, 1);
                Assert.AreEqual(pixel6.B, 0);
                pixel6 = bitmap9.GetPixel(1, 1);
                Assert.AreEqual(pixel6.R, 0);
                pixel6 = bitmap9.GetPixel(1, 1);
                Assert.AreEqual(pixel6.G, 0);
                pixel6 = bitmap9.GetPixel(1, 1);
                Assert.AreEqual(pixel6.B, 255);


                Console.WriteLine("Test ConstructBitmap operator 2");
                // A third row makes the bitmap 3 high. Its values (1,1,0) and (1,0,1) are read
                // back at y = 2 as yellow and magenta.
                var bitmap10 = MapOps.ConstructBitmap(
                                        ImmutableArray.Create<IArray<Vector3>>(
                                            ImmutableArray.Create<Vector3>(
                                                new Vector3(0, 0, 0),
                                                new Vector3(1, 0, 0)
                                            ),
                                            ImmutableArray.Create<Vector3>(
                                                new Vector3(0, 1, 0),
                                                new Vector3(0, 0, 1)
                                            ),
                                            ImmutableArray.Create<Vector3>(
                                                new Vector3(1, 1, 0),
                                                new Vector3(1, 0, 1)
                                            )
                                        ));
                pixel6 = bitmap10.GetPixel(0, 0);
                Assert.AreEqual(pixel6.R, 0);
                pixel6 = bitmap10.GetPixel(0, 0);
                Assert.AreEqual(pixel6.G, 0);
                pixel6 = bitmap10.GetPixel(0, 0);
                Assert.AreEqual(pixel6.B, 0);
                pixel6 = bitmap10.GetPixel(1, 0);
                Assert.AreEqual(pixel6.R, 255);
                pixel6 = bitmap10.GetPixel(1, 0);
                Assert.AreEqual(pixel6.G, 0);
                pixel6 = bitmap10.GetPixel(1, 0);
                Assert.AreEqual(pixel6.B, 0);
                pixel6 = bitmap10.GetPixel(0, 1);
                Assert.AreEqual(pixel6.R, 0);
                pixel6 = bitmap10.GetPixel(0, 1);
                Assert.AreEqual(pixel6.G, 255);
                pixel6 = bitmap10.GetPixel(0, 1);
                Assert.AreEqual(pixel6.B, 0);
                pixel6 = bitmap10.GetPixel(1, 1);
                Assert.AreEqual(pixel6.R, 0);
                pixel6 = bitmap10.GetPixel(1, 1);
                Assert.AreEqual(pixel6.G, 0);
                pixel6 = bitmap10.GetPixel(1, 1);
                Assert.AreEqual(pixel6.B, 255);
                pixel6 = bitmap10.GetPixel(0, 2);
                Assert.AreEqual(pixel6.R, 255);
                pixel6 = bitmap10.GetPixel(0, 2);
                Assert.AreEqual(pixel6.G, 255);
                pixel6 = bitmap10.GetPixel(0, 2);
                Assert.AreEqual(pixel6.B, 0);
                pixel6 = bitmap10.GetPixel(1, 2);
                Assert.AreEqual(pixel6.R, 255);
                pixel6 = bitmap10.GetPixel(1, 2);
                Assert.AreEqual(pixel6.G, 0);
                pixel6 = bitmap10.GetPixel(1, 2);
                Assert.AreEqual(pixel6.B, 255);

                Console.WriteLine("Test GetPixels --> ConstructBitmap");
                {
                    // Shared check for the round trip below: the four pixels must read black, red,
                    // green and blue at (0,0), (1,0), (0,1) and (1,1).
                    Func<System.Drawing.Bitmap, bool> bitmapCheck = b => {
                        Assert.IsTrue(b.GetPixel(0, 0) == Color.FromArgb(0, 0, 0));
                        Assert.IsTrue(b.GetPixel(1, 0) == Color.FromArgb(255, 0, 0));
                        Assert.IsTrue(b.GetPixel(0, 1) == Color.FromArgb(0, 255, 0));
                        Assert.IsTrue(b.GetPixel(1, 1) == Color.FromArgb(0, 0, 255));
                        return true;
                    };

                    // Constant strings of the form [x,y,z] supply the Vector3 values, and the rows
                    // nest as in the MapOps calls above.
                    var op = Node("Array2",
                        Node("Array2", Constant("[0,0,0]"), Constant("[1,0,0]")),
                        Node("Array2", Constant("[0,1,0]"), Constant("[0,0,1]")));

                    // Constructing a bitmap, reading every pixel back with GetPixels and
                    // constructing again must reproduce the original. GetPixels must therefore
                    // return the same row layout that ConstructBitmap accepts.
                    TestNode<System.Drawing.Bitmap>(Node("ConstructBitmap", Node("GetPixels", Node("ConstructBitmap", op))), bitmapCheck);
                }

                Console.WriteLine("Test 1 Bitmap_Set_Pixels operator");
                var bitmap11 = MapOps.ConstructBitmap(
                    ImmutableArray.Create<IArray<Vector3>>(
                        ImmutableArray.Create<Vector3>(
                            new Vector3(1, 1, 1),
                            new Vector3(1, 1, 1)
                        ),
                        ImmutableArray.Create<Vector3>(
                            new Vector3(1, 1, 1),
                            new Vector3(1, 1, 1)
                        )
                    ));
                // Indices are (x, y) pairs matched to pixel values by position. The first three
                // values, all black, go to (0,0), (0,1) and (1,1), so only (1,0) stays white. The
                // three trailing white values have no index and are not expected to change
                // anything.
                var idx = ImmutableArray.Create<Tuple<int, int>>(new Tuple<int, int>(0, 0),
                                                                 new Tuple<int, int>(0, 1),
                                                                 new Tuple<int, int>(1, 1));
                var pixelData = ImmutableArray.Create(new Vector3(0, 0, 0),
                                                        new Vector3(0, 0, 0),
                                                        new Vector3(0, 0, 0),
                                                        new Vector3(1, 1, 1),
                                                        new Vector3(1, 1, 1),
                                                        new Vector3(1, 1, 1));
                var bitmap12 = MapOps.Bitmap_Set_Pixels(bitmap11, idx, pixelData);
                // Check the pixels changed
                var pixel7 = bitmap12.GetPixel(0, 0);
                Assert.AreEqual(pixel7.R, 0);
                pixel7 = bitmap12.GetPixel(0, 0);
                Assert.AreEqual(pixel7.G, 0);
                pixel7 = bitmap12.GetPixel(0, 0);
                Assert.AreEqual(pixel7.B, 0);
                pixel7 = bitmap12.GetPixel(1, 0);
                Assert.AreEqual(pixel7.R, 255);
                pixel7 = bitmap12.GetPixel(1, 0);
                Assert.AreEqual(pixel7.G, 255);
                pixel7 = bitmap12.GetPixel(1, 0);
                Assert.AreEqual(pixel7.B, 255);
                pixel7 = bitmap12.GetPixel(0, 1);
                Assert.AreEqual(pixel7.R, 0);
                pixel7 = bitmap12.GetPixel(0, 1);
                Assert.AreEqual(pixel7.G, 0);
                pixel7 = bitmap12.GetPixel(0, 1);
                Assert.AreEqual(pixel7.B, 0);
                pixel7 = bitmap12.GetPixel(1, 1);
                Assert.AreEqual(pixel7.R, 0);
                pixel7 = bitmap12.GetPixel(1, 1);
                Assert.AreEqual(pixel7.G, 0);
                pixel7 = bitmap12.GetPixel(1, 1);
                Assert.AreEqual(pixel7.B, 0);

                Console.WriteLine("Test 2 Bitmap_Set_Pixels operator");
                var bitmap13 = MapOps.ConstructBitmap(
                    ImmutableArray.Create<IArray<Vector3>>(
                        ImmutableArray.Create<Vector3>(
                            new Vector3(1, 1, 1),
                            new Vector3(1, 1, 1)
                        ),
                        ImmutableArray.Create<Vector3>(
                            new Vector3(1, 1, 1),
                            new Vector3(1, 1, 1)
                        )
                    ));
                // This list mixes bad entries: the second pair has y = -9999, and the fourth pair
                // has no pixel value left. The asserts expect (0,0) and (1,1) black while (0,1)
                // and (1,0) stay white.
                var idx2 = ImmutableArray.Create<Tuple<int, int>>(
                    new Tuple<int, int>(0, 0),
                    new Tuple<int, int>(0, -9999),
                    new Tuple<int, int>(1, 1),
                    new Tuple<int, int>(0, 1)
                );
                var pixelData2 = ImmutableArray.Create(new Vector3(0, 0, 0),
                                                        new Vector3(0, 0, 0),
                                                        new Vector3(0, 0, 0));
                var bitmap14 = MapOps.Bitmap_Set_Pixels(bitmap13, idx2, pixelData2);
                // Check the pixels changed
                var pixel8 = bitmap14.GetPixel(0, 0);
                Assert.AreEqual(pixel8.R, 0);
                pixel8 = bitmap14.GetPixel(0, 0);
                Assert.AreEqual(pixel8.G, 0);
                pixel8 = bitmap14.GetPixel(0, 0);
                Assert.AreEqual(pixel8.B, 0);
                pixel8 = bitmap14.GetPixel(1, 0);
                Assert.AreEqual(pixel8.R, 255);
                pixel8 = bitmap14.GetPixel(1, 0);
                Assert.AreEqual(pixel8.G, 255);
                pixel8 = bitmap14.GetPixel(1, 0);
                Assert.AreEqual(pixel8.B, 255);
                pixel8 = bitmap14.GetPixel(0, 1);
                Assert.AreEqual(pixel8.R, 255);
                pixel8 = bitmap14.GetPixel(0, 1);
                Assert.AreEqual(pixel8.G, 255);
                pixel8 = bitmap14.GetPixel(0, 1);
                Assert.AreEqual(pixel8.B, 255);
                pixel8 = bitmap14.GetPixel(1, 1);
                Assert.AreEqual(pixel8.R, 0);
                pixel8 = bitmap14.GetPixel(1, 1);
                Assert.AreEqual(pixel8.G, 0);
                pixel8 = bitmap14.GetPixel(1, 1);
                Assert.AreEqual(pixel8.B, 0);
            }
        }
        /// <summary>
        /// Checks the six-pixel pattern through graph nodes. It samples X at (0,0) plus only the
        /// channels expected to be 1, and returns at once when dontCheck is true.
        /// </summary>
        private void TestBitmap(ViperNode bmp, bool dontCheck = false) {
            if (dontCheck) {
                return;
            }
            TestNode<float>(Node("X", Node("GetPixel", bmp, 0, 0)), 0);
            TestNode<float>(Node("X", Node("GetPixel", bmp, 0, 1)), 1);
            TestNode<float>(Node("X", Node("GetPixel", bmp, 0, 2)), 1);
            TestNode<float>(Node("Y", Node("GetPixel", bmp, 0, 2)), 1);
            TestNode<float>(Node("Y", Node("GetPixel", bmp, 1, 0)), 1);
            TestNode<float>(Node("Z", Node("GetPixel", bmp, 1, 1)), 1);
            TestNode<float>(Node("Y", Node("GetPixel", bmp, 1, 2)), 1);
            TestNode<float>(Node("Z", Node("GetPixel", bmp, 1, 2)), 1);
        }

        /// <summary>
        /// Checks the same pattern on a System.Drawing bitmap using exact 0..255 colors. FromArgb
        /// with three components gives alpha 255.
        /// </summary>
        private void TestRealBitmap(Bitmap b, bool dontCheck = false) {
            if (dontCheck) {
                return;
            }
            Assert.IsTrue(b.GetPixel(0, 0) == Color.FromArgb(0, 0, 0));
            Assert.IsTrue(b.GetPixel(0, 1) == Color.FromArgb(255, 0, 0));
            Assert.IsTrue(b.GetPixel(0, 2) == Color.FromArgb(255, 255, 0));
            Assert.IsTrue(b.GetPixel(1, 0) == Color.FromArgb(0, 255, 0));
            Assert.IsTrue(b.GetPixel(1, 1) == Color.FromArgb(0, 0, 255));
            Assert.IsTrue(b.GetPixel(1, 2) == Color.FromArgb(0, 255, 255));
        }

        [Test]
        public void TestMapChannelIds() {
            var testVertices = ImmutableArray.Create<Vector3>(new Vector3(1f, 1f, 1f), new Vector3(2f, 2f, 2f), new Vector3(3f, 3f, 3f));
            var testIndices = ImmutableArray.Create<int>(0, 1, 2, 2, 1, 0);
            // Three vertices with two triangles, the second being the first reversed, give six
            // face corners. The six map-channel values below line up with those corners.
            var testMesh = new TriMesh(testVertices, testIndices);

            var testMapChannelData = ImmutableArray.Create<Vector3>(
                new Vector3(1f, 0f, 0f),
                new Vector3(0f, 1f, 0f),
                new Vector3(0f, 0f, 1f),
                new Vector3(0f, 0f, 1f),
                new Vector3(0f, 1f, 0f),
                new Vector3(1f, 0f, 0f));
            // Vertex colors are stored under map channel id 0, as GetMapChannel(…, 0) and
            // MapChannel_Id confirm. Illumination below is stored under -1.
            var modifiedMesh = SetVertexColorMapChannel(testMesh, testMapChannelData);
            // Check SetVertexColorMapChannel is set correct.
            MapChannel resultVC = GetMapChannel(modifiedMesh, 0);
            Assert.AreEqual("Vertex color", resultVC.Channel.Name);
            Assert.IsTrue(ArrayCompare(testMapChannelData, resultVC.Channel.Data, (x, y) => x == y));
            Assert.AreEqual(0, MapChannel_Id(resultVC));

            // Test MapChannelId operator for Illumination channel
            var illumMapChannelData = ImmutableArray.Create<Vector3>(
                new Vector3(1f, 0.5f, 0f),
                new Vector3(0f, 1f, 0f),
                new Vector3(0f, 0.3333f, 1f),
                new Vector3(0f, 1f, 1f),
                new Vector3(0f, 1f, 0f),
                new Vector3(0f, 0f, 0f));
            var modifiedMesh2 = SetIlluminationMapChannel(modifiedMesh, illumMapChannelData);
            // Check SetIlluminationMapChannel is set correct.
            MapChannel resultIllum = GetMapChannel(modifiedMesh2, -1);
            Assert.AreEqual("Illumination", resultIllum.Channel.Name);
            Assert.IsTrue(ArrayCompare(illumMapChannelData, resultIllum.Channel.Data, (x, y) => x == y));
            Assert.AreEqual(-1, MapChannel_Id(resultIllum));

            // Test vertex selection operators
            var vSel = ImmutableArray.Select<int, bool>(ImmutableArray.Range(modifiedMesh2.Vertices.Count), i => i % 3 == 0);
            var modifiedMesh3 = SetVertexSelection(modifiedMesh2, vSel);
            Assert.IsTrue(ArrayCompare(vSel, VertexSelection(modifiedMesh3), (x, y) => x == y));

            var pvData = ImmutableArray.Create<float>(1, 2, 3);
            int PVID = 65;
            // Per-vertex data is keyed by an integer id. Reading id 65 back must return exactly
            // the three floats that were set.
            var modifiedMesh4 = SetPerVertexData(modifiedMesh3, PVID, pvData);
            // Should only get back data for PvData
            Assert.IsTrue(ArrayCompare(pvData, PerVertexData(modifiedMesh4, PVID), (x, y) => Math.Abs(x - y) < .0001));

            // Check Mesh_Available_MapChannel_Ids and Mesh_Available_Per_Vertex_Data_Channel_Ids
            var meshWithData = modifiedMesh4;
            // At this point only ids -1 and 0 have map channels, and 65 is the only per-vertex
            // data id. Both lists are sorted before comparing, so their order does not matter.
            var mapChannelIds = Mesh_Available_MapChannel_Ids(meshWithData);
            Assert.IsTrue(ArrayCompare(ImmutableArray.OrderBy(ImmutableArray.Create<int>(-1, 0)), ImmutableArray.OrderBy(mapChannelIds), (x, y) => x == y));
            var PVDIds = Mesh_Available_Per_Vertex_Data_Channel_Ids(meshWithData);
            Assert.IsTrue(ArrayCompare(ImmutableArray.OrderBy(ImmutableArray.Create<int>(PVID)), ImmutableArray.OrderBy(PVDIds), (x, y) => x == y));

            // Checks to ensure all map channel ids are available
            var result2 = MeshBuilder.Icosahedron(5f);
            var dummyVertices = ViperGeometryOps.TriMeshOps.MeshVertices(result2);
            var dummyIndices = ViperGeometryOps.TriMeshOps.MeshIndices(result2);
            // Per-vertex values 0, 1, 2, … with one per icosahedron vertex, so a value stored at
            // the wrong index would be detected.
            var dummyPerVertexData = ImmutableArray.ToIArray<float>(Enumerable.Select<int, float>(Enumerable.Range(0, dummyVertices.Count), i => i));
            // Adds a map channel for any id, but per-vertex data only for ids 0 and up. The checks
            // below rely on negative ids having no per-vertex data.
            Func<TriMesh, int, TriMesh> filler = (m, id) => {
                    m = SetMapChannel(m, id, dummyVertices, dummyIndices);
                    if (id >= 0) {
                        m = SetPerVertexData(m, id, dummyPerVertexData);
                    }
                    return m;
                };

            // Checks one filled id. Its map channel must be listed and match the dummy vertices
            // and indices element by element. For ids 0 and up, its per-vertex data must also be
            // listed and match.
            Func<TriMesh, int, IArray<int>, IArray<int>, bool> validateChannel = (m, id, availablePVDIds, availableMCIds) => { 
                    Assert.That(availableMCIds.Contains(id), string.Format("MapChannel @ {0} not found in mesh.", id));
                    MapChannel mc = GetMapChannel(m, id);
                    IArray<Vector3> mcVB = MapChannelVertexBuffer(mc);
                    IArray<int> mcIB = MapChannelIndexBuffer(mc);
                    Assert.That(ImmutableArray.All(ArrayOps.Combine(mcVB, dummyVertices, (a, b) => a == b)), 
                                "Map Channel vertices do not match dummy data.");
                    Assert.That(ImmutableArray.All(ArrayOps.Combine(mcIB, dummyIndices, (a, b) => a == b)),
                                "Map Channel indices do not match dummy data.");
                    if (id >= 0) {
                        Assert.That(availablePVDIds.Contains(id), string.Format("Per Vertex Data @ {0} not found in filled mesh.", id));
                        IArray<float> pvd = PerVertexData(m, id);
                        Assert.That(ImmutableArray.All(ImmutableArray.Select(pvd, (float d, int i) => dummyPerVertexData[i] == pvd[i])),
                                    "Per Vertex Data does not match dummy data.");
                    }
                    return true;
                };

            // Checks an id that was never filled: no map channel is reported, GetMapChannel
            // returns null, and for ids 0 and up no per-vertex channel exists.
            Func<TriMesh, int, bool> validateEmptyChannel = (m, id) => {
                    Assert.That(!Mesh_Has_MapChannel(m, id), string.Format("MapChannel {0} found on mesh, but expected none.", id));
                    Assert.That(UtilityOps.IsNull(GetMapChannel(m, id)), string.Format("MapChannel {0} is not null.", id));
                    if (id >= 0) {
                        Assert.That(!Mesh_Has_Per_Vertex_Data_Channel(m, id),
                                    string.Format("Per Vertex Data Channel {0} found on mesh, but expected none.", id));
                    }
                    return true;
                };

            // Check channels with each id
            var channelIds = Enumerable.Range(-2, 101).ToList();
            // Range(-2, 101) gives ids -2..98, 101 in all, of which 99 are 0 or above. Filling all
            // of them must make exactly those counts available.
            Assert.Greater(channelIds.Count, 0);
            // Aggregate threads the mesh through filler once per id, in order, so the final mesh
            // holds every channel.
            var fullIcosahedron = channelIds.Aggregate(result2, filler);
            var pvdIds = Mesh_Available_Per_Vertex_Data_Channel_Ids(fullIcosahedron);
            Assert.AreEqual(channelIds.Where(id => id >= 0).ToList().Count, pvdIds.Count);
            var mcIds = Mesh_Available_MapChannel_Ids(fullIcosahedron);
            Assert.AreEqual(channelIds.Count, mcIds.Count);
            Assert.That(channelIds.All(id => validateChannel(fullIcosahedron, id, pvdIds, mcIds)));

            // Check that some channels are filled, not others, and that get channel still works.
            var rng = new Random(12345);
            // The fixed seed 12345 makes the random subset the same on every run. The Greater
            // assert rules out an empty subset, which would leave nothing to validate.
            var randomIds = channelIds.Where(id => rng.Next() % 2 == 0).ToList();
            Assert.Greater(randomIds.Count, 0);
            var randomizedIcosahedron = randomIds.Aggregate(result2, filler);
            pvdIds = Mesh_Available_Per_Vertex_Data_Channel_Ids(randomizedIcosahedron);
            Assert.AreEqual(randomIds.Where(id => id >= 0).ToList().Count, pvdIds.Count);
            mcIds = Mesh_Available_MapChannel_Ids(randomizedIcosahedron);
            Assert.AreEqual(randomIds.Count, mcIds.Count);
            // Every id is checked: filled ids with validateChannel and the rest with
            // validateEmptyChannel, so a stray channel under an unfilled id fails.
            Assert.That(channelIds.All(id => {
                if (randomIds.Contains(id))
                    validateChannel(randomizedIcosahedron, id, pvdIds, mcIds);
                else
                    validateEmptyChannel(randomizedIcosahedron, id);
                return true;
            }));

            // Works when empty?
            var emptyChannelMesh = ViperMaxTriMeshOps.CreateBox(5f, 5f, 5f);
            // A plain box has no map or per-vertex channels. Both id lists must be empty, and
            // every id must look empty.
            pvdIds = Mesh_Available_Per_Vertex_Data_Channel_Ids(emptyChannelMesh);
            Assert.AreEqual(0, pvdIds.Count, "Per Vertex Data Channels are available but expected none.");
            mcIds = Mesh_Available_MapChannel_Ids(emptyChannelMesh);
            Assert.AreEqual(0, mcIds.Count, "MapChannels are available but expected none.");
            Assert.That(channelIds.All(id => {
                validateEmptyChannel(emptyChannelMesh, id);
                return true;
            }));
            // The named accessors for vertex color, UV, alpha and illumination must also return
            // null on a mesh without channels.
            Assert.That(new MapChannel[] {VertexColorChannel(emptyChannelMesh),
                                            UVChannel(emptyChannelMesh),
                                            AlphaChannel(emptyChannelMesh),
                                            IlluminationChannel(emptyChannelMesh)}.All(c => {
                Assert.That(UtilityOps.IsNull(c), "Explicit MapChannel is not null.");
                return true;
            }));
        }

        /// <summary>
        /// Tests the Mesh_Extrude_Faces operator.
        /// </summary>
        [Test]
        public void Test_Mesh_Extrude_Faces() {
            var emptyMesh = ViperGeometryOps.TriMeshOps.EmptyMesh();
            // Mesh is empty, should get back the same.
            var result = Mesh_Extrude_Faces(emptyMesh, ImmutableArray.ToIArray<int>(new int[1]), true, 10f, 0.1f, 5, 6);
            // For an empty mesh the operator must return the very same instance, not a copy, which
            // ReferenceEquals checks.
            Assert.That(ViperGeometryOps.TriMeshOps.Mesh_Is_Empty(result) && ReferenceEquals(result, emptyMesh));

            var smallMesh = new TriMesh(ImmutableArray.ToIArray<Vector3>(
                            Vector3.Zero,
                            Vector3.UnitX,
                            new Vector3(0.5f, 0f, 1f)),
                            ImmutableArray.ToIArray<int>(0, 1, 1));
            // Indices (0,1,1) repeat a vertex, so the only face is degenerate. The operator must
            // again return the input instance.
            result = Mesh_Extrude_Faces(smallMesh, ImmutableArray.ToIArray<int>(new int[1]), true, 10f, 0.1f, 5, 6);
            Assert.That(ReferenceEquals(result, smallMesh));
            
            // A mesh built from three coincident points goes straight to the full validation.
            var mesh111 = new TriMesh(ImmutableArray.ToIArray<Vector3>(Vector3.Zero, Vector3.Zero, Vector3.Zero));
            Validate_Extrude_With_Data(mesh111);

            var smallMesh2 = new TriMesh(ImmutableArray.ToIArray<Vector3>(
                        Vector3.Zero,
                        Vector3.UnitX,
                        new Vector3(0.5f, 0f, 1f)),
                        ImmutableArray.ToIArray<int>(0, 1, 2));
            Validate_Extrude_With_Data(smallMesh2);

            var box2 = ViperMaxTriMeshOps.CreateBox(5f, 5f, 5f);
            Validate_Extrude_With_Data(box2);

            var icosohedron = ViperGeometryOps.TriMeshOps.Icosahedron(5f);
            Validate_Extrude_With_Data(icosohedron);

            // Test triangle ranges
            {
                var box10 = ViperMaxTriMeshOps.CreateBox(1000f, 1000f, 1000f);
                // Extruding every face of a box with false as the third argument adds 6 faces per
                // extruded face, so the result has 7 times the face count. The box has 12 faces,
                // according to the polygon-id test, which gives 84.
                result = Mesh_Extrude_Faces(
                    box10,
                    ImmutableArray.Range(box10.NumFaces),
                    false,
                    10f,
                    0.1f,
                    5,
                    6);
                Assert.AreEqual(box10.NumFaces + 6 * box10.NumFaces, result.NumFaces);
            }

        }

        /// <summary>
        /// There shouldn't be any errors when extruding a plane causing it to run up against
        /// no vertex data, leading to zero coordinate average in the new plane. REF-1364
        /// </summary>
        [Test]
        [Ignore("This test takes about 3:20 minutes to run, but terminates correctly. Useful for profiling purposes.")]
        public void Test_Extrude_Many_Triangles() {
            // Highest poly intersection mesh I've seen has around 21000 faces
            int numIntersections = 22000;
            // 22000 copies of one triangle over the same three vertices form a sheet of coincident
            // faces. Each extruded face must still add 6 faces.
            var vertexData = ImmutableArray.ToIArray(
                new Vector3(0f,0f,0f),
                new Vector3(1f,0f,0f),
                new Vector3(0.5f, 0f, 1f));
            var indexData = ImmutableArray.ToIArray(Enumerable.SelectMany(Enumerable.Repeat(new int[] { 0, 1, 2 }, numIntersections), f => f));
            var polySheet = new TriMesh(vertexData, indexData);
            var result = Mesh_Extrude_Faces(
                polySheet,
                ImmutableArray.Range(polySheet.NumFaces),
                false,
                10f,
                0.1f,
                5,
                6);
            Assert.AreEqual(polySheet.NumFaces + 6 * polySheet.NumFaces, result.NumFaces);
        }

        /// <summary>
        /// Fills every per-face, per-edge and per-vertex buffer and every channel of the mesh with
        /// known values. It then extrudes each original face on its own from that same prepared
        /// mesh. Each result must keep the old data, give the new faces the expected values, and
        /// place the face at its inset-and-pushed position.
        /// </summary>
        private void Validate_Extrude_With_Data(TriMesh mesh) {
            const bool sel = false;
            int numVertices = mesh.Vertices.Count;
            int numIndices = mesh.Indices.Count;
            // Faces are counted as index triples using integer division.
            int ORIGINAL_NUM_FACES = numIndices / 3;

            // Initialize a new mesh with defined data across all buffers
            int seed = 1234;
            bool expectedFaceSelection = sel;
            // Every face starts unselected, and the new faces are expected to be unselected too.
            IArray<bool> originalFaceSelection = ImmutableArray.Repeat(expectedFaceSelection, ORIGINAL_NUM_FACES);
            mesh = SetFaceSelection(mesh, originalFaceSelection);
            // Each face has 3 edges, with each own index
            bool expectedEdgeSelection = true;
            // Edge selection and edge visibility have one entry per index, which means three per
            // face.
            var es = ImmutableArray.Repeat(expectedEdgeSelection, numIndices);
            mesh = SetEdgeSelection(mesh, es);
            bool expectedVertexSelection = true;
            var vs = ImmutableArray.Repeat(expectedVertexSelection, numVertices);
            mesh = SetVertexSelection(mesh, vs);
            // seed is incremented after each use, including inside the lambda. Every draw gets a
            // new seed, yet the whole sequence repeats from run to run.
            int expectedSubObjectLevel = Random_Integer_in_Range(seed++, 0, 0, 4);
            mesh = Mesh_Set_SubObject_Level(mesh, expectedSubObjectLevel);
            bool expectedEdgeVisibility = false;
            es = ImmutableArray.Repeat(false, numIndices);
            mesh = SetVisibleEdges(mesh, es);
            IArray<int> originalSmoothingGroups =
                Array_of_Random_Integers_in_Range(seed++,
                                                  ORIGINAL_NUM_FACES,
                                                  0, // min
                                                  33); // max (exclusive)
            mesh = SetSmoothingGroups(mesh, originalSmoothingGroups);
            IArray<int> originalMaterialIds =
                Array_of_Random_Integers_in_Range(seed++,
                                                  ORIGINAL_NUM_FACES,
                                                  0, // min
                                                  13); // max (exclusive)
            mesh = SetMaterialIds(mesh, originalMaterialIds);
            float testPVD = 0.1234f;
            // Per-vertex data ids 0..99 all hold the constant 0.1234, so any other value read back
            // shows that data was altered.
            for (int i = 0; i < 100; i++) {
                mesh = SetPerVertexData(mesh, i, ImmutableArray.Repeat(testPVD, numVertices));
            }
            var testMCV = new Vector3(123, 456, 789);
            var originalMapChannelVertexBuffer = ImmutableArray.Repeat(testMCV, numVertices);
            // Map channels -2..99 all share the vertex buffer filled with (123,456,789) and the
            // mesh's own index buffer.
            for (int i = -2; i < 100; i++) {
                mesh = SetMapChannel(mesh, i, originalMapChannelVertexBuffer, mesh.Indices);
            }
            // Extrude each face by varying amounts and check that all data is relatively the same and 
            // specified by the user is as expected
            Func<TriMesh, int, TriMesh> extrusionValidationFunc = (m, faceId) =>
            {
                // New random values for each face: pushAndPull in [0,33) and inset2 in [0,13). The
                // asserts below expect them as the new faces' smoothing group and material id.
                int pushAndPull = Random_Integer_in_Range(seed++, 0, 0, 33); // min=0 max=33 exclusive
                int inset2 = Random_Integer_in_Range(seed++, 0, 0, 13);
                float amount = 12.6f;
                float inset = 0.25f;

                // Face faceId owns index slots 3*faceId to 3*faceId+2. extrudedPointCount counts
                // those slots, always 3, and that is the expected number of new vertices.
                var v1 = faceId * 3;
                var v2 = v1 + 1;
                var v3 = v2 + 1;
                var extrudedFaceVertexIndices = new int[] { v1, v2, v3};
                int extrudedPointCount = extrudedFaceVertexIndices.Select(
                    i => m.Indices[i]).ToList().Count;

                var originalFace = ViperGeometryOps.TriMeshOps.MeshFace(m, faceId);
                var originalFacePointPositions = originalFace.Points;
                var facePointsNormal = originalFace.Normal;
                facePointsNormal.Normalize();
                // The face center is the mean of its three points. The normal is normalized, so
                // amount acts as a distance.
                var facePointsCenter =
                    ImmutableArray.Aggregate(originalFacePointPositions, Vector3.Add) /
                        originalFacePointPositions.Count;

                // Expected new position: move 25% of the way toward the center, then push along
                // the normal by 12.6. Example: a point at the origin, with center (1,0,0) and
                // normal (0,0,1), ends at (0.25,0,12.6). A NaN normal, as from a degenerate face,
                // leaves the point unpushed.
                Func<Vector3, Vector3> insetFunc =
                    v => v + ((facePointsCenter - v) * (inset));
                Func<Vector3, Vector3> translateFunc = v =>
                    {
                        Vector3 adjustedNormal = facePointsNormal;
                        if (float.IsNaN(adjustedNormal.X) ||
                            float.IsNaN(adjustedNormal.Y) ||
                            float.IsNaN(adjustedNormal.Z))
                            return v;
                        return v + (adjustedNormal) * amount;
                    };
                var newFacePointPositions2 =
                    ImmutableArray.Select(originalFacePointPositions,
                        v => translateFunc(insetFunc(v)));

                var result = Mesh_Extrude_Faces(m,
                                ImmutableArray.ToIArray<int>(new int[] {faceId}),
                                true, // Generate new geometry
                                amount,
                                inset,
                                inset2,
                                pushAndPull);
                // Get new vertex counts
                var newPointsCount = result.Vertices.Count - mesh.Vertices.Count;
                // mesh and m are the same prepared mesh, since the lambda is always called with
                // it. Each extruded face must add three vertices and 3*2 = 6 faces.
                Assert.AreEqual(newPointsCount, extrudedPointCount);
                // get new index counts
                var newIndicesCount = result.Indices.Count - mesh.Indices.Count;
                // get new faces
                int newFacesCount = newIndicesCount / 3;
                Assert.AreEqual(newFacesCount, extrudedFaceVertexIndices.Length * 2);

                // New faces are appended after the original ones, so their ids start at
                // ORIGINAL_NUM_FACES. The extruded face keeps its own id, and its points must lie
                // within 0.0001 of the expected positions.
                var newFaceIds = Enumerable.Range(ORIGINAL_NUM_FACES, newFacesCount).ToList();
                var newFacePointsPositions = ViperGeometryOps.TriMeshOps.MeshFace(result, faceId).Points;
                for (int i = 0; i < newFacePointsPositions.Count; i++) {
                    var diff = Vector3.Distance(newFacePointPositions2[i], newFacePointsPositions[i]);
                    Assert.LessOrEqual(diff, .0001f);
                }

                var faceSelection = FaceSelection(result);
                // Each per-face buffer is split at Count - newFacesCount. Entries before the split
                // keep their original values; entries after it belong to the new faces.
                for (int i = 0; i < faceSelection.Count - newFacesCount; i++) {
                    Assert.AreEqual(originalFaceSelection[i], faceSelection[i]);
                }
                for (int i = faceSelection.Count - newFacesCount; i < faceSelection.Count; i++) {
                    Assert.AreEqual(expectedFaceSelection, faceSelection[i]);
                }

                var edgeSelection = EdgeSelection(result);
                for (int i = 0; i < edgeSelection.Count; i++) {
                    Assert.AreEqual(expectedEdgeSelection, edgeSelection[i]);
                }

                var vertexSelection = VertexSelection(result);
                for (int i = 0; i < vertexSelection.Count; i++) {
                    Assert.AreEqual(expectedVertexSelection, vertexSelection[i]);
                }

                var newSubObjectLevel = Mesh_SubObject_Level(result);
                Assert.AreEqual(expectedSubObjectLevel, newSubObjectLevel);
                var visibleEdges = VisibleEdges(result);
                // Original edge slots must still be hidden. Each new face must have its first two
                // edges visible and its third hidden.
                for (int i = 0; i < visibleEdges.Count - newIndicesCount; i++) {
                    Assert.AreEqual(expectedEdgeVisibility, visibleEdges[i]);
                }
                for (int i = 0; i < newFaceIds.Count; i++) {
                    int vi = newFaceIds[i] * 3;
                    var vi2 = vi + 1;
                    var vi3 = vi2 + 1;
                    Assert.AreEqual(true, visibleEdges[vi]);
                    Assert.AreEqual(true, visibleEdges[vi2]);
                    Assert.AreEqual(false, visibleEdges[vi3]);
                }

                var smoothingGroups = SmoothingGroups(result);
                for (int i = 0; i < smoothingGroups.Count - newFacesCount; i++) {
                    Assert.AreEqual(originalSmoothingGroups[i], smoothingGroups[i]);
                }
                for (int i = smoothingGroups.Count - newFacesCount; i < smoothingGroups.Count; i++) {
                    Assert.AreEqual(pushAndPull, smoothingGroups[i]);
                }

                var materialIds = MaterialIds(result);
                for (int i = 0; i < materialIds.Count - newFacesCount; i++) {
                    Assert.AreEqual(originalMaterialIds[i], materialIds[i]);
                }
                for (int i = materialIds.Count - newFacesCount; i < materialIds.Count; i++) {
                    Assert.AreEqual(inset2, materialIds[i]);
                }
                // Per-vertex data must equal the constant for every id, including the entries for
                // new vertices.
                for (int i = 0; i < 100; i++) {
                    var pvd = PerVertexData(result, i);
                    for (int j = 0; j < pvd.Count; j++) {
                        Assert.AreEqual(testPVD, pvd[j]);
                    }
                }
                // Every map channel must survive, with its vertex buffer grown by the new vertex
                // count and its index buffer by the new index count. Values are compared with
                // (123,456,789) for every id except 1.
                int expectedPollectedMapChannelsCount = 1;
                for (int i = -2; i < 100; i++) {
                    Assert.That(Mesh_Has_MapChannel(result, i));
                    MapChannel mc = GetMapChannel(result, i);
                    var m3 = MapChannelVertexBuffer(mc);
                    var indices = MapChannelIndexBuffer(mc);
                    Assert.AreEqual(originalMapChannelVertexBuffer.Count, m3.Count - newPointsCount);
                    Assert.AreEqual(m.Indices.Count, indices.Count - newIndicesCount);
                    if (i != expectedPollectedMapChannelsCount) {
                        for (int j = 0; j < m3.Count; j++) {
                            var diff = Vector3.Distance(testMCV, m3[j]);
                            Assert.LessOrEqual(diff, .0001f);
                        }
                    } // else, current check is not valid for mesh deformation map channels
                }
                return result;
            };
            // Each call starts from the same prepared mesh and its result is discarded, so
            // extrusions do not accumulate. The random seed still advances from call to call.
            for(int i = 0; i < ORIGINAL_NUM_FACES; i++)
                extrusionValidationFunc(mesh, i);
        }

        /// <summary>
        /// Tests the Mesh_Face_Polygon_Ids and Mesh_Face_Polygon_Ends operators. REF-317.
        /// </summary>
        [Test]
        public void Test_Mesh_Face_Polygon_Ids() {
            var empty = ViperGeometryOps.TriMeshOps.EmptyMesh();
            // An empty mesh has no faces, so it yields no polygon ids.
            var polyIDs = Mesh_Face_Polygon_Ids(empty);
            Assert.AreEqual(0, polyIDs.Count);

            // Groups face indices by polygon id. It checks the number of groups and that every
            // group holds facesPerPoly faces.
            Func<TriMesh, int, int, bool> test = (mesh, numPolys, facesPerPoly) => {
                var polyIds = Mesh_Face_Polygon_Ids(mesh);
                var IDGrouping = ImmutableArray.ToIArray(from i in Enumerable.Range(0, mesh.NumFaces)
                                                         group i by polyIds[i] into g
                                                         select ImmutableArray.ToIArray(g));
                Assert.AreEqual(numPolys, IDGrouping.Count);
                return IDGrouping.All(p => {
                    Assert.AreEqual(facesPerPoly, p.Count);
                    return true;
                });
            };

            var icosohedron = MeshBuilder.Icosahedron(5f);
            // An icosahedron has 20 polygons of one triangle each. A box has 6 polygons of two
            // triangles each.
            Assert.That(test(icosohedron, 20, 1));

            var box = ViperMaxTriMeshOps.CreateBox(5f, 5f, 5f);
            Assert.That(test(box, 6, 2));

            // For each pair of faces, sets edge visibility to [true,true,false] for the first and
            // [false,true,true] for the second, hiding one edge of each triangle. Meshes with 2
            // faces or fewer come back unchanged. The box must still group into 6 polygons of 2.
            Func<TriMesh, TriMesh> selectMesh = m => {
                if (m.NumFaces <= 2)
                    return m;
                var visibleEdgesArray = ImmutableArray.ToIArray(
                                        from i in Enumerable.Repeat(new[] {true,true,false,false,true,true}, m.NumFaces/2)
                                        from j in i
                                        select j);
                return SetVisibleEdges(m, visibleEdgesArray);
            };
            var newMesh = selectMesh(box);
            Assert.That(test(newMesh, 6, 2));
        }

        /// <summary>
        /// Tests the mapped connections functionality (N-1 with N-N)
        /// </summary>
        [Test]
        public void MappedConnectionsTests() {
            
            try
            {
                var f1 = ImmutableArray.Create<float>(0,0,10);
                var f2 = ImmutableArray.Create<float>(1,5,20);
                // Array constants are wrapped in op instances by hand, so each needs a unique Id,
                // taken from NextId and then incremented.
                var f1node = ((ViperOp)ViperConstant.CreateArrayConstant(f1)).Instance();
                f1node.Id                  = NextId++;
                var f2node = ((ViperOp)ViperConstant.CreateArrayConstant(f2)).Instance();
                f2node.Id                  = NextId++;

                // FloatLerp at 0.5 works per element and gives midpoints: (0+1)/2 = 0.5, (0+5)/2 =
                // 2.5 and (10+20)/2 = 15. The single float 0.5 is paired with every element.
                TestNode<IArray<float>>(
                    Node("FloatLerp", f1node, f2node, 0.5f),
                    a => {
                        if (a.Count != 3) 
                            return false;
                        if (Math.Abs(a[0]-0.5f)  > .0001f)
                            return false;
                        if (Math.Abs(a[1]-2.5f)  > .0001f)
                            return false;
                        if (Math.Abs(a[2]-15)    > .0001f)
                            return false;
                        
                        return true;
                    }); 
            }
            catch(Exception e) 
            {
                // Rethrows with the inner exception's message, so the reported failure is the one
                // raised during evaluation.
                throw new Exception(e.InnerException.Message);
            }

            try
            {
                // GenerateN builds three copies of 2.5 through the pass-through function.
                // ClampFloat uses the scalar 0 as the lower bound for all of them and an array as
                // the per-element upper bound. The expected values are those of the inclusive
                // float range, meaning each 2.5 is cut down to its upper bound.
                TestNode<IArray<float>>(
                    Node("ClampFloat",Node("GenerateN", 2.5f,3,
                                    Fxn("Pass-through: Single")),  0.0f,
                                    Node("RangeInclusiveFloat", 3)),
                    a => {
                        if (a.Count != 3) 
                            return false;
                        var inclusiveRng = ImmutableArray.RangeInclusiveFloat(3, 0f, 1f);
                        if (Math.Abs(a[0]-inclusiveRng[0])  > .0001f)
                            return false;
                        if (Math.Abs(a[1]-inclusiveRng[1])  > .0001f)
                            return false;
                        if (Math.Abs(a[2]-inclusiveRng[2])  > .0001f)
                            return false;
                        
                        return true;
                    });
            }
            catch(Exception e) 
            {
                throw new Exception(e.InnerException.Message);
            }
        }

        /// <summary>
        /// Tests that node type names are being converted correctly.
        /// </summary>
        [Test]
        public void TypeRenamingTests() {
            // Rename turns type names into display names and drops arity suffixes such as `1 and
            // `3. Func`3, a function of two arguments plus a result, becomes Fn2.
            Assert.IsTrue(TypeRenamer.Rename("any") == "Any",
                          "Failed to rename the type string correctly.");
            Assert.IsTrue(TypeRenamer.Rename("IArray`1") == "Array",
                          "Failed to rename the type string correctly.");
            Assert.IsTrue(TypeRenamer.Rename("INode") == "SceneNode",
                          "Failed to rename the type string correctly.");
            Assert.IsTrue(TypeRenamer.Rename("Func`3") == "Fn2",
                          "Failed to rename the type string correctly.");
            Assert.IsTrue(TypeRenamer.Rename("Single") == "Float",
                          "Failed to rename the type string correctly.");
            // Test that Vector3 and Color for the same input type have different gui displays.
            var v3 = ViperContext.OpContext.GetOp("Parameter: Vector3");
            // Vector3 and Color parameters share an input type but need distinct display names.
            // The same holds for String and Asset, and for Boolean and Signal, below.
            var color = ViperContext.OpContext.GetOp("Parameter: Color");
            Assert.IsTrue(v3.DisplayName != color.DisplayName);
            // Test that String and Asset for the same input type have different gui displays.
            var s = ViperContext.OpContext.GetOp("Parameter: String");
            var asset = ViperContext.OpContext.GetOp("Parameter: Asset");
            Assert.IsTrue(s.DisplayName != asset.DisplayName);
            // Test that Bool and Operation for the same input type have different gui displays.
            var b = ViperContext.OpContext.GetOp("Parameter: Boolean");
            var op = ViperContext.OpContext.GetOp("Parameter: Signal");
            Assert.IsTrue(b.DisplayName != op.DisplayName);
        }

        /// <summary>
        /// Tests that node type names are being displayed correctly.
        /// </summary>
        [Test]
        public void TypeDisplayTests() {
            // Load the xml to compare it with the code generate guis
            XElement root = XElement.Load(Main.OperatorMetaInfoXmlFile);
            if (root == null) {
                throw new Exception(
                    "Error in TypeDisplayTests: Failed to load operator xml file: " + Main.OperatorMetaInfoXmlFile);
            }
            var opsNodes = root.Elements("operator").ToList();
            // Create map of show names and test guis:
            var xmlOps = new Dictionary<string, string>();
            // Maps each identifier to its displayName from the operator elements. An element
            // lacking either child is skipped, and a repeated identifier keeps the last value.
            foreach (var opElem in opsNodes) {
                var identifier = opElem.Element("identifier");
                var identifierElem = opElem.Element("displayName");
                if (identifier != null && identifierElem != null) {
                    xmlOps[identifier.Value] = identifierElem.Value;
                }
            }
            // Check a few useful ops (for testing parameters,primitives,etc.) to make sure expected values match.
            ViperOp op1 = ViperContext.OpContext.GetOp("Parameter: IArray<INode>"); 
            // Indexing xmlOps throws if the op is missing from the XML, which also fails the test.
            Assert.AreEqual(xmlOps[op1.Identifier], op1.DisplayName);
            op1 = ViperContext.OpContext.GetOp("Parameter: IArray<Single>"); 
            Assert.AreEqual(xmlOps[op1.Identifier], op1.DisplayName);
            op1 = ViperContext.OpContext.GetOp("Parameter: Single"); 
            Assert.AreEqual(xmlOps[op1.Identifier], op1.DisplayName);
            op1 = ViperContext.OpContext.GetOp("Pass-through: any"); 
            Assert.AreEqual(xmlOps[op1.Identifier], op1.DisplayName);
            op1 = ViperContext.OpContext.GetOp("Pass-through: function0"); 
            Assert.AreEqual(xmlOps[op1.Identifier], op1.DisplayName);
            op1 = ViperContext.OpContext.GetOp("Pass-through: array"); 
            Assert.AreEqual(xmlOps[op1.Identifier], op1.DisplayName);
        }

        [Test]
        public void TestGenerateParameterOpsFromDatatype() {
            TestGenerateParameterOp(typeof(int));
            TestGenerateParameterOp(typeof(bool));
            TestGenerateParameterOp(typeof(string));
            TestGenerateParameterOp(typeof(float));
            TestGenerateParameterOp(typeof(Vector3));
            TestGenerateParameterOp(typeof(Texmap));
            TestGenerateParameterOp(typeof(INode));
            TestGenerateParameterOp(typeof(IArray<INode>));
            TestGenerateParameterOp(typeof(IArray<float>));
        }

        /// <summary>
        /// Builds the parameter identifier from the type's display string. The registered op must
        /// be a parameter op whose InputType is exactly that type.
        /// </summary>
        private static void TestGenerateParameterOp(System.Type type) {
            string identifier = Wrapper.GenerateParameterIdentifierFromType(Util.TypeStringDisplay(type));
            ViperOp newOp = ViperContext.OpContext.GetOp(identifier);
            Assert.IsTrue(newOp is ViperParameterBaseOp);
            Assert.IsTrue((newOp as ViperParameterBaseOp).InputType == type);
        }

        [Test]
        public void TestGenerateInputOpsFromDatatype() {
            TestGenerateInputOp(typeof(int));
            TestGenerateInputOp(typeof(float));
            TestGenerateInputOp(typeof(string));
            TestGenerateInputOp(typeof(bool));
            TestGenerateInputOp(typeof(Texmap));
            TestGenerateInputOp(typeof(System.Drawing.Bitmap));
            TestGenerateInputOp(typeof(INode));
            TestGenerateInputOp(typeof(Vector3));
            TestGenerateInputOp(typeof(TriMesh));
            TestGenerateInputOp(typeof(Line));
            TestGenerateInputOp(typeof(Ray));
            TestGenerateInputOp(typeof(Plane));
            TestGenerateInputOp(typeof(BoundingBox));
            TestGenerateInputOp(typeof(BoundingSphere));
            TestGenerateInputOp(typeof(BoundingFrustum));
            TestGenerateInputOp(typeof(Quaternion));
            TestGenerateInputOp(typeof(Matrix));
            TestGenerateInputOp(typeof(System.Random));
            TestGenerateInputOp(typeof(Face3));
            TestGenerateInputOp(typeof(Face4));
            TestGenerateInputOp(typeof(QuadMesh));
            TestGenerateInputOp(typeof(MapChannel));
            TestGenerateInputOp(typeof(Rectangle));
            TestGenerateInputOp(typeof(Edge));
            TestGenerateInputOp(typeof(RayTraceIntersection));
            TestGenerateInputOp(typeof(RayTraceScene));
            TestGenerateInputOp(typeof(World));
            TestGenerateInputOp(typeof(RigidBodyDynamics));
            TestGenerateInputOp(typeof(Constraint));
            TestGenerateInputOp(typeof(Spline));
            TestGenerateInputOp(typeof(ShapeObject));
            TestGenerateInputOp(typeof(ParticleObject));
            TestGenerateInputOp(typeof(Vector4));
            TestGenerateInputOp(typeof(VertexOctree));
            // Open generic definitions such as Func<> and IArray<> must also have input ops.
            TestGenerateInputOp(typeof(Func<>));
            TestGenerateInputOp(typeof(Func<,>));
            TestGenerateInputOp(typeof(Func<,,>));
            TestGenerateInputOp(typeof(Func<,,,>));
            TestGenerateInputOp(typeof(Tuple<,>));
            TestGenerateInputOp(typeof(Tuple<,,>));
            TestGenerateInputOp(typeof(Cache<>));
            TestGenerateInputOp(typeof(IArray<>));

            // A generic type should yield InputType as a generic
            string identifier = Wrapper.GenerateInputIdentifierFromType(Util.GenericTypeString);
            // The generic placeholder identifier must give an input op whose InputType is a
            // generic parameter rather than a concrete type.
            ViperOp newOp = ViperContext.OpContext.GetOp(identifier);
            Assert.IsTrue(newOp is ViperInputBaseOp);
            ViperInputBaseOp inputOp = newOp as ViperInputBaseOp;
            Assert.IsNotNull(inputOp);
            Assert.IsTrue(inputOp.InputType.IsGenericParameter);
        }

        /// <summary>
        /// Same lookup as above, for input ops. For a generic type only the generic definitions are
        /// compared, since the op's type and the requested one may differ in type arguments.
        /// </summary>
        private static void TestGenerateInputOp(System.Type type) {
            string identifier = Wrapper.GenerateInputIdentifierFromType(Util.TypeStringDisplay(type));
            ViperOp newOp = ViperContext.OpContext.GetOp(identifier);
            Assert.IsTrue(newOp is ViperInputBaseOp);
            ViperInputBaseOp inputOp = newOp as ViperInputBaseOp;
            Assert.IsNotNull(inputOp);

            // If generic, type will yield same generic defintion type
            if (type.IsGenericType)
            {
                Assert.IsTrue(inputOp.InputType.GetGenericTypeDefinition() == type.GetGenericTypeDefinition());    
            }
            // For non-generic types, opt type should straight match InputType
            else
            {
                Assert.IsTrue(inputOp.InputType == type);
            }
        }
        
        [Test]
        public void TestLoadSystemCompoundsOverUser() {
            // Copies the file of the first registered compound, unchanged, into the temp folder
            // under its identifier. Two files with identical content then compete for the same
            // name.
            var opToTest = ViperContext.GlobalContext.GetAllCompounds().First();
            var opName = opToTest.Identifier;
            // Load the original compound file as-is
            var compoundString = File.ReadAllText(opToTest.LoadingFileName);
            // Store the compound file in tmp
            var filepath = Path.Combine(Path.GetTempPath(), opName + ViperFileExtensions.Instance.CompoundFileExt);
            File.WriteAllText(filepath, compoundString);
            var sb = new StringBuilder();
            var filesToTest = new Dictionary<string, List<GraphXML>>();
            filesToTest.Add(opName, new List<GraphXML>{new GraphXML(filepath), new GraphXML(opToTest.LoadingFileName)});
            // FindHighestCompoundVersions resolves each name to one file. With equal content, the
            // result must be the system file the compound was loaded from, not the temp copy.
            var result = Main.FindHighestCompoundVersions(sb, filesToTest);
            Assert.IsTrue(result.Count == 1);
            Assert.IsTrue(result.ContainsKey(opName));
            Assert.IsTrue((result[opName].fileName == opToTest.LoadingFileName));
        }


        [Test]
        public void ClosestItemsTest() {
            var arr1 = TestFramework.Node("Array4", 
                new Vector3(1, 2, 3),
                new Vector3(2, 3, 4),
                new Vector3(3, 4, 5),
                new Vector3(4, 5, 6));

            var arr2 = TestFramework.Node("Array3",
                new Vector3(3, 4, 5),
                new Vector3(2, 3, 4),
                new Vector3(1, 2, 3));
            // The result must equal the items of arr1 that also appear in arr2. (4,5,6) has no
            // counterpart in arr2 and is not expected.
            IArray<Vector3> expectedResult = ImmutableArray.Create(
                new Vector3(1, 2, 3),
                new Vector3(2, 3, 4),
                new Vector3(3, 4, 5)
            );

            TestNode(TestFramework.Node("Closest Items", arr1, arr2),
                (IArray<Vector3> array) => ImmutableArray.CompareIArray(array, expectedResult));
        }   // ClosestItemsTest()
    }
}
