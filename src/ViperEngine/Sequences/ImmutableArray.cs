using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Sequences
{
	/// <summary>
	/// A read-only sequence with a count and random access.
	/// </summary>
	public interface IArray<T> : IEnumerable<T>
	{
		int Count { get; }
		T this[int index] { get; }
	}

	/// <summary>
	/// Creates and transforms IArray values; every operation returns a new array and leaves its inputs as they are.
	/// </summary>
	public static class ImmutableArray
	{
		sealed class ArrayBuffer<T> : IArray<T>
		{
			readonly T[] items;

			public ArrayBuffer(T[] items)
			{
				this.items = items;
			}

			public int Count
			{
				get { return items.Length; }
			}

			public T this[int index]
			{
				get { return items[index]; }
			}

			public IEnumerator<T> GetEnumerator()
			{
				return ((IEnumerable<T>)items).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return items.GetEnumerator();
			}
		}

		public static IArray<T> Create<T>(params T[] xs)
		{
			return new ArrayBuffer<T>((T[])xs.Clone());
		}

		/// <summary>
		/// Preferred over the params form, so that a list or a grouping becomes an array of its items.
		/// </summary>
		[OverloadResolutionPriority(1)]
		public static IArray<T> ToIArray<T>(IEnumerable<T> xs)
		{
			return xs as IArray<T> ?? new ArrayBuffer<T>(xs.ToArray());
		}

		public static IArray<T> ToIArray<T>(params T[] xs)
		{
			return Create(xs);
		}

		public static List<T> ToList<T>(IArray<T> xs)
		{
			return new List<T>(xs);
		}

		public static IArray<int> Range(int count)
		{
			return new ArrayBuffer<int>(Enumerable.Range(0, Math.Max(count, 0)).ToArray());
		}

		/// <summary>
		/// count evenly spaced values from min to max, both ends included.
		/// </summary>
		public static IArray<float> RangeInclusiveFloat(int count, float min, float max)
		{
			return Select(Range(count), i => count == 1 ? min : min + (max - min) * i / (count - 1));
		}

		public static IArray<T> Repeat<T>(T x, int count)
		{
			return new ArrayBuffer<T>(Enumerable.Repeat(x, Math.Max(count, 0)).ToArray());
		}

		public static IArray<T> Reverse<T>(IArray<T> xs)
		{
			return new ArrayBuffer<T>(xs.Reverse().ToArray());
		}

		public static IArray<U> Select<T, U>(IArray<T> xs, Func<T, U> f)
		{
			return new ArrayBuffer<U>(xs.Select(f).ToArray());
		}

		public static IArray<U> Select<T, U>(IArray<T> xs, Func<T, int, U> f)
		{
			return new ArrayBuffer<U>(xs.Select(f).ToArray());
		}

		public static IArray<T> OrderBy<T>(IArray<T> xs)
		{
			return new ArrayBuffer<T>(xs.OrderBy(x => x).ToArray());
		}

		public static T First<T>(IArray<T> xs)
		{
			return xs[0];
		}

		public static A Aggregate<T, A>(IArray<T> xs, A init, Func<A, T, A> f)
		{
			return Enumerable.Aggregate(xs, init, f);
		}

		public static T Aggregate<T>(IArray<T> xs, Func<T, T, T> f)
		{
			return Enumerable.Aggregate(xs, f);
		}

		public static bool All(IArray<bool> xs)
		{
			return xs.All(x => x);
		}

		/// <summary>
		/// True when both hold equal items in the same order; either may be a plain sequence.
		/// </summary>
		public static bool CompareIArray<T>(IEnumerable<T> xs, IEnumerable<T> ys)
		{
			return xs.SequenceEqual(ys);
		}
	}
}
