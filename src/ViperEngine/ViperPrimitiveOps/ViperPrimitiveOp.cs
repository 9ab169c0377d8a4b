/*
 * Primitive operators build a LINQ expression directly from their argument expressions instead of
 * calling a method. Each one passes the name of a private static stub to the base constructor, and
 * the stub's parameters and return type serve as the operator's signature. IsLazy marks inputs
 * from a given index onward as deferred. All yields the set that Main registers.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace ViperEngine.ViperPrimitiveOps
{
	/// <summary>
	/// An operator that compiles to an expression of its own instead of a call.
	/// </summary>
	public class ViperPrimitiveOp : ViperOp
	{
		/// <summary>
		/// Receives the argument expressions in input order and returns the expression for the
		/// whole node.
		/// </summary>
		readonly Func<Expression[], Expression> build;
		/// <summary>
		/// Inputs at this index and beyond are lazy; the default of int.MaxValue makes none of them
		/// lazy.
		/// </summary>
		readonly int firstLazyInput;

		public ViperPrimitiveOp(string identifier, string signatureName, Func<Expression[], Expression> build, int firstLazyInput = int.MaxValue)
			: base(identifier, typeof(ViperPrimitiveOp).GetMethod(signatureName, BindingFlags.NonPublic | BindingFlags.Static))
		{
			this.build = build;
			this.firstLazyInput = firstLazyInput;
			Category = "Primitives";
		}

		internal override bool IsLazy(int input)
		{
			return input >= firstLazyInput;
		}

		/// <summary>
		/// The node, state and cacheId are ignored; the result depends only on the argument
		/// expressions.
		/// </summary>
		internal override Expression Apply(ViperNode node, Expression state, Expression[] args, int cacheId)
		{
			return build(args);
		}

		/// <summary>
		/// These stubs only supply parameter and return types; calling one throws.
		/// </summary>
		static T Arithmetic<T>(T a, T b)
		{
			throw new NotIntendedTobeCalledException();
		}

		static bool Comparison<T>(T a, T b)
		{
			throw new NotIntendedTobeCalledException();
		}

		static bool Logic(bool a, bool b)
		{
			throw new NotIntendedTobeCalledException();
		}

		static T Condition<T>(bool condition, T whenTrue, T whenFalse)
		{
			throw new NotIntendedTobeCalledException();
		}

		static ViperPrimitiveOp Binary(string identifier, string signatureName, ExpressionType type)
		{
			// MakeBinary uses the argument types as they are, so both must support the operator.
			// For example, Add works on two ints but fails when building for an int and a string.
			return new ViperPrimitiveOp(identifier, signatureName, a => Expression.MakeBinary(type, a[0], a[1]));
		}

		/// <summary>
		/// Add, Subtract, Multiply, Divide, Modulo, the comparisons, Equal (on any type), AndAlso and If.
		/// </summary>
		public static IEnumerable<ViperPrimitiveOp> All()
		{
			yield return Binary("Add", "Arithmetic", ExpressionType.Add);
			yield return Binary("Subtract", "Arithmetic", ExpressionType.Subtract);
			yield return Binary("Multiply", "Arithmetic", ExpressionType.Multiply);
			yield return Binary("Divide", "Arithmetic", ExpressionType.Divide);
			yield return Binary("Modulo", "Arithmetic", ExpressionType.Modulo);
			yield return Binary("GreaterThan", "Comparison", ExpressionType.GreaterThan);
			yield return Binary("LessThan", "Comparison", ExpressionType.LessThan);
			yield return Binary("GreaterThanOrEqual", "Comparison", ExpressionType.GreaterThanOrEqual);
			yield return Binary("LessThanOrEqual", "Comparison", ExpressionType.LessThanOrEqual);
			// Calls EqualityComparer<T>.Default.Equals with T taken from the first argument's
			// type, so Equal works on any type, including those with no == operator.
			yield return new ViperPrimitiveOp("Equal", "Comparison", a => Expression.Call(
				Expression.Property(null, typeof(EqualityComparer<>).MakeGenericType(a[0].Type), "Default"), "Equals", null, a[0], a[1]));
			// A lazy index of 1 defers AndAlso's second input and both branches of If; AndAlso and
			// Condition expressions then evaluate only the side that is needed.
			yield return new ViperPrimitiveOp("AndAlso", "Logic", a => Expression.AndAlso(a[0], a[1]), 1);
			yield return new ViperPrimitiveOp("If", "Condition", a => Expression.Condition(a[0], a[1], a[2]), 1);
		}
	}
}
