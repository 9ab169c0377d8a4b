/*
 * Builds the engine's global operator registry for the bridge. RegisterOperatorsWithViper first
 * registers the operator classes and the primitives. It then registers input, pass-through and
 * empty-array operators for each value type, followed by the parameter operators. Next it writes
 * an XML listing of everything registered. When asked to, it gathers compound files from the
 * system and per-user folders and keeps only the highest version of each name, using
 * FindHighestCompoundVersions, before registering them. All folder paths are derived from the
 * assembly's own folder, except the user compounds folder, which sits under local application
 * data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Autodesk.Geometry3D;
using Autodesk.Max.MaxPlus;
using Autodesk.Sequences;
using Autodesk.ViperGeometry3D;
using Microsoft.Xna.Framework;
using ViperEngine;
using ViperEngine.Util;
using ViperEngine.ViperPrimitiveOps;
using ViperEngine.ViperServices;
using ViperMaxOperators;
using ViperMaxOperators.BulletPhysicsOps;

namespace Viper3dsMaxBridge
{
	/// <summary>
	/// The bridge's start: registers every operator with the engine and loads the compounds.
	/// </summary>
	public static class Main
	{
		/// <summary>
		/// Each class is handed to RegisterOperatorClass in this order, before any other operator
		/// is registered.
		/// </summary>
		static readonly Type[] OperatorClasses =
		{
			typeof(CacheOps), typeof(ArrayOps), typeof(MathOps), typeof(UtilityOps), typeof(GeometryOps), typeof(ViperMaxTriMeshOps),
			typeof(SplineOps), typeof(MapOps), typeof(OpenVDBOps), typeof(PhysicsOps), typeof(ViperGeometryOps.TriMeshOps),
			typeof(ViperGeometryOps.RandomOps),
		};

		/// <summary>
		/// The program's value types; the generic families are given by their definitions and "any" by a generic parameter.
		/// </summary>
		static readonly Type[] ValueTypes =
		{
			typeof(int), typeof(float), typeof(string), typeof(bool), typeof(Texmap), typeof(System.Drawing.Bitmap), typeof(INode),
			typeof(Vector3), typeof(TriMesh), typeof(Line), typeof(Ray), typeof(Plane), typeof(BoundingBox), typeof(BoundingSphere),
			typeof(BoundingFrustum), typeof(Quaternion), typeof(Matrix), typeof(Random), typeof(Face3), typeof(Face4), typeof(QuadMesh),
			typeof(MapChannel), typeof(Autodesk.Geometry3D.Rectangle), typeof(Edge), typeof(RayTraceIntersection), typeof(RayTraceScene), typeof(World),
			typeof(RigidBodyDynamics), typeof(Constraint), typeof(Spline), typeof(ShapeObject), typeof(ParticleObject), typeof(Vector4),
			typeof(VertexOctree), typeof(Func<>), typeof(Func<,>), typeof(Func<,,>), typeof(Func<,,,>), typeof(Tuple<,>), typeof(Tuple<,,>),
			typeof(Cache<>), typeof(IArray<>), typeof(IArray<>).GetGenericArguments()[0],
		};

		/// <summary>
		/// The types a tool's UI can edit.
		/// </summary>
		static readonly Type[] EditableTypes =
		{
			typeof(int), typeof(bool), typeof(string), typeof(float), typeof(Vector3), typeof(Texmap), typeof(INode),
			typeof(IArray<INode>), typeof(IArray<float>),
		};

		/// <summary>
		/// Every system path below is built from this folder, which sits next to the bridge
		/// assembly.
		/// </summary>
		public static string ViperBaseDirectory
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "MaxCreationGraph"); }
		}

		public static string CompoundsDirectory
		{
			get { return Path.Combine(ViperBaseDirectory, "Compounds"); }
		}

		/// <summary>
		/// Per-user compounds live outside the install folder; they compete by name with the system
		/// compounds in FindHighestCompoundVersions.
		/// </summary>
		public static string UserCompoundsDirectory
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MaxCreationGraph", "Compounds"); }
		}

		public static string ToolsDirectory
		{
			get { return Path.Combine(ViperBaseDirectory, "Tools"); }
		}

		public static string OperatorMetaInfoXmlFile
		{
			get { return Path.Combine(ViperBaseDirectory, "OperatorMetaInfo.xml"); }
		}

		/// <summary>
		/// This is the target of a reflection lookup by name in RegisterOperatorsWithViper, so its
		/// name and its private static form must match the binding flags used there.
		/// </summary>
		static IArray<T> EmptyArray<T>()
		{
			return ImmutableArray.Create<T>();
		}

		/// <summary>
		/// Registers the operator classes, the primitives and the operators generated for the value types, then
		/// writes the operators' meta information; with loadCompounds, loads the newest version of each
		/// system and user compound.
		/// </summary>
		public static void RegisterOperatorsWithViper(bool loadCompounds)
		{
			var context = ViperContext.GlobalContext;
			foreach (var type in OperatorClasses)
				context.RegisterOperatorClass(type);
			foreach (var op in ViperPrimitiveOp.All())
				context.Register(op);
			// GetMethod returns null if the name or flags stop matching, and the later
			// MakeGenericMethod call would then fail.
			var emptyArray = typeof(Main).GetMethod("EmptyArray", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			foreach (var type in ValueTypes)
			{
				// Every value type gets an input and a pass-through operator, including the open
				// generic definitions and the bare generic parameter.
				context.Register(new ViperInputBaseOp("Input", Util.TypeStringDisplay(type), type));
				context.Register(new ViperPassThroughOp(type));
				// An empty array cannot be made for open types such as Func<> or the parameter of
				// IArray<>, so only closed types get one. For example, int yields
				// "Int32EmptyArray".
				if (!type.ContainsGenericParameters)
					context.Register(new ViperMethodOp(emptyArray.MakeGenericMethod(type), type.Name + "EmptyArray") { Category = "Arrays" });
			}
			foreach (var type in EditableTypes)
				context.Register(new ViperParameterBaseOp(Util.TypeStringDisplay(type), type));
			// These extra parameter kinds reuse existing types: Color is a Vector3, Asset is a
			// string and Signal is a bool.
			context.Register(new ViperParameterBaseOp("Color", typeof(Vector3)));
			context.Register(new ViperParameterBaseOp("Asset", typeof(string)));
			context.Register(new ViperParameterBaseOp("Signal", typeof(bool)));
			foreach (var op in new ViperOp[]
			{
				new ViperMaxColorParameterOp(), new ViperMaxPoint3ParameterOp(), new ViperMaxMatrixParameterOp(), new ViperMaxMeshParameterOp(),
				new ViperMaxTexmapParameterOp(), new ViperMaxIntTabParameterOp(), new ViperMaxFloatTabParameterOp(), new ViperMaxBoolTabParameterOp(),
				new ViperMaxMatrixTabParameterOp(), new ViperMaxNodeTabParameterOp(), new ViperMaxMeshTabParameterOp(),
			})
				context.Register(op);
			// The folder must exist before Save writes the file into it; CreateDirectory does
			// nothing if it already exists.
			Directory.CreateDirectory(ViperBaseDirectory);
			// Writes one operator element per registered operator. The file is rewritten on every
			// call, so it always reflects the current registry.
			new XElement("operators", context.GetAllOps().Values.Select(op => new XElement("operator",
				new XElement("identifier", op.Identifier),
				new XElement("displayName", op.DisplayName),
				new XElement("category", op.Category),
				new XElement("description", op.Description)))).Save(OperatorMetaInfoXmlFile);
			// Without compounds, the registry holds only the built-in operators.
			if (!loadCompounds)
				return;
			var files = new Dictionary<string, List<GraphXML>>();
			// Missing folders are filtered out, and each existing folder is searched through all
			// of its subfolders.
			foreach (var directory in new[] { CompoundsDirectory, UserCompoundsDirectory }.Where(Directory.Exists))
				foreach (var file in Directory.GetFiles(directory, ViperFileExtensions.Instance.CompoundFilesFilter, SearchOption.AllDirectories))
				{
					var xml = new GraphXML(file);
					// Files are grouped by the name read from each GraphXML, not by the file name,
					// so same-named compounds from either folder end up competing in one list.
					if (!files.ContainsKey(xml.Name))
						files[xml.Name] = new List<GraphXML>();
					files[xml.Name].Add(xml);
				}
			var log = new StringBuilder();
			// Only the winning file for each name is loaded; the log of files passed over is
			// written to the console.
			ViperCompound.LoadAndRegisterCompounds(FindHighestCompoundVersions(log, files).Values, true);
			Console.Write(log);
		}

		/// <summary>
		/// For each name the file with the highest version; on a tie the one in the system compounds folder wins.
		/// Each file passed over gets a line in the log.
		/// </summary>
		public static Dictionary<string, GraphXML> FindHighestCompoundVersions(StringBuilder log, Dictionary<string, List<GraphXML>> files)
		{
			// Comparing full paths lets a relative or differently written path still count as
			// lying inside the system folder.
			var system = Path.GetFullPath(CompoundsDirectory);
			var result = new Dictionary<string, GraphXML>();
			foreach (var pair in files)
			{
				// Sorts by version descending, then puts files under the system folder first. For
				// example, system v1 with user v2 gives user v2, while system v1 with user v1
				// gives system. Because LINQ ordering is stable, files that tie on both keys keep
				// their input order.
				var ordered = pair.Value.OrderByDescending(x => x.Version).ThenByDescending(x => Path.GetFullPath(x.fileName).StartsWith(system)).ToList();
				// Each list built by RegisterOperatorsWithViper holds at least one file; an empty
				// list would make this index throw.
				result[pair.Key] = ordered[0];
				foreach (var skipped in ordered.Skip(1))
					log.AppendLine(string.Format("Compound {0}: {1} (version {2}) is passed over for {3} (version {4}).",
						pair.Key, skipped.fileName, skipped.Version, ordered[0].fileName, ordered[0].Version));
			}
			return result;
		}
	}
}
