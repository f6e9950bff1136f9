/*
 * Holds a workflow picture as plain data: graphs, each with an image and positioned nodes, plus
 * swimlanes with a vertical extent. Graphs form a hierarchy by name, because a graph's Parent
 * names a node that lives in another graph. WGWorkflow answers lookups by a linear scan of its
 * arrays and returns the first match, or null or -1 when nothing matches. GetNodePath follows the
 * Parent links upward from a node to give a root-first list of names.
 */
using System;
using System.Drawing.Imaging;
using System.Xml.XPath;
using System.Collections;

namespace Talberen.Composer
{
	public class WGGraph
	{
		private string name;
		/// <summary>
		/// Name of a node in another graph that this graph sits under; null or empty marks a
		/// top-level graph, which is where GetNodePath stops climbing.
		/// </summary>
		private string parent;
		private byte[] graphic;
		private WGNode[] nodes;
		
		public WGGraph() {}

		public WGGraph(string theName, string theParent, byte[] theGraphic, WGNode[] theNodes)
		{
			name = theName;
			parent = theParent;
			graphic = theGraphic;
			nodes = theNodes;
		}

		public string Name { get { return name; } set { name = value; } }
		public string Parent { get { return parent; } set { parent = value; } }
		public byte[] Graphic { get { return graphic; } set { graphic = value; } }
		public WGNode[] Nodes { get { return nodes; } set { nodes = value; } }

		/// <summary>
		/// Uses an exact, case-sensitive comparison and returns the first match in array order;
		/// null when nodes is null or no name matches.
		/// </summary>
		public WGNode GetNode(string theName)
		{
			WGNode node = null;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Length; i++)
				{
					if (nodes[i].Name == theName)
					{
						node = nodes[i];
						break;
					}
				}
			}
			return node;
		}
	}

	public class WGNode
	{
		private string name;
		private string nodeType;
		private int left;
		private int top;
		private int width;
		private int height;

		public WGNode() {}

		public WGNode(string theName, string theNodeType, int theLeft, int theTop, int theWidth, int theHeight)
		{
			name = theName;
			nodeType = theNodeType;
			left = theLeft;
			top = theTop;
			width = theWidth;
			height = theHeight;
		}

		public string Name { get { return name; } set { name = value; } }
		public string NodeType { get { return nodeType; } set { nodeType = value; } }
		public int Left { get { return left; } set { left = value; } }
		public int Top { get { return top; } set { top = value; } }
		public int Width { get { return width; } set { width = value; } }
		public int Height { get { return height; } set { height = value; } }
	}

	public class WGSwimlane
	{
		private string name;
		private string description;
		private int top;
		private int height;

		public WGSwimlane() {}

		public WGSwimlane(string theName, string theDescription, int theTop, int theHeight)
		{
			name = theName;
			description = theDescription;
			top = theTop;
			height = theHeight;
		}

		public string Name { get { return name; } set { name = value; } }
		public string Description { get { return description; } set { description = value; } }
		public int Top { get { return top; } set { top = value; } }
		public int Height { get { return height; } set { height = value; } }
	}

	public class WGWorkflow
	{
		private WGGraph[] graphs;
		private WGSwimlane[] swimlanes;

		public WGWorkflow() {}
		public WGWorkflow(WGGraph[] theGraphs, WGSwimlane[] theSwimlanes)
		{
			graphs = theGraphs;
			swimlanes = theSwimlanes;
		}

		public WGSwimlane[] Swimlanes { get { return swimlanes; } set { swimlanes = value; } }
		public WGGraph[] Graphs { get { return graphs; } set { graphs = value; } }
		
		/// <summary>
		/// First graph in array order with exactly this name wins; null if graphs is null or none
		/// matches.
		/// </summary>
		public WGGraph GetGraph(string theGraphName)
		{
			WGGraph graph = null;
			
			if (graphs != null)
			{
				for (int i = 0; i < graphs.Length; i++)
				{
					if (theGraphName == graphs[i].Name)
					{
						graph = graphs[i];
						break;
					}
				}
			}

			return graph;
		}

		/// <summary>
		/// Example: node N is in graph B whose Parent is P, and P is in graph A with an empty
		/// Parent; the list grows N, P and reverses to {P, N}. Returns null when no graph holds the
		/// node.
		/// </summary>
		public string [] GetNodePath(string theNodeName)
		{
			String [] thePath = null;

			WGGraph parentGraph = GetGraphWithNode(theNodeName);
			if (parentGraph != null)
			{
				ArrayList parentPath = new ArrayList();
				parentPath.Add(theNodeName);
				// Each pass records the parent node's name and moves to the graph that contains
				// that node.
				while (parentGraph.Parent != null && parentGraph.Parent.Length > 0)
				{
					parentPath.Add(parentGraph.Parent);
					parentGraph = GetGraphWithNode(parentGraph.Parent);
				}
				// Names were gathered from the node upward, so reversing puts the top-level name
				// first.
				parentPath.Reverse();
				thePath = (String[])parentPath.ToArray(typeof(String));
			}
 
			return thePath;
		}

		/// <summary>
		/// If the same node name appears in several graphs, only the earliest graph in the array is
		/// ever found.
		/// </summary>
		public WGGraph GetGraphWithNode(string theNodeName)
		{
			WGGraph graph = null;

			if (graphs != null)
			{
				for (int i = 0; i < graphs.Length; i++)
				{
					if (graphs[i].GetNode(theNodeName) != null)
					{
						graph = graphs[i];
						break;
					}
				}
			}

			return graph;
		}
		
		/// <summary>
		/// Gives the array position of the first graph with this exact name, or -1 when graphs is
		/// null or nothing matches.
		/// </summary>
		public int GetGraphIndex(string theGraphName)
		{
			int graphIndex = -1;

			if (graphs != null)
			{
				for (int i = 0; i < graphs.Length; i++)
				{
					if (graphs[i].Name == theGraphName)
					{
						graphIndex = i;
						break;
					}

				}
			}

			return graphIndex;
		}
	} 
}
