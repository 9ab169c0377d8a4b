using System;
using System.Collections;
using System.Linq;
using ViperEngine;

namespace RunTool
{
	/// <summary>
	/// Does the host application's part: registers the operators, loads a tool, compiles it and runs it with its
	/// parameters' values, given in order after the tool's path and parsed as constants are.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			Viper3dsMaxBridge.Main.RegisterOperatorsWithViper(true);
			var function = new ViperCompound(new ProceduralAsset(args[0]).Graph).Compile();
			var types = function.GetType().GetGenericArguments();
			var values = args.Skip(1).Select((a, i) => Convert.ChangeType(ViperConstant.Parse(a).Value, types[i + 1]));
			var result = function.DynamicInvoke(new object[] { new InstanceState() }.Concat(values).ToArray());
			Console.WriteLine(result is IEnumerable && !(result is string) ? string.Join(" ", ((IEnumerable)result).Cast<object>()) : result);
		}
	}
}
