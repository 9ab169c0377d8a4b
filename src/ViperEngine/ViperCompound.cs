using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Autodesk.Sequences;
using ViperEngine.ViperServices;

namespace ViperEngine
{
	/// <summary>
	/// A graph used as an operator: its inputs are the graph's Input nodes, its output the root's value.
	/// Compounds are inlined where they are used.
	/// </summary>
	public class ViperCompound : ViperOp
	{
		Tuple<Type[], Type> signature;

		public ViperCompound(ViperGraph graph)
			: base(graph.Name, null)
		{
			Graph = graph;
			Category = "Compounds";
		}

		public ViperCompound(string name, ViperNode root)
			: this(new ViperGraph(root) { Name = name })
		{
		}

		public ViperGraph Graph { get; private set; }

		/// <summary>
		/// The file the compound was loaded from.
		/// </summary>
		public string LoadingFileName { get; set; }

		/// <summary>
		/// The graph's input and output types, its unresolved generics left as type variables.
		/// </summary>
		Tuple<Type[], Type> CompoundSignature
		{
			get
			{
				if (signature == null)
				{
					var inference = new TypeInference();
					inference.TypeNode(Graph.RootNode);
					signature = Tuple.Create(Graph.Inputs.Select(inference.Resolved).ToArray(), inference.Resolved(Graph.RootNode));
				}
				return signature;
			}
		}

		public override Type[] InputTypes
		{
			get { return CompoundSignature.Item1; }
		}

		public override Type OutputType
		{
			get { return CompoundSignature.Item2; }
		}

		/// <summary>
		/// A delegate Func&lt;InstanceState, P1..Pn, R&gt;, the Pi being the graph's Input and Parameter nodes.
		/// </summary>
		public Delegate Compile()
		{
			Graph.ProcessGraphTransformations();
			var state = Expression.Parameter(typeof(InstanceState), "state");
			var inputs = Graph.Inputs;
			var parameters = inputs.Select(n => Expression.Parameter(n.Type, n.Name)).ToList();
			var instance = new Dictionary<ViperNode, Expression>();
			for (int i = 0; i < inputs.Count; i++)
				instance[inputs[i]] = parameters[i];
			var body = new Compiler(state, null).Body(Graph.RootNode, instance, null);
			parameters.Insert(0, state);
			return Expression.Lambda(Expression.GetFuncType(parameters.Select(p => p.Type).Concat(new[] { body.Type }).ToArray()), body, parameters).Compile();
		}

		public static ViperCompound Load(string path)
		{
			return new ViperCompound(new GraphXML(path).LoadGraph()) { LoadingFileName = path };
		}

		/// <summary>
		/// Registers the compounds of the folder and its subfolders; with replaceRegistered false an operator
		/// already registered under a compound's name stays.
		/// </summary>
		public static void LoadAndRegisterCompounds(string directory, bool replaceRegistered)
		{
			LoadAndRegisterCompounds(Directory.GetFiles(directory, ViperFileExtensions.Instance.CompoundFilesFilter, SearchOption.AllDirectories)
				.Select(file => new GraphXML(file)), replaceRegistered);
		}

		/// <summary>
		/// Registers each compound after the compounds it uses: next comes one whose operators are all registered,
		/// else the first left, which fails on the operator that is missing.
		/// </summary>
		public static void LoadAndRegisterCompounds(IEnumerable<GraphXML> files, bool replaceRegistered)
		{
			var left = files.ToList();
			while (left.Count > 0)
			{
				var ops = ViperContext.GlobalContext.GetAllOps();
				var xml = left.FirstOrDefault(x => x.OperatorIdentifiers.All(ops.ContainsKey)) ?? left[0];
				left.Remove(xml);
				var compound = Load(xml.fileName);
				if (replaceRegistered || !ops.ContainsKey(compound.Identifier))
					ViperContext.GlobalContext.Register(compound);
			}
		}

		/// <summary>
		/// Builds expressions for typed nodes. Each node runs at most once per call of the function it is in:
		/// its value is kept in a variable with a flag that says it is there. Inlined compounds are keyed by
		/// the dictionary of their inputs. Each cache node gets one cache id for each inlined use of its graph.
		/// </summary>
		sealed class Compiler
		{
			readonly ParameterExpression state;
			readonly Dictionary<object, object> uses;
			readonly Dictionary<object, int> cacheIds;
			readonly List<ParameterExpression> variables = new List<ParameterExpression>();
			readonly Dictionary<Tuple<object, ViperNode>, Tuple<ParameterExpression, ParameterExpression>> slots =
				new Dictionary<Tuple<object, ViperNode>, Tuple<ParameterExpression, ParameterExpression>>();

			/// <summary>
			/// A compiler of the same call as parent, which shares its uses and cache ids.
			/// </summary>
			public Compiler(ParameterExpression state, Compiler parent)
			{
				this.state = state;
				uses = parent == null ? new Dictionary<object, object>() : parent.uses;
				cacheIds = parent == null ? new Dictionary<object, int>() : parent.cacheIds;
			}

			/// <summary>
			/// A function body that gives the node's value; preset, when given, fills the node's free slots.
			/// </summary>
			public Expression Body(ViperNode node, Dictionary<ViperNode, Expression> instance, Expression[] preset)
			{
				var code = new List<Expression>();
				var done = new HashSet<Tuple<object, ViperNode>>();
				code.Add(preset == null ? Value(node, instance, code, done) : Evaluate(node, instance, code, done, preset));
				return Expression.Block(variables, code);
			}

