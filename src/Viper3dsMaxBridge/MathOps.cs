using System;
using System.Collections.Generic;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace ViperMaxOperators
{
	/// <summary>
	/// Scalar, comparison and vector operators.
	/// </summary>
	public static class MathOps
	{
		/// <summary>
		/// The larger of the two.
		/// </summary>
		public static T Greater<T>(T a, T b)
		{
			return Comparer<T>.Default.Compare(a, b) >= 0 ? a : b;
		}

		/// <summary>
		/// The smaller of the two.
		/// </summary>
		public static T Lesser<T>(T a, T b)
		{
			return Comparer<T>.Default.Compare(a, b) <= 0 ? a : b;
		}

		/// <summary>
		/// -1, 0 or 1 when a is less than, equal to or greater than b.
		/// </summary>
		public static int Compare<T>(T a, T b)
		{
			return Math.Sign(Comparer<T>.Default.Compare(a, b));
		}

		public static Vector3 Vector3(float x, float y, float z)
		{
			return new Vector3(x, y, z);
		}

		public static float X(Vector3 v)
		{
			return v.X;
		}

		public static float Y(Vector3 v)
		{
			return v.Y;
		}

		public static float Z(Vector3 v)
		{
			return v.Z;
		}

		public static float Pi()
		{
			return MathHelper.Pi;
		}

		public static int Zero()
		{
			return 0;
		}

		/// <summary>
		/// A new value in [0, 1) at every call.
		/// </summary>
		public static float RandomFloat()
		{
			return Random.Shared.NextSingle();
		}

		public static Matrix TranslationMatrix(Vector3 v)
		{
			return Matrix.CreateTranslation(v);
		}

		public static Matrix ScaleMatrix(float scale)
		{
			return Matrix.CreateScale(scale);
		}

		public static float FloatLerp(float a, float b, float t)
		{
			return MathHelper.Lerp(a, b, t);
		}

		public static float ClampFloat(float x, float min, float max)
		{
			return MathHelper.Clamp(x, min, max);
		}

		/// <summary>
		/// count evenly spaced values from 0 to 1, both ends included.
		/// </summary>
		public static IArray<float> RangeInclusiveFloat(int count)
		{
			return ImmutableArray.RangeInclusiveFloat(count, 0, 1);
		}

		public static U PairItem2<T, U>(Tuple<T, U> pair)
		{
			return pair.Item2;
		}
	}
}
