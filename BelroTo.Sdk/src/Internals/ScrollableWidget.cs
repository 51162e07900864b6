using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
  /// <summary>
  /// A widget that represents a scrollable container of widgets.
  /// </summary>
  public class ScrollableWidget : ContainerWidget
  {
    #region Events

    /// <summary>
    /// Raised when the contents have been scrolled.
    /// </summary>
    public event ScrollEventHandler Scrolled;

    /// <summary>
    /// The engine raises this callback with the axis that scrolled. Nothing in the shown code calls
    /// it, so do not rename it or change its signature.
    /// </summary>
    void OnScrolled(SliderDirection direction)
    {
      // Does nothing when no handler is attached.
      if (Scrolled != null) Scrolled(direction);
    }

    #endregion

    #region Interop

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern System.IntPtr INTL_Create(object o);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern SliderWidget INTL_GetScrollbar(System.IntPtr ptr, SliderDirection direction);

    /// <summary>
    /// One native setter serves both axes, and the direction picks which scrollbar slot to fill.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetScrollbar(System.IntPtr ptr, SliderDirection direction, System.IntPtr scrollbarPtr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern float INTL_GetScrolling(System.IntPtr ptr, SliderDirection direction);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetScrolling(System.IntPtr ptr, SliderDirection direction, float value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern Vector2 INTL_GetScrollAreaSize(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetScrollAreaSize(System.IntPtr ptr, ref Vector2 size);

    #endregion

    #region Constructors

    /// <summary>
    /// Create a new <see cref="ScrollableWidget"/>.
    /// </summary>
    public ScrollableWidget() { }

    internal ScrollableWidget(System.IntPtr ptr) : base(ptr) { }

    #endregion

    #region Methods

    /// <summary>
    /// Overridden so the native side builds a scrollable container rather than a plain container.
    /// </summary>
    internal override System.IntPtr Create()
    {
      return INTL_Create(this);
    }

    #endregion

    #region Properties

    /// <summary>
    /// The horizontal scrollbar.
    /// </summary>
    public SliderWidget HorizontalScrollbar
    {
      get { return INTL_GetScrollbar(Ptr, SliderDirection.Horizontal); }
      // Any SliderWidget can serve as the scrollbar. Null becomes a null pointer, which clears the
      // horizontal slot.
      set { INTL_SetScrollbar(Ptr, SliderDirection.Horizontal, value.GetPtrOrNull()); }
    }

    /// <summary>
    /// The vertical scrollbar.
    /// </summary>
    public SliderWidget VerticalScrollbar
    {
      get { return INTL_GetScrollbar(Ptr, SliderDirection.Vertical); }
      // Null clears the vertical scrollbar slot in the same way.
      set { INTL_SetScrollbar(Ptr, SliderDirection.Vertical, value.GetPtrOrNull()); }
    }

    /// <summary>
    /// The Horizontal scroll level, between 0 and 1.
    /// </summary>
    public float HorizontalScrolling
    {
      get { return INTL_GetScrolling(Ptr, SliderDirection.Horizontal); }
      // The setter passes the value straight through with no clamp to the range 0 to 1.
      set { INTL_SetScrolling(Ptr, SliderDirection.Horizontal, value); }
    }

    /// <summary>
    /// The vertical scroll level, between 0 and 1.
    /// </summary>
    public float VerticalScrolling
    {
      get { return INTL_GetScrolling(Ptr, SliderDirection.Vertical); }
      set { INTL_SetScrolling(Ptr, SliderDirection.Vertical, value); }
    }

    /// <summary>
    /// The size of the scrolling area. Using zero for
    /// any component will make the area match the size of
    /// the scrolled contents. Defaults to {0, 0}
    /// </summary>
    public Vector2 ScrollAreaSize
    {
      get { return INTL_GetScrollAreaSize(Ptr); }
      // Each axis is treated on its own. For example, {300, 0} fixes the width at 300 while the
      // height follows the contents.
      set { INTL_SetScrollAreaSize(Ptr, ref value); }
    }

    #endregion
  }
}
