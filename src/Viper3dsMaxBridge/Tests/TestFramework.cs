using System;
using System.Diagnostics;
using ViperEngine;
using ViperEngine.Util;

namespace Viper3dsMaxBridge.Tests
{
	/// <summary>
	/// The bridge's tests run on every registered operator and the system compounds.
	/// </summary>
	public class TestFramework : ViperTestFramework
	{
		public static string ViperBaseDirectory
		{
			get { return Main.ViperBaseDirectory; }
		}

		public static string CompoundsDirectory
		{
			get { return Main.CompoundsDirectory; }
		}

		public static string ToolsDirectory
		{
			get { return Main.ToolsDirectory; }
		}

		public static void TestSetup()
		{
			Main.RegisterOperatorsWithViper(true);
		}

		public static void CompileAndValidateAsset(string file)
		{
			new ViperCompound(new ProceduralAsset(file).Graph).Compile();
		}
	}

	public static class Performance
	{
		/// <summary>
		/// Runs both functions, prints both times and compares their results.
		/// </summary>
		public static bool CompareFunction<A, B>(string name, Func<A> first, Func<B> second, Func<A, B, bool> compare)
		{
			var watch = Stopwatch.StartNew();
			var a = first();
			var firstTime = watch.Elapsed;
			watch.Restart();
			var b = second();
			Console.WriteLine("{0}: {1} ms, then {2} ms", name, firstTime.TotalMilliseconds, watch.Elapsed.TotalMilliseconds);
			return compare(a, b);
		}
	}
}
