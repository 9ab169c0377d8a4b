using System;
using System.Collections.Generic;
using System.Linq;

namespace ViperEngine
{
	/// <summary>
	/// An instance of an operator in a graph: its inputs in order (null for a slot left free), a name for a
	/// parameter or an input, and the types that ViperGraph.ProcessGraphTransformations gives it.
	/// </summary>
	public class ViperNode
	{
		public ViperNode(ViperOp op)
		{
			Op = op;
			Inputs = new List<ViperNode>(new ViperNode[op.InputTypes.Length]);
		}

		public int Id { get; set; }
		public ViperOp Op { get; private set; }
		public List<ViperNode> Inputs { get; private set; }
		public string Name { get; set; }

		/// <summary>
		/// A function value: its free slots become the function's parameters and its connected inputs are
		/// evaluated at each call.
		/// </summary>
		public bool IsFunction { get; set; }

		/// <summary>
		/// The operator's parameter types as this node uses them; unresolved generic parameters stay generic.
		/// </summary>
		public Type[] ParameterTypesAugmentedOperator { get; internal set; }

		/// <summary>
		/// The operator's result type as this node uses it.
		/// </summary>
		public Type ReturnType { get; internal set; }

		/// <summary>
		/// The type of the node's value: a function type for a function value, an array of ReturnType when an
		/// input is mapped.
		/// </summary>
		public Type Type { get; internal set; }

		/// <summary>
		/// Inputs that get an array of what the operator takes: the operator runs on each element.
		/// </summary>
		public bool[] Mapped { get; internal set; }

		internal Type[] GenericArguments { get; set; }

		internal IEnumerable<int> FreeSlots
		{
			get { return Enumerable.Range(0, Inputs.Count).Where(i => Inputs[i] == null); }
		}
	}
}
