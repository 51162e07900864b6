/*
 * A widget-backed GUI control that keeps layout, colour, visibility and text settings and tracks
 * what must be redone before the next draw. Property setters and Invalidate record the pending
 * work in InvalidationState. Some setters also push a redraw up the Parent chain. Render, called
 * each frame, acts on that state: it hides the widget, shows it again, or refreshes it, then
 * clears the state. Subclasses supply the widget and its show and hide steps.
 */
using System;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal abstract class GuiControl : ILayoutable
    {
        /// <summary>
        /// When set, it is read again on each Refresh and base UpdateWidget call, and its result
        /// overwrites Visible.
        /// </summary>
        public Func<bool> VisibleFunc;

        public GuiControl()
        {
            // Starting at RequiresRedraw makes the first Render build the widget through
            // ShowWidget.
            this.InvalidationState = GuiControlInvalidationState.RequiresRedraw;
        }

        public virtual AbstractGuiRenderer Owner { get; set; }

        public GuiPoint Position
        {
            get
            {
                return this._location;
            }
            set
            {
                this._location = value;
                // Moving the control only calls the hook. It does not invalidate, so the widget is
                // not rebuilt for a position change alone.
                this.OnLocationChanged();
            }
        }

        public GuiHorizontalAlignment HorizontalAlignment
        {
            get
            {
                return this._horizontalAlignment;
            }
            set
            {
                this._horizontalAlignment = value;
            }
        }

        public GuiVerticalAlignment VerticalAlignment
        {
            get
            {
                return this._verticalAlignment;
            }
            set
            {
                this._verticalAlignment = value;
            }
        }

        public TextHorizontalAlignment TextHorizontalAlignment
        {
            get
            {
                return this._textHorizontalAlignment;
            }
            set
            {
                this._textHorizontalAlignment = value;
            }
        }

        public TextVerticalAlignment TextVerticalAlignment
        {
            get
            {
                return this._textVerticalAlignment;
            }
            set
            {
                this._textVerticalAlignment = value;
            }
        }

        public virtual GuiSize Size
        {
            get
            {
                return this._size;
            }
            set
            {
                // Only a real change counts, so setting an equal size does not trigger a redraw of
                // this control and its parents.
                if (!this._size.IsSame(value))
                {
                    this._size = value;
                    this.OnSizeChanged();
                    this.Invalidate(true, true);
                }
            }
        }

        public GuiColor BackColor
        {
            get
            {
                return this._backColor;
            }
            set
            {
                // The colour and the material both raise OnBackColorChanged and redraw only this
                // control, not its parent.
                this._backColor = value;
                this.OnBackColorChanged();
                this.Invalidate(true, false);
            }
        }

        public Material BackMaterial
        {
            get
            {
                return this._backMaterial;
            }
            set
            {
                this._backMaterial = value;
                this.OnBackColorChanged();
                this.Invalidate(true, false);
            }
        }

        public bool Visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                // Setting the same value does nothing, so the parent chain is not redrawn again.
                if (this._visible == value)
                {
                    return;
                }
                this._visible = value;
                this.Invalidate(true, true);
                this.OnVisibleChanged();
            }
        }

        /// <summary>
        /// Only the widget is taken down; Visible stays as it was, so the next Render calls
        /// ShowWidget again if the control is still visible.
        /// </summary>
        public void Hide()
        {
            this.HideWidget();
            this.IsShown = false;
        }

        /// <summary>
        /// Base behaviour only re-reads VisibleFunc. Render calls it when the state is
        /// RequiresUpdate, and then sets the state back to None.
        /// </summary>
        protected virtual void UpdateWidget()
        {
            if (VisibleFunc != null)
            {
                this.Visible = VisibleFunc.Invoke();
            }
        }

        public float TextSize
        {
            get
            {
                return this._textSize;
            }
            set
            {
                this._textSize = value;
                // A text size change asks for an update only, so the widget is refreshed in place
                // rather than rebuilt, unless a redraw is already pending.
                this.Invalidate(false, false);
            }
        }

        public abstract Widget ControlWidget { get; }

        protected abstract void HideWidget();

        protected abstract void ShowWidget();

        public virtual void Render()
        {
            // A pending redraw is done by hiding the widget here and showing it again below. For
            // example, after a Size change a shown control goes HideWidget, then ShowWidget, then
            // OnRender.
            if (this.IsShown && (!this.Visible || this.InvalidationState == GuiControlInvalidationState.RequiresRedraw))
            {
                this.HideWidget();
                this.IsShown = false;
            }
            if (!this.Visible)
            {
                // A hidden control returns before the reset at the end, so its pending
                // InvalidationState stays until it is visible again.
                return;
            }
            if (!this.IsShown)
            {
                this.ShowWidget();
                this.IsShown = true;
            }
            this.OnRender();
            if (this.InvalidationState == GuiControlInvalidationState.RequiresUpdate)
            {
                this.UpdateWidget();
            }
            // Clearing the state here means each Render deals with a request only once.
            this.InvalidationState = GuiControlInvalidationState.None;
        }

        public virtual void Refresh()
        {
            if (VisibleFunc != null)
            {
                this.Visible = VisibleFunc.Invoke();
            }
        }

        public virtual void Invalidate(bool requiresRedraw = false, bool requiresParentRedraw = false)
        {
            // A redraw request always wins. A plain request only raises None to RequiresUpdate, so
            // it never lowers a pending RequiresRedraw.
            if (requiresRedraw)
            {
                this.InvalidationState = GuiControlInvalidationState.RequiresRedraw;
            }
            else if (this.InvalidationState == GuiControlInvalidationState.None)
            {
                this.InvalidationState = GuiControlInvalidationState.RequiresUpdate;
            }
            if (requiresParentRedraw && this.Parent != null)
            {
                // The parent is always asked to pass the request on, so a Size or Visible change
                // walks up to the root. Each level gets this call's redraw flag.
                this.Parent.Invalidate(requiresRedraw, true);
            }
        }

        public virtual void Close()
        {
            // Closing only hides the control; OnClose is not called here.
            this.Visible = false;
        }

        public ILayoutable Parent { get; set; }

        public GuiControlInvalidationState InvalidationState { get; set; }

        protected virtual void OnLocationChanged()
        {
        }

        protected virtual void OnSizeChanged()
        {
        }

        protected virtual void OnBackColorChanged()
        {
        }

        protected virtual void OnVisibleChanged()
        {
        }

        protected virtual void OnRender()
        {
        }

        public virtual void OnClose()
        {
        }

        private GuiPoint _location;
        private GuiSize _size;
        private GuiColor _backColor;
        private Material _backMaterial;
        protected bool IsShown;
        /// <summary>
        /// Defaults: text size 2, visible, and every alignment centred.
        /// </summary>
        private float _textSize = 2f;
        private bool _visible = true;
        private GuiHorizontalAlignment _horizontalAlignment = GuiHorizontalAlignment.Center;
        private GuiVerticalAlignment _verticalAlignment = GuiVerticalAlignment.Center;
        private TextHorizontalAlignment _textHorizontalAlignment = TextHorizontalAlignment.Center;
        private TextVerticalAlignment _textVerticalAlignment = TextVerticalAlignment.Center;
    }
}
