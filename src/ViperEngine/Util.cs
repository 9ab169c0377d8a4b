using System;
using System.Collections.Generic;
using System.Linq;

namespace ViperEngine.Util
{
	public static class Util
	{
		/// <summary>
		/// How a generic parameter is written.
		/// </summary>
		public const string GenericTypeString = "any";

		/// <summary>
		/// The type's name with its type arguments, as in IArray&lt;INode&gt;.
		/// </summary>
		public static string SimpleTypeString(Type t)
		{
			if (t.IsGenericParameter)
				return GenericTypeString;
			if (!t.IsGenericType)
				return t.Name;
			return BaseName(t) + "<" + string.Join(",", t.GetGenericArguments().Select(SimpleTypeString)) + ">";
		}

		/// <summary>
		/// A type built only of generic parameters shows as its family: array, function0..function3, tuple2,
		/// tuple3, cache; any other as SimpleTypeString.
		/// </summary>
		public static string TypeStringDisplay(Type t)
		{
			if (!t.IsGenericType || !t.GetGenericArguments().All(a => a.IsGenericParameter))
				return SimpleTypeString(t);
			var name = BaseName(t).ToLowerInvariant();
			var count = t.GetGenericArguments().Length;
			if (name == "iarray")
				return "array";
			return name == "func" ? "function" + (count - 1) : name == "tuple" ? "tuple" + count : name;
		}

		static string BaseName(Type t)
		{
			return t.Name.Split('`')[0];
		}
	}

	/// <summary>
	/// The names that the UI shows for types.
	/// </summary>
	public static class TypeRenamer
	{
		static readonly Dictionary<string, string> names = new Dictionary<string, string>
		{
			{ Util.GenericTypeString, "Any" },
			{ "IArray`1", "Array" },
			{ "INode", "SceneNode" },
			{ "Single", "Float" },
		};

		/// <summary>
		/// Renames a type's name as reflection gives it; "Func`N" is "Fn" and its count of inputs.
		/// </summary>
		public static string Rename(string typeName)
		{
			string name;
			if (names.TryGetValue(typeName, out name))
				return name;
			var parts = typeName.Split('`');
			return parts[0] == "Func" ? "Fn" + (int.Parse(parts[1]) - 1) : parts[0];
		}

		public static string Rename(Type t)
		{
			if (t.IsGenericParameter)
				return Rename(Util.GenericTypeString);
			if (!t.IsGenericType || t.GetGenericArguments().All(a => a.IsGenericParameter))
				return Rename(t.Name);
			return Rename(t.Name) + "<" + string.Join(",", t.GetGenericArguments().Select(Rename)) + ">";
		}
	}

	public static class Wrapper
	{
		public static string GenerateInputIdentifierFromType(string typeString)
		{
			return "Input: " + typeString;
		}

		public static string GenerateParameterIdentifierFromType(string typeString)
		{
			return "Parameter: " + typeString;
		}
	}
}
