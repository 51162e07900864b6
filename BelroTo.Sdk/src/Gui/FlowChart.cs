/*
 * Lays out a directed graph of GraphNode items as rows of controls, one row per level, and tracks
 * which nodes are selected. Setting a new Nodes value, changing DrawMode or resizing discards
 * every node control and rebuilds them. PrepareNodes assigns each node a level and groups nodes by
 * level, then DrawNodes creates one control per node and places it in a centred grid; the control
 * comes from the DrawItem handler or is a default Label. Selection lives on the controls, whose
 * SelectedChanged events feed NodeSelectedChanged, which keeps _selected in line with
 * SelectionMode and raises SelectionChanged. OnAppearanceChanged must have set the item appearance
 * before any nodes are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Data;

namespace BelroTo.Sdk.Gui {
	public class FlowChart : ScrollableControl {
		private TypedBindingCollection<FlowChart> _typedDataBinding;
		private SelectionMode _selectionMode = Gui.SelectionMode.One;
		private DrawMode _drawMode;
		private Appearance _itemAppearance;
		private GraphNodeCollection _nodes;
		/// <summary>
		/// Nodes whose controls are selected, in selection order; SelectedNode returns the first.
		/// Only NodeSelectedChanged adds to it, and a rebuild clears it.
		/// </summary>
		private List<GraphNode> _selected = new List<GraphNode>();
		/// <summary>
		/// Filled by PrepareNodes: maps a level number to the distinct nodes on that level, in
		/// breadth-first order from the roots; DrawNodes reads it.
		/// </summary>
		private Dictionary<int, List<GraphNode>> _nodesPerLevel;
		/// <summary>
		/// One control per drawn node, each tagged with its node; SetSelected finds a node's
		/// control here by Tag.
		/// </summary>
		private List<Control> _controls = new List<Control>();

		public FlowChart() {
			AutoScroll = true;
		}

		public FlowChart(Appearance appearance) : base(appearance) {
			AutoScroll = true;
		}

		/// <summary>
		/// Created on first access over the base binding collection, so every later call returns
		/// the same instance.
		/// </summary>
		public new TypedBindingCollection<FlowChart> DataBinding {
			get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<FlowChart>(base.DataBinding.Collection)); }
		}

		public SelectionMode SelectionMode {
			get { return _selectionMode; }
			set {
				if(_selectionMode == value)
					return;

				_selectionMode = value;
				OnSelectionModeChanged();
			}
		}

		public GraphNode SelectedNode {
			get { return _selected.Count == 0 ? null : _selected[0]; }
			set {
				if(value == null)
					ClearSelected();
				else
					SetSelected(value, true);
			}
		}

		public event ControlEventHandler SelectionChanged;
		public event DrawItemEventHandler DrawItem;

		/// <summary>
		/// Deselects without an event per node, then raises SelectionChanged once. The loop ends
		/// only as _selected shrinks, which in this class happens in NodeSelectedChanged when a
		/// control reports Selected as false.
		/// </summary>
		public void ClearSelected() {
			while(_selected.Count > 0)
				SetSelected(_selected[0], false, false);
			
			RaiseSelectionChanged();
		}

		public void SetSelected(GraphNode node, bool selected) {
			SetSelected(node, selected, true);
		}

		protected void SetSelected(GraphNode node, bool selected, bool raiseEvent) {
			// Selection is changed on the control, not in _selected, which follows through the
			// control's SelectedChanged handler. First throws InvalidOperationException if no
			// current control is tagged with this node, for example a node from before the last
			// rebuild.
			_controls.First(e => e.Tag == node).Selected = selected;

			if(raiseEvent)
				RaiseSelectionChanged();
		}

		public DrawMode DrawMode {
			get { return _drawMode; }
			set {
				if(_drawMode == value)
					return;

				_drawMode = value;
				OnDrawModeChanged();
			}
		}

		public GraphNodeCollection Nodes {
			get { return _nodes; }
			set {
				if(_nodes == value)
					return;

				_nodes = value;
				OnNodesChanged();
			}
		}

		protected void RaiseSelectionChanged() {
			SelectionChanged?.Invoke(this);
		}

		protected virtual void OnSelectionModeChanged() {
			switch(SelectionMode) {
				case Gui.SelectionMode.None:
					ClearSelected();
					break;

				// Keeps only the first selected node by deselecting the second until one remains;
				// each deselect raises SelectionChanged.
				case Gui.SelectionMode.One:
					while(_selected.Count > 1)
						SetSelected(_selected[1], false);
					break;

				// MultiSimple keeps the current selection as it is.
				case Gui.SelectionMode.MultiSimple:
					break;

				default:
					throw new InvalidOperationException($"Unknown selection mode {SelectionMode}.");
			}
		}

		/// <summary>
		/// Custom and default drawing build different controls, so a mode change rebuilds them all.
		/// </summary>
		protected virtual void OnDrawModeChanged() {
			OnNodesChanged();
		}

		/// <summary>
		/// Old controls are detached and unhooked first, so no stale control can still feed
		/// NodeSelectedChanged. _selected is then emptied without raising SelectionChanged.
		/// </summary>
		protected virtual void OnNodesChanged() {
			try {
				SuspendLayout();
				if(_controls.Count > 0) {
					foreach(var control in _controls) {
						Children.Remove(control);
						control.SelectedChanged -= NodeSelectedChanged;
					}
					_controls.Clear();
				}
			} finally {
				ResumeLayout();
			}

			_selected.Clear();

			// With no graph or no roots nothing is drawn, and _nodesPerLevel keeps the previous
			// build's contents.
			if(Nodes == null || Nodes.Nodes.Count == 0)
				return;

			try {
				SuspendLayout();
				PrepareNodes();
				DrawNodes();
			} finally {
				ResumeLayout();
			}
		}

		protected override void OnAppearanceChanged() {
			base.OnAppearanceChanged();

			// Falls back to the default flow-chart appearance. The item default size is required
			// because DrawNodes sizes and spaces every control with it.
			var appearance = Appearance ?? DefaultAppearances.FlowChart;

			if(appearance.Item == null || appearance.Item.Default == null || !appearance.Item.Default.Size.HasValue)
				throw new InvalidOperationException("Apperance.Item.Default.Size is not set.");

			// Existing item controls take the new appearance at once; controls built later get it
			// in DrawNodes.
			_itemAppearance = new Appearance { Control = appearance.Item };

			foreach(var control in _controls) {
				control.Appearance = _itemAppearance;
			}
		}

		/// <summary>
		/// Rebuilds all node controls, since the horizontal centring depends on the DisplayRect
		/// width.
		/// </summary>
		protected override void OnSizeChanged() {
			OnNodesChanged();
			base.OnSizeChanged();
		}

		private void PrepareNodes() {
			// determine node level
			var queue = new Queue<GraphNode>(Nodes.Nodes);

			// Breadth-first from the roots. A node reachable along several paths is enqueued once
			// per path, and on each visit its level is recomputed as one more than its highest
			// parent's level at that moment; roots get 0. The graph must be acyclic, or the queue
			// never empties. Example: root A, child B, grandchild C get levels 0, 1, 2.
			while(queue.Count > 0) {
				var node = queue.Dequeue();
				node.Children.Nodes.ForEach(queue.Enqueue);
				node.Level = node.Parents.Count > 0 ? node.Parents.Nodes.Max(e => e.Level) + 1 : 0;
			}

			// create a dictionary of nodes per level
			queue = new Queue<GraphNode>(Nodes.Nodes);
			_nodesPerLevel = new Dictionary<int, List<GraphNode>>();

			while(queue.Count > 0) {
				var node = queue.Dequeue();
				node.Children.Nodes.ForEach(queue.Enqueue);

				if(!_nodesPerLevel.ContainsKey(node.Level))
					_nodesPerLevel[node.Level] = new List<GraphNode>();

				// Nodes reached along several paths are dequeued several times; this check lists
				// each node once per level.
				if(!_nodesPerLevel[node.Level].Contains(node))
					_nodesPerLevel[node.Level].Add(node);
			}
		}

		private void DrawNodes() {
			// levels is the highest level number, and the loop below reads every level from 0 to
			// levels.
			var levels = _nodesPerLevel.Keys.OrderBy(e => e).Max();
			// maxColumns is the node count of the widest level. w and h are one item's size plus
			// its margins, that is, one grid cell.
			var maxColumns = _nodesPerLevel.Values.Select(e => e.Count).Max();
			var margin = _itemAppearance.Control.Default.Margin ?? new Padding(0);
			var w = _itemAppearance.Control.Default.Size.Value.Width + margin.LeftRight;
			var h = _itemAppearance.Control.Default.Size.Value.Height + margin.TopBottom;
			var marginX = 0f;

			// When the widest row fits, the whole grid is centred in DisplayRect; otherwise it
			// starts at 0. Example: 3 columns, w 100, width 500, X 0 gives marginX = (500 - 300) /
			// 2 = 100.
			if(maxColumns * w <= DisplayRect.Width)
				marginX = DisplayRect.X + (DisplayRect.Width - (maxColumns * w)) / 2;

			for(int i = 0; i <= levels; i++) {
				var nodes = _nodesPerLevel[i];
				var columns = nodes.Count;
				// Centres a shorter row under the widest one. Example: maxColumns 3, w 100 and 1
				// node give centerX = (300 - 100) / 2 = 100.
				var centerX = (maxColumns * w - (columns * w)) / 2;

				for(int j = 0; j < nodes.Count; j++) {
					var node = nodes[j];
					Control control = null;

					// In Custom mode the DrawItem handler may supply the control; if it sets none,
					// a default Label is built as in normal mode.
					if(DrawMode == DrawMode.Custom) {
						var drawItemEventArgs = new DrawItemEventArgs(node);
						DrawItem?.Invoke(this, drawItemEventArgs);
						control = drawItemEventArgs.Control;
					}

					if(control == null) {
						control = new Label(_itemAppearance) {
							Text = node.ToString(),
							TextAlign = Alignment.MiddleCenter
						};
						// Only the default label toggles selection on click; a custom control must
						// set its own Selected.
						control.Click += (sender) => { sender.Selected = !sender.Selected; };
					}

					// Tag links control and node, and both SetSelected and NodeSelectedChanged
					// rely on it.
					control.Tag = node;
					control.SelectedChanged += NodeSelectedChanged;
					control.Size = _itemAppearance.Control.Default.Size.Value;
					// Y falls as the level grows: level 0 gets levels * h - margin.Top and the
					// deepest level gets -margin.Top. Example: levels 2, h 50 and no margin place
					// levels 0, 1, 2 at Y 100, 50, 0.
					control.Position = new Point(marginX + centerX + (j * w) + margin.Left, ((levels - i) * h) - margin.Top);
					Children.Add(control);
					_controls.Add(control);
				}
			}
		}

		void NodeSelectedChanged(Control sender) {
			if(_controls.IndexOf(sender) < 0)
				throw new ArgumentException("Node not found.", nameof(sender));

			// A control turning selected is recorded according to SelectionMode. One turning
			// deselected is removed from _selected, which does nothing if it was not listed.
			// SelectionChanged is raised once at the end either way.
			if(sender.Selected) {
				switch(SelectionMode) {
					case Gui.SelectionMode.None:
						// In None mode a selection is undone at once, so _selected stays empty.
						sender.Selected = false;
						break;

					case Gui.SelectionMode.One:
						// Every earlier selection is deselected first, each raising
						// SelectionChanged, before this node is recorded.
						while(_selected.Count > 0)
							SetSelected(_selected[0], false);

						_selected.Add((GraphNode)sender.Tag);
						break;

					case Gui.SelectionMode.MultiSimple:
						_selected.Add((GraphNode)sender.Tag);
						break;

					default:
						throw new InvalidOperationException($"Unknown selection mode {SelectionMode}.");
				}
			}
			else
				_selected.Remove((GraphNode)sender.Tag);

			RaiseSelectionChanged();
		}
	}
}