			Expression Value(ViperNode node, Dictionary<ViperNode, Expression> instance, List<Expression> code, HashSet<Tuple<object, ViperNode>> done)
			{
				if (node.Op is ViperConstant)
					return node.Op.Apply(node, state, null, 0);
				if (node.Op is ViperInputBaseOp)
					return instance[node];
				var key = Tuple.Create((object)instance, node);
				Tuple<ParameterExpression, ParameterExpression> slot;
				if (!slots.TryGetValue(key, out slot))
				{
					slots[key] = slot = Tuple.Create(Expression.Variable(node.Type), Expression.Variable(typeof(bool)));
					variables.Add(slot.Item1);
					variables.Add(slot.Item2);
				}
				if (done.Add(key))
				{
					var body = new List<Expression>();
					var value = node.IsFunction ? Function(node, instance) : Evaluate(node, instance, body, done, null);
					body.Add(Expression.Assign(slot.Item1, Convert(value, node.Type)));
					body.Add(Expression.Assign(slot.Item2, Expression.Constant(true)));
					code.Add(Expression.IfThen(Expression.Not(slot.Item2), Expression.Block(body)));
				}
				return slot.Item1;
			}

			Expression Function(ViperNode node, Dictionary<ViperNode, Expression> instance)
			{
				var parameters = node.FreeSlots.Select(i => Expression.Parameter(node.ParameterTypesAugmentedOperator[i])).ToArray();
				var preset = new Expression[node.Inputs.Count];
				int k = 0;
				foreach (var i in node.FreeSlots)
					preset[i] = parameters[k++];
				return Expression.Lambda(node.Type, new Compiler(state, this).Body(node, instance, preset), parameters);
			}

			/// <summary>
			/// The operator applied to the node's inputs, which are evaluated first, left to right.
			/// </summary>
			Expression Evaluate(ViperNode node, Dictionary<ViperNode, Expression> instance, List<Expression> code, HashSet<Tuple<object, ViperNode>> done, Expression[] preset)
			{
				var args = new Expression[node.Inputs.Count];
				for (int i = 0; i < args.Length; i++)
				{
					if (preset != null && preset[i] != null)
						args[i] = preset[i];
					else if (node.Op.IsLazy(i))
					{
						var branch = new List<Expression>();
						branch.Add(Value(node.Inputs[i], instance, branch, new HashSet<Tuple<object, ViperNode>>(done)));
						args[i] = Expression.Block(branch);
					}
					else
						args[i] = Value(node.Inputs[i], instance, code, done);
				}
				if (!node.Mapped.Contains(true))
					return Apply(node, instance, args, code, done);
				// Mapped: the operator runs on element i of each mapped input, the others as they are.
				var index = Expression.Parameter(typeof(int));
				var count = Enumerable.Range(0, args.Length).Where(i => node.Mapped[i]).Select(i => (Expression)Expression.Property(args[i], "Count"))
					.Aggregate((a, b) => Expression.Call(typeof(Math).GetMethod("Min", new[] { typeof(int), typeof(int) }), a, b));
				var elements = args.Select((a, i) => node.Mapped[i] ? Expression.Property(a, "Item", index) : a).ToArray();
				var inner = new Compiler(state, this);
				var elementCode = new List<Expression>();
				elementCode.Add(inner.Apply(node, instance, elements, elementCode, new HashSet<Tuple<object, ViperNode>>()));
				var select = typeof(ImmutableArray).GetMethods().First(m => m.Name == "Select" && m.GetParameters()[1].ParameterType.GetGenericArguments().Length == 2);
				return Expression.Call(select.MakeGenericMethod(typeof(int), node.ReturnType), Expression.Call(typeof(ImmutableArray).GetMethod("Range"), count),
					Expression.Lambda(Expression.Block(inner.variables, elementCode), index));
			}

			/// <summary>
			/// A compound is inlined: the inner graph, typed for these inputs, is compiled in place. A use is keyed
			/// by the use it is in and its node, the same for every branch and function that reaches it.
			/// </summary>
			Expression Apply(ViperNode node, Dictionary<ViperNode, Expression> outer, Expression[] args, List<Expression> code, HashSet<Tuple<object, ViperNode>> done)
			{
				object use;
				var key = Tuple.Create(uses.TryGetValue(outer, out use) ? use : outer, node);
				var compound = node.Op as ViperCompound;
				if (compound == null)
				{
					if (!cacheIds.ContainsKey(key))
						cacheIds[key] = cacheIds.Count;
					return node.Op.Apply(node, state, args, cacheIds[key]);
				}
				var inputs = compound.Graph.Inputs;
				compound.Graph.ProcessGraphTransformations(args.Select(a => a.Type).ToArray());
				var instance = new Dictionary<ViperNode, Expression>();
				uses[instance] = key;
				for (int i = 0; i < inputs.Count; i++)
					instance[inputs[i]] = ((ViperInputBaseOp)inputs[i].Op).PassThroughOp.Apply(inputs[i], state, new[] { args[i] }, 0);
				return Value(compound.Graph.RootNode, instance, code, done);
			}
		}
	}
}
