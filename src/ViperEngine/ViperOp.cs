using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace ViperEngine
{
	/// <summary>
	/// Thrown by the methods that only give an operator its signature, when the engine supplies the value.
	/// </summary>
	public class NotIntendedTobeCalledException : Exception
	{
		public NotIntendedTobeCalledException()
			: base("This method only gives an operator its signature and is not meant to be called.")
		{
		}
	}

	/// <summary>
	/// An operator: an identifier, a display name, a category, a description and a signature, whose parameters are
	/// the operator's inputs and whose return type is its output.
	/// </summary>
	public abstract class ViperOp
	{
		protected ViperOp(string identifier, MethodInfo signature)
		{
			Identifier = identifier;
			DisplayName = identifier;
			Category = "";
			Description = "";
			Signature = signature;
		}

		public string Identifier { get; protected set; }
		public string DisplayName { get; set; }
		public string Category { get; set; }
		public string Description { get; set; }
		public MethodInfo Signature { get; protected set; }

		/// <summary>
		/// A signature starting with an InstanceState gets the call's state and the node's cache id before the inputs.
		/// </summary>
		internal bool TakesInstanceState
		{
			get { return Signature != null && Signature.GetParameters().FirstOrDefault()?.ParameterType == typeof(InstanceState); }
		}

		public virtual Type[] InputTypes
		{
			get { return Signature.GetParameters().Skip(TakesInstanceState ? 2 : 0).Select(p => p.ParameterType).ToArray(); }
		}

		public virtual Type OutputType
		{
			get { return Signature.ReturnType; }
		}

		/// <summary>
		/// Inputs that If and AndAlso evaluate only when they need them.
		/// </summary>
		internal virtual bool IsLazy(int input)
		{
			return false;
		}

		public ViperNode Instance()
		{
			return new ViperNode(this);
		}

		/// <summary>
		/// The expression of this operator applied to args, for a node typed by ViperGraph.
		/// </summary>
		internal virtual Expression Apply(ViperNode node, Expression state, Expression[] args, int cacheId)
		{
			var method = Signature.IsGenericMethodDefinition ? Signature.MakeGenericMethod(node.GenericArguments) : Signature;
			var all = TakesInstanceState ? new[] { state, Expression.Constant(cacheId) }.Concat(args).ToArray() : args;
			return Expression.Call(method, method.GetParameters().Select((p, i) => Convert(all[i], p.ParameterType)));
		}

		internal static Expression Convert(Expression e, Type type)
		{
			return e.Type == type ? e : Expression.Convert(e, type);
		}
	}

	/// <summary>
	/// An operator over a public static method, named after the method with its underscores as spaces.
	/// </summary>
	public class ViperMethodOp : ViperOp
	{
		public ViperMethodOp(MethodInfo method)
			: this(method, method.Name.Replace('_', ' '))
		{
		}

		public ViperMethodOp(MethodInfo method, string identifier)
			: base(identifier, method)
		{
			Category = method.DeclaringType.Name;
		}
	}

	/// <summary>
	/// A value that the engine supplies: a compound's input or a tool's parameter.
	/// </summary>
	public class ViperInputBaseOp : ViperOp
	{
		readonly Type inputType;

		public ViperInputBaseOp(string kind, string name, MethodInfo signature)
			: base(kind + ": " + name, signature)
		{
		}

		public ViperInputBaseOp(string kind, string name, Type inputType)
			: base(kind + ": " + name, null)
		{
			this.inputType = inputType;
			DisplayName = kind + ": " + (name == Util.Util.TypeStringDisplay(inputType) ? Util.TypeRenamer.Rename(inputType) : name);
			Category = kind + "s";
		}

		public virtual Type InputType
		{
			get { return inputType ?? Signature.ReturnType; }
		}

		public virtual ViperPassThroughOp PassThroughOp
		{
			get { return new ViperPassThroughOp(InputType); }
		}

		public override Type[] InputTypes
		{
			get { return Type.EmptyTypes; }
		}

		public override Type OutputType
		{
			get { return InputType; }
		}
	}

	/// <summary>
	/// A parameter of a tool, shown in the tool's UI.
	/// </summary>
	public class ViperParameterBaseOp : ViperInputBaseOp
	{
		public ViperParameterBaseOp(string name, Type inputType)
			: base("Parameter", name, inputType)
		{
		}
	}

	/// <summary>
	/// Gives back its input unchanged.
	/// </summary>
	public class ViperPassThroughOp : ViperOp
	{
		public ViperPassThroughOp(Type type)
			: base("Pass-through: " + Util.Util.TypeStringDisplay(type), null)
		{
			PassType = type;
			DisplayName = "Pass-through: " + Util.TypeRenamer.Rename(type);
			Category = "Pass-throughs";
		}

		public Type PassType { get; private set; }

		public override Type[] InputTypes
		{
			get { return new[] { PassType }; }
		}

		public override Type OutputType
		{
			get { return PassType; }
		}

		internal override Expression Apply(ViperNode node, Expression state, Expression[] args, int cacheId)
		{
			return args[0];
		}
	}

	public class ViperPassThroughOp<T> : ViperPassThroughOp
	{
		public ViperPassThroughOp()
			: base(typeof(T))
		{
		}
	}

	/// <summary>
	/// A constant value; written in graph files as text (see Parse and ToText).
	/// </summary>
	public class ViperConstant : ViperOp
	{
		public ViperConstant(object value)
			: this(value, value.GetType())
		{
		}

		public ViperConstant(object value, Type type)
			: base("Constant", null)
		{
			Value = value;
			ValueType = type;
		}

		public object Value { get; private set; }
		public Type ValueType { get; private set; }

		public override Type[] InputTypes
		{
			get { return Type.EmptyTypes; }
		}

		public override Type OutputType
		{
			get { return ValueType; }
		}

		internal override Expression Apply(ViperNode node, Expression state, Expression[] args, int cacheId)
		{
			return Expression.Constant(Value, ValueType);
		}

		public static ViperConstant CreateArrayConstant<T>(IArray<T> xs)
		{
			return new ViperConstant(xs, typeof(IArray<T>));
		}

		/// <summary>
		/// "[x,y,z]" is a Vector3, then a bool, an integer, a float; anything else is a string, without its
		/// surrounding quotes if it has them.
		/// </summary>
		public static ViperConstant Parse(string text)
		{
			var culture = CultureInfo.InvariantCulture;
			text = text.Trim();
			if (text.StartsWith("[") && text.EndsWith("]"))
			{
				var xyz = text.Trim('[', ']').Split(',').Select(s => float.Parse(s, culture)).ToArray();
				return new ViperConstant(new Vector3(xyz[0], xyz[1], xyz[2]));
			}
			bool b;
			if (bool.TryParse(text, out b))
				return new ViperConstant(b);
			int i;
			if (int.TryParse(text, NumberStyles.Integer, culture, out i))
				return new ViperConstant(i);
			float f;
			if (float.TryParse(text, NumberStyles.Float, culture, out f))
				return new ViperConstant(f);
			if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\""))
				text = text.Substring(1, text.Length - 2);
			return new ViperConstant(text);
		}

		/// <summary>
		/// The text that Parse reads back as the same value.
		/// </summary>
		public string ToText()
		{
			var culture = CultureInfo.InvariantCulture;
			if (Value is Vector3)
			{
				var v = (Vector3)Value;
				return string.Format(culture, "[{0:R},{1:R},{2:R}]", v.X, v.Y, v.Z);
			}
			if (Value is float)
			{
				var s = ((float)Value).ToString("R", culture);
				return s.All(c => char.IsDigit(c) || c == '-') ? s + ".0" : s;
			}
			if (Value is bool)
				return (bool)Value ? "true" : "false";
			if (Value is string)
				return "\"" + Value + "\"";
			return string.Format(culture, "{0}", Value);
		}
	}
}
