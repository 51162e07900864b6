/*
 * Holds graph nodes in a list in the order they are added; FlowChart starts its breadth-first
 * walks from them.
 */
using System.Collections.Generic;

namespace BelroTo.Sdk.Gui {
	public class GraphNodeCollection {
		private List<GraphNode> _nodes = new List<GraphNode>();

		public GraphNodeCollection() { }

		public List<GraphNode> Nodes {
			get { return _nodes; }
		}

		public void Add(params GraphNode[] nodes) {
			foreach(var node in nodes)
				_nodes.Add(node);
		}

		public int Count {
			get { return _nodes.Count; }
		}
	}
}
