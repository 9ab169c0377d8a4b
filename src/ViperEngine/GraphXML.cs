using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ViperEngine.ViperServices;

namespace ViperEngine
{
	/// <summary>
	/// A compound or tool file: a graph saved as XML. Reading it gives its name, version and content id
	/// without building the graph.
	/// </summary>
	public class GraphXML
	{
		readonly XElement root;

		public string fileName;
		public string Name;
		public int Version;
		public Guid ContentId;

		public GraphXML(string path)
		{
			fileName = path;
			root = XElement.Load(path);
			Name = (string)root.Attribute("name");
			Version = (int?)root.Attribute("version") ?? 0;
			ContentId = (Guid)root.Attribute("contentId");
		}

		/// <summary>
		/// The identifiers of the operators that the graph's nodes use.
		/// </summary>
		public IEnumerable<string> OperatorIdentifiers
		{
			get { return root.Elements("node").Select(e => (string)e.Attribute("op")).Where(op => op != null); }
		}

		/// <summary>
		/// Builds the graph; its operators must be registered.
		/// </summary>
		public ViperGraph LoadGraph()
		{
			var nodes = new Dictionary<int, ViperNode>();
			foreach (var e in root.Elements("node"))
			{
				var value = (string)e.Attribute("value");
				var op = value != null ? ViperConstant.Parse(value) : ViperContext.GlobalContext.GetOp((string)e.Attribute("op"));
				var node = op.Instance();
				node.Id = (int)e.Attribute("id");
				node.IsFunction = (bool?)e.Attribute("function") ?? false;
				node.Name = (string)e.Attribute("name");
				nodes[node.Id] = node;
			}
			foreach (var c in root.Elements("connection"))
				nodes[(int)c.Attribute("to")].Inputs[(int)c.Attribute("slot")] = nodes[(int)c.Attribute("from")];
			return new ViperGraph(nodes[(int)root.Element("output").Attribute("node")]) { Name = Name, Version = Version, ContentId = ContentId };
		}

		/// <summary>
		/// Writes the graph: its nodes numbered in the order of ViperGraph.Nodes, the connections (free slots
		/// have none) and the output node.
		/// </summary>
		public static void Save(ViperGraph graph, string path)
		{
			var nodes = graph.Nodes;
			var root = new XElement("graph",
				new XAttribute("name", graph.Name ?? ""),
				new XAttribute("contentId", graph.ContentId),
				new XAttribute("version", graph.Version),
				nodes.Select((n, id) => new XElement("node",
					new XAttribute("id", id),
					n.Op is ViperConstant ? new XAttribute("value", ((ViperConstant)n.Op).ToText()) : new XAttribute("op", n.Op.Identifier),
					n.IsFunction ? new XAttribute("function", true) : null,
					n.Name != null ? new XAttribute("name", n.Name) : null)),
				nodes.SelectMany(n => n.Inputs.Select((input, slot) => input == null ? null : new XElement("connection",
					new XAttribute("from", nodes.IndexOf(input)),
					new XAttribute("to", nodes.IndexOf(n)),
					new XAttribute("slot", slot)))),
				new XElement("output", new XAttribute("node", 0)));
			root.Save(path);
		}
	}

	/// <summary>
	/// A tool or compound loaded from its file.
	/// </summary>
	public class ProceduralAsset
	{
		public ProceduralAsset(string path)
		{
			FileName = path;
			Graph = new GraphXML(path).LoadGraph();
		}

		public string FileName { get; private set; }
		public ViperGraph Graph { get; private set; }
	}

	public class ViperFileExtensions
	{
		public static readonly ViperFileExtensions Instance = new ViperFileExtensions();

		public string CompoundFileExt
		{
			get { return ".maxcompound"; }
		}

		public string CompoundFilesFilter
		{
			get { return "*" + CompoundFileExt; }
		}

		public string ToolFileExt
		{
			get { return ".maxtool"; }
		}

		public string ToolFilesFilter
		{
			get { return "*" + ToolFileExt; }
		}
	}
}
