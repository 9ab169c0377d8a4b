using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using Autodesk.Sequences;

namespace ViperEngine
{
	/// <summary>
	/// A graph of nodes with one output node.
	/// </summary>
	public class ViperGraph
	{
		public ViperGraph(ViperNode root)
		{
			RootNode = root;
			ContentId = Guid.NewGuid();
			Version = 1;
		}

		public ViperNode RootNode { get; private set; }
		public string Name { get; set; }
		public Guid ContentId { get; set; }
		public int Version { get; set; }

		/// <summary>
		/// Every node reached from the root, depth-first, inputs left to right.
		/// </summary>
		public List<ViperNode> Nodes
		{
			get
			{
				var nodes = new List<ViperNode>();
				Visit(RootNode, new HashSet<ViperNode>(), nodes);
				return nodes;
			}
		}

		/// <summary>
		/// The input and parameter nodes, in the order of the compiled delegate's parameters.
		/// </summary>
		public List<ViperNode> Inputs
		{
			get { return Nodes.Where(n => n.Op is ViperInputBaseOp).ToList(); }
		}

		static void Visit(ViperNode node, HashSet<ViperNode> seen, List<ViperNode> nodes)
		{
			if (node == null || !seen.Add(node))
				return;
			nodes.Add(node);
			foreach (var input in node.Inputs)
				Visit(input, seen, nodes);
		}

		/// <summary>
		/// Types every node, keeping the root.
		/// </summary>
		public void ProcessGraphTransformations()
		{
			ProcessGraphTransformations(null);
		}

		/// <summary>
		/// inputTypes, when given, are the types of Inputs, as an outer graph hands them to an inlined compound.
		/// </summary>
		internal void ProcessGraphTransformations(Type[] inputTypes)
		{
			var inference = new TypeInference();
			if (inputTypes != null)
				inference.Seed(Inputs, inputTypes);
			inference.TypeNode(RootNode);
			inference.Finish();
		}
	}

	/// <summary>
	/// Unifies each node's signature with the types of its arguments. Each node gets its own type variables,
	/// fresh types standing for its operator's generic parameters.
	/// </summary>
	internal class TypeInference
	{
		static readonly ModuleBuilder module = AssemblyBuilder.DefineDynamicAssembly(
			new AssemblyName("ViperTypeVariables"), AssemblyBuilderAccess.Run).DefineDynamicModule("ViperTypeVariables");
		static readonly Dictionary<Type, Type> origins = new Dictionary<Type, Type>();

		Dictionary<Type, Type> bindings = new Dictionary<Type, Type>();
		readonly Dictionary<ViperNode, Type> types = new Dictionary<ViperNode, Type>();
		readonly Dictionary<ViperNode, Tuple<Type[], Type, Dictionary<Type, Type>, bool[]>> signatures =
			new Dictionary<ViperNode, Tuple<Type[], Type, Dictionary<Type, Type>, bool[]>>();
		readonly Dictionary<ViperNode, Type> seeds = new Dictionary<ViperNode, Type>();

		static bool IsVariable(Type t)
		{
			lock (origins)
				return t.IsGenericParameter || origins.ContainsKey(t);
		}

		static Type Fresh(Type origin)
		{
			lock (origins)
			{
				var v = module.DefineType("T" + origins.Count, TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed).CreateType();
				Type first;
				origins[v] = origins.TryGetValue(origin, out first) ? first : origin;
				return v;
			}
		}

		static Type Substitute(Type t, Dictionary<Type, Type> map)
		{
			Type v;
			if (IsVariable(t))
			{
				if (!map.TryGetValue(t, out v))
					map[t] = v = Fresh(t);
				return v;
			}
			if (!t.IsGenericType)
				return t;
			return t.GetGenericTypeDefinition().MakeGenericType(t.GetGenericArguments().Select(a => Substitute(a, map)).ToArray());
		}

		Type Resolve(Type t)
		{
			Type b;
			if (bindings.TryGetValue(t, out b))
				return Resolve(b);
			if (!t.IsGenericType || t.IsGenericTypeDefinition)
				return t;
			return t.GetGenericTypeDefinition().MakeGenericType(t.GetGenericArguments().Select(Resolve).ToArray());
		}

