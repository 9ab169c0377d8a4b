using System;
using System.Collections.Generic;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using Vec3 = Microsoft.Xna.Framework.Vector3;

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
		public static T Greater<T>(T a, T b) => Comparer<T>.Default.Compare(a, b) >= 0 ? a : b;

		/// <summary>
		/// The smaller of the two.
		/// </summary>
		public static T Lesser<T>(T a, T b) => Comparer<T>.Default.Compare(a, b) <= 0 ? a : b;

		/// <summary>
		/// -1, 0 or 1 when a is less than, equal to or greater than b.
		/// </summary>
		public static int Compare<T>(T a, T b) => Math.Sign(Comparer<T>.Default.Compare(a, b));

		public static Vec3 Vector3(float x, float y, float z) => new Vec3(x, y, z);

		public static float X(Vec3 v) => v.X;

		public static float Y(Vec3 v) => v.Y;

		public static float Z(Vec3 v) => v.Z;

		public static float Pi() => MathHelper.Pi;

		public static int Zero() => 0;

		/// <summary>
		/// A new value in [0, 1) at every call.
		/// </summary>
		public static float RandomFloat() => Random.Shared.NextSingle();

		public static Matrix TranslationMatrix(Vec3 v) => Matrix.CreateTranslation(v);

		public static Matrix ScaleMatrix(float scale) => Matrix.CreateScale(scale);

		public static float FloatLerp(float a, float b, float t) => MathHelper.Lerp(a, b, t);

		public static float ClampFloat(float x, float min, float max) => MathHelper.Clamp(x, min, max);

		/// <summary>
		/// count evenly spaced values from 0 to 1, both ends included.
		/// </summary>
		public static IArray<float> RangeInclusiveFloat(int count) => ImmutableArray.RangeInclusiveFloat(count, 0, 1);

		public static U PairItem2<T, U>(Tuple<T, U> pair) => pair.Item2;
	}
}
