using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace ViperMaxOperators
{
	/// <summary>
	/// Array operators. Each returns a new array and leaves its inputs unchanged.
	/// </summary>
	public static class ArrayOps
	{
		public static A Aggregate<T, A>(IArray<T> xs, A init, Func<A, T, A> f)
		{
			return ImmutableArray.Aggregate(xs, init, f);
		}

		public static IArray<T> Append<T>(IArray<T> xs, T x)
		{
			return ImmutableArray.ToIArray(xs.Append(x));
		}

		public static IArray<T> Prepend<T>(IArray<T> xs, T x)
		{
			return ImmutableArray.ToIArray(xs.Prepend(x));
		}

		public static IArray<T> Array2<T>(T a, T b)
		{
			return ImmutableArray.Create(a, b);
		}

		public static IArray<T> Array3<T>(T a, T b, T c)
		{
			return ImmutableArray.Create(a, b, c);
		}

		public static IArray<T> Array4<T>(T a, T b, T c, T d)
		{
			return ImmutableArray.Create(a, b, c, d);
		}

		public static IArray<T> ArrayOf<T>(T x, int count)
		{
			return ImmutableArray.Repeat(x, count);
		}

		/// <summary>
		/// Calls f count times, in order.
		/// </summary>
		public static IArray<T> ArrayOfFunction<T>(Func<T> f, int count)
		{
			return ImmutableArray.Select(ImmutableArray.Range(count), i => f());
		}

		public static IArray<T> Unit<T>(T x)
		{
			return ImmutableArray.Create(x);
		}

		public static T At<T>(IArray<T> xs, int index)
		{
			return xs[index];
		}

		public static T First<T>(IArray<T> xs)
		{
			return ImmutableArray.First(xs);
		}

		public static T Last<T>(IArray<T> xs)
		{
			return xs[xs.Count - 1];
		}

		public static int LastIndex<T>(IArray<T> xs)
		{
			return xs.Count - 1;
		}

		public static int Count<T>(IArray<T> xs)
		{
			return xs.Count;
		}

		public static IArray<int> Indices<T>(IArray<T> xs)
		{
			return ImmutableArray.Range(xs.Count);
		}

		public static IArray<int> Range(int count)
		{
			return ImmutableArray.Range(count);
		}

		/// <summary>
		/// Element by element, as long as the shorter array.
		/// </summary>
		public static IArray<V> Combine<T, U, V>(IArray<T> xs, IArray<U> ys, Func<T, U, V> f)
		{
			return ImmutableArray.ToIArray(xs.Zip(ys, f));
		}

		public static IArray<V> ParallelCombine<T, U, V>(IArray<T> xs, IArray<U> ys, Func<T, U, V> f)
		{
			var r = new V[Math.Min(xs.Count, ys.Count)];
			Parallel.For(0, r.Length, i => r[i] = f(xs[i], ys[i]));
			return ImmutableArray.ToIArray(r);
		}

		public static IArray<T> ChooseMaximums<T>(IArray<T> xs, IArray<T> ys)
		{
			return Combine(xs, ys, MathOps.Greater);
		}

		public static IArray<T> ChooseMinimums<T>(IArray<T> xs, IArray<T> ys)
		{
			return Combine(xs, ys, MathOps.Lesser);
		}

		public static IArray<T> Concatenate<T>(IArray<T> xs, IArray<T> ys)
		{
			return ImmutableArray.ToIArray(xs.Concat(ys));
		}

		public static IArray<T> Take<T>(IArray<T> xs, int count)
		{
			return ImmutableArray.ToIArray(xs.Take(count));
		}

		public static IArray<T> Skip<T>(IArray<T> xs, int count)
		{
			return ImmutableArray.ToIArray(xs.Skip(count));
		}

		public static IArray<T> SkipOne<T>(IArray<T> xs)
		{
			return Skip(xs, 1);
		}

		public static IArray<T> DropLast<T>(IArray<T> xs)
		{
			return Take(xs, xs.Count - 1);
		}

		public static IArray<T> Slice<T>(IArray<T> xs, int start, int count)
		{
			return ImmutableArray.ToIArray(xs.Skip(start).Take(count));
		}

		/// <summary>
		/// Consecutive slices of the given size; the last one may be shorter.
		/// </summary>
		public static IArray<IArray<T>> Slices<T>(IArray<T> xs, int size)
		{
			return ImmutableArray.Select(ImmutableArray.Range((xs.Count + size - 1) / size), i => Slice(xs, i * size, size));
		}

		/// <summary>
		/// Every step-th element from start on.
		/// </summary>
		public static IArray<T> Stride<T>(IArray<T> xs, int start, int step)
		{
			return ImmutableArray.ToIArray(xs.Skip(start).Where((x, i) => i % step == 0));
		}

		public static IArray<T> Filter<T>(IArray<T> xs, Func<T, bool> f)
		{
			return ImmutableArray.ToIArray(xs.Where(f));
		}

		public static IArray<U> Map<T, U>(IArray<T> xs, Func<T, U> f)
		{
			return ImmutableArray.Select(xs, f);
		}

		/// <summary>
		/// f gets each element and its index.
		/// </summary>
		public static IArray<U> MapWithIndexes<T, U>(IArray<T> xs, Func<T, int, U> f)
		{
			return ImmutableArray.Select(xs, f);
		}

		public static IArray<U> ParallelMap<T, U>(IArray<T> xs, Func<T, U> f)
		{
			var r = new U[xs.Count];
			Parallel.For(0, r.Length, i => r[i] = f(xs[i]));
			return ImmutableArray.ToIArray(r);
		}

		public static IArray<U> FlatMap<T, U>(IArray<T> xs, Func<T, IArray<U>> f)
		{
			return ImmutableArray.ToIArray(xs.SelectMany(x => f(x)));
		}

		public static IArray<T> Flatten<T>(IArray<IArray<T>> xss)
		{
			return ImmutableArray.ToIArray(xss.SelectMany(xs => xs));
		}

		/// <summary>
		/// init, next(init), next(next(init)), ... for as long as keep holds.
		/// </summary>
		public static IArray<T> Generate<T>(T init, Func<T, bool> keep, Func<T, T> next)
		{
			var r = new List<T>();
			for (var x = init; keep(x); x = next(x))
				r.Add(x);
			return ImmutableArray.ToIArray(r);
		}

		/// <summary>
		/// The first count values of init, next(init), next(next(init)), ...
		/// </summary>
		public static IArray<T> GenerateN<T>(T init, int count, Func<T, T> next)
		{
			var r = new T[Math.Max(count, 0)];
			for (var i = 0; i < r.Length; i++)
				r[i] = i == 0 ? init : next(r[i - 1]);
			return ImmutableArray.ToIArray(r);
		}

		/// <summary>
		/// The index of the first largest element.
		/// </summary>
		public static int IndexOfMaximum<T>(IArray<T> xs)
		{
			return IndexOfBest(xs, 1);
		}

		/// <summary>
		/// The index of the first smallest element.
		/// </summary>
		public static int IndexOfMinimum<T>(IArray<T> xs)
		{
			return IndexOfBest(xs, -1);
		}

		static int IndexOfBest<T>(IArray<T> xs, int sign)
		{
			var best = 0;
			for (var i = 1; i < xs.Count; i++)
				if (sign * Comparer<T>.Default.Compare(xs[i], xs[best]) > 0)
					best = i;
			return best;
		}

		public static T MaximumElement<T>(IArray<T> xs)
		{
			return xs[IndexOfMaximum(xs)];
		}

		public static T MinimumElement<T>(IArray<T> xs)
		{
			return xs[IndexOfMinimum(xs)];
		}

		/// <summary>
		/// The array { minimum, maximum }.
		/// </summary>
		public static IArray<T> MinAndMaxElement<T>(IArray<T> xs)
		{
			return ImmutableArray.Create(MinimumElement(xs), MaximumElement(xs));
		}

		/// <summary>
		/// Puts x at index, shifting the elements from there on.
		/// </summary>
		public static IArray<T> Insert<T>(IArray<T> xs, T x, int index)
		{
			return ImmutableArray.ToIArray(xs.Take(index).Append(x).Concat(xs.Skip(index)));
		}

		public static IArray<T> SetValue<T>(IArray<T> xs, int index, T x)
		{
			return ImmutableArray.Select(xs, (y, i) => i == index ? x : y);
		}

		/// <summary>
		/// The distinct elements, sorted ascending.
		/// </summary>
		public static IArray<T> RemoveDuplicates<T>(IArray<T> xs)
		{
			return ImmutableArray.ToIArray(xs.Distinct().Order());
		}

		public static IArray<T> Reverse<T>(IArray<T> xs)
		{
			return ImmutableArray.Reverse(xs);
		}

		/// <summary>
		/// True when the element at index equals the one before it (false at index 0).
		/// </summary>
		public static bool SameAsPreviousElement<T>(int index, IArray<T> xs)
		{
			return index > 0 && EqualityComparer<T>.Default.Equals(xs[index], xs[index - 1]);
		}

		/// <summary>
		/// The elements at the given indices, in their order.
		/// </summary>
		public static IArray<T> SelectByIndex<T>(IArray<T> xs, IArray<int> indices)
		{
			return ImmutableArray.Select(indices, i => xs[i]);
		}

		public static IArray<T> Sort<T>(IArray<T> xs)
		{
			return ImmutableArray.OrderBy(xs);
		}

		/// <summary>
		/// The indices of the elements in ascending order of their values (stable on ties).
		/// </summary>
		public static IArray<int> SortedIndices<T>(IArray<T> xs)
		{
			return ImmutableArray.ToIArray(Enumerable.Range(0, xs.Count).OrderBy(i => xs[i]));
		}

		public static int Sum(IArray<int> xs)
		{
			return xs.Sum();
		}

		/// <summary>
		/// Each element paired with its index (PairItem2).
		/// </summary>
		public static IArray<Tuple<T, int>> ZipWithIndices<T>(IArray<T> xs)
		{
			return ImmutableArray.Select(xs, (x, i) => Tuple.Create(x, i));
		}

		/// <summary>
		/// For each target the index of its nearest item; those indices distinct and ascending; the items at them.
		/// </summary>
		public static IArray<Vector3> Closest_Items(IArray<Vector3> items, IArray<Vector3> targets)
		{
			var nearest = ImmutableArray.Select(targets, t => Enumerable.Range(0, items.Count).MinBy(i => Vector3.DistanceSquared(items[i], t)));
			return SelectByIndex(items, RemoveDuplicates(nearest));
		}
	}
}
