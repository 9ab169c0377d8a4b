using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ViperEngine.ViperServices
{
	/// <summary>
	/// The registry of operators, by identifier. Registering under an identifier already there replaces it.
	/// </summary>
	public class ViperContext
	{
		readonly Dictionary<string, ViperOp> ops = new Dictionary<string, ViperOp>();

		public static readonly ViperContext GlobalContext = new ViperContext();

		public static ViperContext OpContext
		{
			get { return GlobalContext; }
		}

		public void Register(ViperOp op)
		{
			ops[op.Identifier] = op;
		}

		/// <summary>
		/// Every public static method of the class is an operator.
		/// </summary>
		public void RegisterOperatorClass(Type type)
		{
			foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => !m.IsSpecialName))
				Register(new ViperMethodOp(method));
		}

		public ViperOp GetOp(string identifier)
		{
			ViperOp op;
			if (!ops.TryGetValue(identifier, out op))
				throw new KeyNotFoundException("No operator is registered as " + identifier);
			return op;
		}

		public Dictionary<string, ViperOp> GetAllOps()
		{
			return ops;
		}

		public IEnumerable<ViperCompound> GetAllCompounds()
		{
			return ops.Values.OfType<ViperCompound>();
		}
	}
}