		/// <summary>
		/// The resolved type with the variables left over turned back into the generic parameters they stand for.
		/// </summary>
		Type Final(Type t)
		{
			t = Resolve(t);
			Type origin;
			lock (origins)
				if (origins.TryGetValue(t, out origin))
					return origin;
			if (!t.IsGenericType || t.IsGenericTypeDefinition)
				return t;
			return t.GetGenericTypeDefinition().MakeGenericType(t.GetGenericArguments().Select(Final).ToArray());
		}

		bool Unify(Type parameter, Type argument)
		{
			parameter = Resolve(parameter);
			argument = Resolve(argument);
			if (parameter == argument)
				return true;
			if (IsVariable(parameter))
				bindings[parameter] = argument;
			else if (IsVariable(argument))
				bindings[argument] = parameter;
			else if (parameter.IsGenericType && argument.IsGenericType && parameter.GetGenericTypeDefinition() == argument.GetGenericTypeDefinition())
				return parameter.GetGenericArguments().Zip(argument.GetGenericArguments(), Unify).All(x => x);
			else
				return parameter.IsAssignableFrom(argument);
			return true;
		}

		/// <summary>
		/// Unifies, or leaves the bindings as they were.
		/// </summary>
		bool TryUnify(Type parameter, Type argument)
		{
			var saved = new Dictionary<Type, Type>(bindings);
			if (Unify(parameter, argument))
				return true;
			bindings = saved;
			return false;
		}

		public void Seed(List<ViperNode> inputs, Type[] inputTypes)
		{
			for (int i = 0; i < inputs.Count; i++)
				seeds[inputs[i]] = inputTypes[i];
		}

		/// <summary>
		/// The type of the node's value, its inputs typed first.
		/// </summary>
		public Type TypeNode(ViperNode node)
		{
			Type known;
			if (types.TryGetValue(node, out known))
				return known;
			var op = node.Op;
			var map = new Dictionary<Type, Type>();
			var inputs = op.InputTypes.Select(t => Substitute(t, map)).ToArray();
			var output = Substitute(op.OutputType, map);
			Type seed;
			if (seeds.TryGetValue(node, out seed) && !TryUnify(output, seed))
				throw new InvalidOperationException(op.Identifier + " cannot take a " + Util.Util.SimpleTypeString(seed));
			var mapped = new bool[inputs.Length];
			for (int i = 0; i < inputs.Length; i++)
			{
				var input = node.Inputs[i];
				if (input == null)
				{
					if (!node.IsFunction)
						throw new InvalidOperationException("Input " + i + " of " + op.Identifier + " is not connected.");
					continue;
				}
				var argument = TypeNode(input);
				if (TryUnify(inputs[i], argument))
					continue;
				var resolved = Resolve(argument);
				if (resolved.IsGenericType && resolved.GetGenericTypeDefinition() == typeof(IArray<>) && TryUnify(inputs[i], resolved.GetGenericArguments()[0]))
				{
					mapped[i] = true;
					continue;
				}
				throw new InvalidOperationException(string.Format("Input {0} of {1} takes {2}, not {3}.", i, op.Identifier,
					Util.Util.SimpleTypeString(Final(inputs[i])), Util.Util.SimpleTypeString(Final(argument))));
			}
			var type = mapped.Contains(true) ? typeof(IArray<>).MakeGenericType(output) : output;
			if (node.IsFunction)
				type = Expression.GetFuncType(node.FreeSlots.Select(i => inputs[i]).Concat(new[] { type }).ToArray());
			types[node] = type;
			signatures[node] = Tuple.Create(inputs, output, map, mapped);
			return type;
		}

		/// <summary>
		/// The node's type as far as it is known, its variables left as they are.
		/// </summary>
		public Type Resolved(ViperNode node)
		{
			return Resolve(types[node]);
		}

		/// <summary>
		/// Writes the types into the nodes.
		/// </summary>
		public void Finish()
		{
			foreach (var pair in signatures)
			{
				var node = pair.Key;
				var signature = node.Op.Signature;
				node.ParameterTypesAugmentedOperator = pair.Value.Item1.Select(Final).ToArray();
				node.ReturnType = Final(pair.Value.Item2);
				node.Type = Final(types[node]);
				node.Mapped = pair.Value.Item4;
				if (signature != null && signature.IsGenericMethodDefinition)
					node.GenericArguments = signature.GetGenericArguments().Select(g => pair.Value.Item3.ContainsKey(g) ? Final(pair.Value.Item3[g]) : g).ToArray();
			}
		}
	}
}
