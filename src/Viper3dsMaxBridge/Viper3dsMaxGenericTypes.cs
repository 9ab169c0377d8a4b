/*
 * Declares the typed lists and scripted parameter operators that carry graph values to and from
 * MAXScript. The one-column lists only fix an element type on a shared template and add a static
 * CreateInstance factory. The two-column template stores pairs as tuples in a public List and
 * hands them out as an IArray. ViperMaxParameterOp<T> gives each parameter a MAXScript type name
 * and a reflected signature returning T, and each subclass only binds T to one type string.
 * MapChannel wraps a mesh's indirect Vector3 channel and converts from it implicitly.
 */
using System;
using System.Collections.Generic;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Autodesk.Max.MaxPlus;

using Microsoft.Xna.Framework;
using ViperEngine;
using ViperEngine.Util;

namespace Viper3dsMaxBridge
{
	public class IntList : BaseMAXScriptOneColListTemplate<int>
	{
		public IntList()
		{
		}

		/// <summary>
		/// Static factory that returns a new instance; the string and boolean lists expose the same
		/// factory.
		/// </summary>
		public static IntList CreateInstance()
		{
			return new IntList();
		}
	}

	public class StringList : BaseMAXScriptOneColListTemplate<string>
	{
		public StringList()
		{
		}

		public static StringList CreateInstance()
		{
			return new StringList();
		}
	}

	public class BooleanList : BaseMAXScriptOneColListTemplate<bool>
	{
		public BooleanList()
		{
		}

		public static BooleanList CreateInstance()
		{
			return new BooleanList();
		}

	}

	// ========================================================================================
	// 2 COLUMNS
	// ========================================================================================


	public
	abstract class BaseMAXScriptTwoColList
	{
		protected BaseMAXScriptTwoColList()
		{
		}
	}


	public class BaseMAXScriptTwoColListTemplate<T, U> : BaseMAXScriptTwoColList
	{
		/// <summary>
		/// Public and mutable, so callers may edit it directly; each Tuple holds the first-column
		/// value in Item1 and the second-column value in Item2.
		/// </summary>
		public List<Tuple<T, U>> List = new List<Tuple<T, U>>();

		public BaseMAXScriptTwoColListTemplate()
		{
		}

		public IArray<Tuple<T, U>> GetList()
		{
			return ImmutableArray.ToIArray(List);
		}

		/// <summary>
		/// RemoveAt shifts later pairs down by one; an index below zero or at or above the count
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public void RemoveElement(int index)
		{
			List.RemoveAt(index);
		}

		public void AddElement(T obj1, U obj2)
		{
			List.Add(new Tuple<T, U>(obj1, obj2));
		}

		/// <summary>
		/// beforeIndex may equal the count, which appends: with three pairs, index 3 adds a fourth
		/// at the end and index 0 puts the new pair first.
		/// </summary>
		public void InsertElement(T obj1, U obj2, int beforeIndex)
		{
			List.Insert(beforeIndex, new Tuple<T, U>(obj1, obj2));
		}

		public void Clear()
		{
			List.Clear();
		}
	}

	public abstract class ViperMaxScriptedParameterBaseOp : ViperInputBaseOp
	{
		public ViperMaxScriptedParameterBaseOp(string name, System.Reflection.MethodInfo signature)
			:
			base(
				"Parameter", name, signature)
		{
			Category = "Scripted Parameters";
			// InputType is read during construction, which works because the override in
			// ViperMaxParameterOp<T> returns typeof(T) without touching instance fields.
			Description = string.Format("A parameter of a non-compound graph of type {0}" +
										" that will not appear in the tool's UI, but will be made available to MAXScript.",
				ViperEngine.Util.Util.SimpleTypeString(InputType));
		}
	}

	public class ViperMaxParameterOp<T> : ViperMaxScriptedParameterBaseOp
	{
		/// <summary>
		/// Never run; only its MethodInfo is used, as the signature whose return type T the base
		/// operator receives.
		/// </summary>
		private static T GetValue()
		{
			throw new ViperEngine.NotIntendedTobeCalledException();
		}

		/// <summary>
		/// Looked up by name with NonPublic | Static, so renaming GetValue leaves Sign null; each
		/// closed type, such as ViperMaxParameterOp&lt;Matrix&gt;, gets its own copy.
		/// </summary>
		static readonly System.Reflection.MethodInfo Sign =
			typeof (ViperMaxParameterOp<T>).GetMethod("GetValue",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

		public ViperMaxParameterOp(string maxType)
			:
			base(maxType, Sign)
		{
		}

		public override Type InputType
		{
			get { return typeof (T); }
		}

		public override ViperEngine.ViperPassThroughOp PassThroughOp
		{
			// Builds a new pass-through operator on every read.
			get { return new ViperPassThroughOp<T>(); }
		}
	}

	/// <summary>
	/// Colors and points both use Vector3; only the MAXScript type string passed to the base tells
	/// them apart.
	/// </summary>
	public class ViperMaxColorParameterOp : ViperMaxParameterOp<Vector3>
	{
		public ViperMaxColorParameterOp() : base("color")
		{
		}
	}

	public class ViperMaxPoint3ParameterOp : ViperMaxParameterOp<Vector3>
	{
		public ViperMaxPoint3ParameterOp() : base("point3")
		{
		}
	}

	public class ViperMaxMatrixParameterOp : ViperMaxParameterOp<Matrix>
	{
		public ViperMaxMatrixParameterOp() : base("matrix")
		{
		}
	}

	public class ViperMaxMeshParameterOp : ViperMaxParameterOp<TriMesh>
	{
		public ViperMaxMeshParameterOp() : base("maxObject")
		{
		}
	}

	public class ViperMaxTexmapParameterOp : ViperMaxParameterOp<Texmap>
	{
		public ViperMaxTexmapParameterOp() : base("maxTexmap")
		{
		}
	}

	public class ViperMaxIntTabParameterOp : ViperMaxParameterOp<IArray<int>>
	{
		public ViperMaxIntTabParameterOp() : base("intTab")
		{
		}
	}

	public class ViperMaxFloatTabParameterOp : ViperMaxParameterOp<IArray<float>>
	{
		public ViperMaxFloatTabParameterOp() : base("floatTab")
		{
		}
	}

	public class ViperMaxBoolTabParameterOp : ViperMaxParameterOp<IArray<bool>>
	{
		public ViperMaxBoolTabParameterOp() : base("boolTab")
		{
		}
	}

	public class ViperMaxMatrixTabParameterOp : ViperMaxParameterOp<IArray<Matrix>>
	{
		public ViperMaxMatrixTabParameterOp() : base("matrixTab")
		{
		}
	}

	public class ViperMaxNodeTabParameterOp : ViperMaxParameterOp<IArray<INode>>
	{
		public ViperMaxNodeTabParameterOp() : base("nodeTab")
		{
		}
	}

	public class ViperMaxMeshTabParameterOp : ViperMaxParameterOp<IArray<INode>>
	{
		public ViperMaxMeshTabParameterOp() : base("maxObjectTab")
		{
		}
	}

	/// <summary>
	/// Wraps a mesh's map channel
	/// </summary>
	public class MapChannel
	{
		public MeshData.IndirectChannel<Vector3> Channel { get; private set; }

		public MapChannel(MeshData.IndirectChannel<Vector3> channel)
		{
			Channel = channel;
		}

		// Automatically convert source to target type
		public static implicit operator MapChannel(MeshData.IndirectChannel<Vector3> channel)
		{
			return new MapChannel(channel);
		}

	}
}
