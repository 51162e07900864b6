/*
 * Positions a scrollable panel's visible children one after another in the chosen FlowDirection,
 * wrapping into new rows or columns where the direction allows. LayoutChildren picks a flow. The
 * flow computes optional fixed widths and heights with CalculateTransformValues, then places
 * children in a space whose Y counts upward. LayoutChildren then mirrors every visible child's Y
 * into top-down positions and adapts the scroll size. Changing the direction or either transform
 * lays out again and repaints.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui {
	public class FlowLayoutPanel : ScrollableControl {
		private TypedBindingCollection<FlowLayoutPanel> _typedDataBinding;
		private FlowDirection _flowDirection;
		/// <summary>
		/// Optional size rules, which CalculateTransformValues turns into the two values below.
		/// </summary>
		private DimensionTransform _widthTransform;
		private DimensionTransform _heightTransform;

		/// <summary>
		/// -1 means no transform, so a child keeps its own width or height. Any other value is the
		/// child's outer size with margins included.
		/// </summary>
		private float _transformValueWidth = -1;
		private float _transformValueHeight = -1;

		public FlowLayoutPanel() {
			AutoScroll = true;
		}

		public FlowLayoutPanel(Appearance appearance) : base(appearance) {
			AutoScroll = true;
		}

		/// <summary>
		/// Created on first access over the base binding collection, so every later call returns
		/// the same instance.
		/// </summary>
		public new TypedBindingCollection<FlowLayoutPanel> DataBinding {
			get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<FlowLayoutPanel>(base.DataBinding.Collection)); }
		}

		public FlowDirection FlowDirection {
			get { return _flowDirection; }
			set {
				if(_flowDirection == value)
					return;

				_flowDirection = value;
				OnFlowDirectionChanged();
			}
		}

		public DimensionTransform WidthTransform {
			get { return _widthTransform; }
			set {
				if(_widthTransform == value)
					return;

				_widthTransform = value;
				OnWidthTransformChanged();
			}
		}

		public DimensionTransform HeightTransform {
			get { return _heightTransform; }
			set {
				if(_heightTransform == value)
					return;

				_heightTransform = value;
				OnHeightTransformChanged();
			}
		}

		protected virtual void OnFlowDirectionChanged() {
			PerformLayout();
			Invalidate();
		}

		protected virtual void OnWidthTransformChanged() {
			PerformLayout();
			Invalidate();
		}

		protected virtual void OnHeightTransformChanged() {
			PerformLayout();
			Invalidate();
		}

		protected override void LayoutChildren(Rect previousDisplayRect) {
			// ScrollSize is reset before layout, and AdaptScrollSize runs after children are
			// placed and mirrored.
			ScrollSize = null;

			// Each NoWrap direction uses the same flow as its wrapping form, with wrapping turned
			// off.
			switch(FlowDirection) {
				case FlowDirection.LeftToRight:
					LayoutChildren_LeftToRight(true);
					break;

				case FlowDirection.RightToLeft:
					LayoutChildren_RightToLeft(true);
					break;

				case FlowDirection.TopDown:
					LayoutChildren_TopDown(true);
					break;

				case FlowDirection.BottomUp:
					LayoutChildren_BottomUp(true);
					break;

				case FlowDirection.LeftToRightNoWrap:
					LayoutChildren_LeftToRight(false);
					break;

				case FlowDirection.RightToLeftNoWrap:
					LayoutChildren_RightToLeft(false);
					break;

				case FlowDirection.TopDownNoWrap:
					LayoutChildren_TopDown(false);
					break;

				case FlowDirection.BottomUpNoWrap:
					LayoutChildren_BottomUp(false);
					break;

				case FlowDirection.CenterHorizontal:
					LayoutChildren_CenterHorizontal();
					break;

				default:
					throw new InvalidOperationException($"Unknown flow direction {FlowDirection}.");
			}

			// The flows count Y upward (Y2 is their top edge); a child's position counts it down from
			// the top, so each placed child is mirrored within the display area.
			foreach(var child in Children.Where(e => e.Visible))
				child.Y = DisplayRect.Y + DisplayRect.Y2 - child.Y - child.Height;

			AdaptScrollSize(true, true);
		}

		/// <summary>
		/// Turns each transform into a target outer size from DisplayRect. Example: width 300 with
		/// Half gives 150. Distribute with 3 visible children gives 100 each, and with none gives
		/// 0.
		/// </summary>
		void CalculateTransformValues() {
			switch(WidthTransform) {
				case DimensionTransform.None:
					_transformValueWidth = -1;
					break;

				case DimensionTransform.Distribute:
					float width = DisplayRect.Width;
					float visibleChildren = Children.Where(e => e.Visible).Count();
					_transformValueWidth = visibleChildren > 0 ? width / visibleChildren : visibleChildren;
					break;

				case DimensionTransform.Full:
					_transformValueWidth = DisplayRect.Width;
					break;

				case DimensionTransform.Half:
					_transformValueWidth = DisplayRect.Width / 2;
					break;

				case DimensionTransform.Third:
					_transformValueWidth = DisplayRect.Width / 3;
					break;

				default:
					throw new InvalidOperationException($"Unknown dimension transfer {WidthTransform}.");
			}

			switch(HeightTransform) {
				case DimensionTransform.None:
					_transformValueHeight = -1;
					break;

				case DimensionTransform.Distribute:
					float height = DisplayRect.Height;
					float visibleChildren = Children.Where(e => e.Visible).Count();
					_transformValueHeight = visibleChildren > 0 ? height / visibleChildren : 0;
					break;

				case DimensionTransform.Full:
					_transformValueHeight = DisplayRect.Height;
					break;

				case DimensionTransform.Half:
					_transformValueHeight = DisplayRect.Height / 2;
					break;

				case DimensionTransform.Third:
					_transformValueHeight = DisplayRect.Height / 3;
					break;

				default:
					throw new InvalidOperationException($"Unknown dimension transform {HeightTransform}.");
			}
		}

		/// <summary>
		/// Rows fill left to right from the top edge, which is DisplayRect.Y2 in the upward space.
		/// The first child never wraps, so a child wider than the panel is still placed. A later
		/// child wraps when its right edge plus margins would pass endX, and the next row starts
		/// below the tallest child of the row before.
		/// </summary>
		void LayoutChildren_LeftToRight(bool wrap) {
			CalculateTransformValues();

			var endX = DisplayRect.Width;
			var offsetX = DisplayRect.X;
			var offsetY = DisplayRect.Y2;
			var isFirst = true;
			float offsetMaxY = 0;

			for(int i = 0; i < Children.Count; i++) {
				var child = Children[i];

				if(!child.Visible)
					continue;

				var bounds = child.Bounds;

				// A transform replaces the size with the target less the margins. Example: target
				// 150 and left plus right margin 10 give width 140.
				if(_transformValueWidth != -1)
					bounds.Width = _transformValueWidth - child.Margin.LeftRight;

				if(_transformValueHeight != -1)
					bounds.Height = _transformValueHeight - child.Margin.TopBottom;

				if(wrap && !isFirst) {
					if(offsetX + bounds.Width + child.Margin.LeftRight > endX) {
						offsetX = DisplayRect.X;
						// Example: a row holding children 20 and 30 tall, margins included, moves
						// the next row down by 30.
						offsetY -= offsetMaxY;
						offsetMaxY = 0;
					}
				}

				bounds.X = offsetX + child.Margin.Left;
				// Y is the child's bottom in the upward space: the row top minus the height and
				// the top margin.
				bounds.Y = offsetY - bounds.Height - child.Margin.Top;

				child.SetBounds(bounds);

				offsetMaxY = Math.Max(offsetMaxY, bounds.Height + child.Margin.TopBottom);
				offsetX += bounds.Width + child.Margin.LeftRight;
				isFirst = false;
			}
		}

		/// <summary>
		/// Works like LeftToRight but moves leftward. endX is the left edge of the last placed
		/// child and starts at DisplayRect.X2. A child wraps once its margin box would go left of
		/// 0.
		/// </summary>
		void LayoutChildren_RightToLeft(bool wrap) {
			CalculateTransformValues();

			var endX = DisplayRect.X2;
			var offsetY = DisplayRect.Y2;
			var isFirst = true;
			float maxOffsetY = 0;

			for(int i = 0; i < Children.Count; i++) {
				var child = Children[i];

				if(!child.Visible)
					continue;

				var bounds = child.Bounds;

				if(_transformValueWidth != -1)
					bounds.Width = _transformValueWidth - child.Margin.LeftRight;

				if(_transformValueHeight != -1)
					bounds.Height = _transformValueHeight - child.Margin.TopBottom;

				if(wrap && !isFirst) {
					if(endX - bounds.Width - child.Margin.LeftRight < 0) {
						endX = DisplayRect.X2;
						offsetY -= maxOffsetY;
						maxOffsetY = 0;
					}
				}

				// The child's right margin sits against endX, and endX then moves left past the
				// whole margin box.
				bounds.X = endX - bounds.Width - child.Margin.Right;
				bounds.Y = offsetY - bounds.Height - child.Margin.Top;

				child.SetBounds(bounds);

				maxOffsetY = Math.Max(maxOffsetY, bounds.Height + child.Margin.TopBottom);
				endX = endX - bounds.Width - child.Margin.LeftRight;
				isFirst = false;
			}
		}

		/// <summary>
		/// Fills columns from the top down. A child wraps when its bottom would fall below 0, and
		/// the new column moves right by the widest child of the column before.
		/// </summary>
		void LayoutChildren_TopDown(bool wrap) {
			CalculateTransformValues();

			var offsetX = DisplayRect.X;
			var offsetY = DisplayRect.Y2;
			var isFirst = true;
			float maxOffsetX = 0;

			for(int i = 0; i < Children.Count; i++) {
				var child = Children[i];

				if(!child.Visible)
					continue;

				var bounds = child.Bounds;

				if(_transformValueWidth != -1)
					bounds.Width = _transformValueWidth - child.Margin.LeftRight;

				if(_transformValueHeight != -1)
					bounds.Height = _transformValueHeight - child.Margin.TopBottom;

				if(wrap && !isFirst) {
					if(offsetY - bounds.Height - child.Margin.TopBottom < 0) {
						offsetX += maxOffsetX;
						offsetY = DisplayRect.Y2;
						maxOffsetX = 0;
					}
				}

				bounds.X = offsetX + child.Margin.Left;
				bounds.Y = offsetY - bounds.Height - child.Margin.Top;

				child.SetBounds(bounds);

				maxOffsetX = Math.Max(maxOffsetX, bounds.Width + child.Margin.LeftRight);
				offsetY = offsetY - bounds.Height - child.Margin.TopBottom;
				isFirst = false;
			}
		}

		/// <summary>
		/// Fills columns from DisplayRect.Y upward. A child wraps when its top would pass
		/// DisplayRect.Height, and the next column restarts at DisplayRect.Y, right of the widest
		/// child so far.
		/// </summary>
		void LayoutChildren_BottomUp(bool wrap) {
			CalculateTransformValues();

			var endY = DisplayRect.Height;
			var offsetX = DisplayRect.X;
			var offsetY = DisplayRect.Y;
			var isFirst = true;
			float maxOffsetX = 0;

			for(int i = 0; i < Children.Count; i++) {
				var child = Children[i];

				if(!child.Visible)
					continue;

				var bounds = child.Bounds;

				if(_transformValueWidth != -1)
					bounds.Width = _transformValueWidth - child.Margin.LeftRight;

				if(_transformValueHeight != -1)
					bounds.Height = _transformValueHeight - child.Margin.TopBottom;

				if(wrap && !isFirst) {
					if(offsetY + bounds.Height + child.Margin.TopBottom > endY) {
						offsetX += maxOffsetX;
						offsetY = DisplayRect.Y;
						maxOffsetX = 0;
					}
				}

				bounds.X = offsetX + child.Margin.Left;
				// Y is the running offset plus the bottom margin, since the column grows upward
				// from its base.
				bounds.Y = offsetY + child.Margin.Bottom;

				child.SetBounds(bounds);

				maxOffsetX = Math.Max(maxOffsetX, bounds.Width + child.Margin.LeftRight);
				offsetY = offsetY + bounds.Height + child.Margin.TopBottom;
				isFirst = false;
			}
		}

		/// <summary>
		/// Centres one row using the children's own widths; only HeightTransform is applied here,
		/// not WidthTransform. If the total width with margins exceeds DisplayRect.Width, it lays
		/// out left to right without wrapping. Example: width 300 and children totalling 200 start
		/// at DisplayRect.X + 50.
		/// </summary>
		void LayoutChildren_CenterHorizontal() {
			var parentWidth = DisplayRect.Width;
			var childWidth = Children.Where(e => e.Visible).Sum(e => e.Size.Width + e.Margin.LeftRight);

			if(childWidth > parentWidth) {
				LayoutChildren_LeftToRight(false);
				return;
			}

			CalculateTransformValues();

			var centerOffset = (parentWidth - childWidth) / 2f;
			var offsetX = DisplayRect.X + centerOffset;
			var offsetY = DisplayRect.Y2;

			for(int i = 0; i < Children.Count; i++) {
				var child = Children[i];

				if(!child.Visible)
					continue;

				var bounds = child.Bounds;

				if(_transformValueHeight != -1)
					bounds.Height = _transformValueHeight - child.Margin.TopBottom;

				bounds.X = offsetX + child.Margin.Left;
				bounds.Y = offsetY - bounds.Height - child.Margin.Top;

				child.SetBounds(bounds);
				offsetX += bounds.Width + child.Margin.LeftRight;
			}
		}
	}
}
