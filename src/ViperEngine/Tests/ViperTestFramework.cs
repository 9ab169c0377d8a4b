using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using ViperEngine.ViperServices;

namespace ViperEngine.Util
{
	/// <summary>
	/// A node handed to another as a function value.
	/// </summary>
	public class FunctionValue
	{
		public ViperNode Node { get; set; }
	}

	/// <summary>
	/// Builds graphs from registered operators and checks what they compute.
	/// </summary>
	public class ViperTestFramework
	{
		static readonly SortedSet<string> testedOperators = new SortedSet<string>();

		public static int NextId = 1;

		public static string AssemblyDirectory
		{
			get { return Path.GetDirectoryName(typeof(ViperTestFramework).Assembly.Location); }
		}

		static ViperNode Create(string opName, object[] args)
		{
			var node = ViperContext.OpContext.GetOp(opName).Instance();
			node.Id = NextId++;
			testedOperators.Add(opName);
			for (int i = 0; i < args.Length; i++)
				node.Inputs[i] = Input(args[i]);
			return node;
		}

		/// <summary>
		/// A node, a function value, null (a free slot) or a plain value, which becomes a constant.
		/// </summary>
		static ViperNode Input(object arg)
		{
			if (arg == null || arg is ViperNode)
				return (ViperNode)arg;
			if (arg is FunctionValue)
				return ((FunctionValue)arg).Node;
			var constant = new ViperConstant(arg).Instance();
			constant.Id = NextId++;
			return constant;
		}

		public static ViperNode Node(string opName, params object[] args)
		{
			return Create(opName, args);
		}

		/// <summary>
		/// A function value: a null argument, or one not given, is a parameter of the function.
		/// </summary>
		public static FunctionValue Fxn(string opName, params object[] args)
		{
			var node = Create(opName, args);
			node.IsFunction = true;
			return new FunctionValue { Node = node };
		}

		public static ViperNode Param(string typeName, string name)
		{
			var node = Create(Wrapper.GenerateParameterIdentifierFromType(typeName), new object[0]);
			node.Name = name;
			return node;
		}

		public static ViperNode Constant(string text)
		{
			var node = ViperConstant.Parse(text).Instance();
			node.Id = NextId++;
			return node;
		}

		public static ViperCompound Compound(string name, ViperNode node)
		{
			return new ViperCompound(name, node);
		}

		public static Delegate CompileNode(ViperNode node)
		{
			return Compound("test", node).Compile();
		}

		/// <summary>
		/// Saves the compound to a temporary file, loads it back and compiles what was loaded.
		/// </summary>
		public static Delegate SaveAndCompileCompound(ViperCompound compound)
		{
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ViperFileExtensions.Instance.CompoundFileExt);
			GraphXML.Save(compound.Graph, path);
			try
			{
				return ViperCompound.Load(path).Compile();
			}
			finally
			{
				File.Delete(path);
			}
		}

		static object Run(ViperNode node)
		{
			return CompileNode(node).DynamicInvoke(new InstanceState());
		}

		/// <summary>
		/// A sequence expectation is compared item by item with the array that the node gives.
		/// </summary>
		public static void TestNode<T>(ViperNode node, T expected)
		{
			var result = Run(node);
			if (expected is IEnumerable && !(expected is string))
				Assert.IsTrue(((IEnumerable)expected).Cast<object>().SequenceEqual(((IEnumerable)result).Cast<object>()),
					"Expected [{0}] but was [{1}]", string.Join(", ", ((IEnumerable)expected).Cast<object>()), string.Join(", ", ((IEnumerable)result).Cast<object>()));
			else
				Assert.AreEqual(expected, result);
		}

		public static void TestNode<T>(ViperNode node, Func<T, bool> predicate)
		{
			Assert.IsTrue(predicate((T)Run(node)));
		}

		public static bool ArrayCompare<T>(IEnumerable<T> xs, IEnumerable<T> ys, Func<T, T, bool> equal)
		{
			return xs.Count() == ys.Count() && xs.Zip(ys, equal).All(x => x);
		}

		public static void LogTestedOperators(TextWriter writer)
		{
			writer.WriteLine("Tested operators: " + string.Join(", ", testedOperators));
		}
	}
}
