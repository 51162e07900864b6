using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
  /// <summary>
  /// A widget that represents a slider.
  /// </summary>
  public class SliderWidget : Widget
  {
    #region Interop

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern System.IntPtr INTL_Create(object o);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern SliderDirection INTL_GetDirection(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetDirection(System.IntPtr ptr, SliderDirection value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern uint INTL_GetHandleTint(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetHandleTint(System.IntPtr ptr, uint tint);

    /// <summary>
    /// The signature is the same as the progress bar's material call, so both widgets take UVs in
    /// the same corner order.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetHandleMaterial(
      System.IntPtr ptr, System.IntPtr materialPtr,
      ref Vector2 lowerLeftUv, ref Vector2 upperRightUv);

    #endregion

    #region Constructors

    /// <summary>
    /// Create a new <see cref="SliderWidget"/>.
    /// </summary>
    public SliderWidget() { }

    internal SliderWidget(System.IntPtr ptr) : base(ptr) { }

    #endregion

    #region Methods

    /// <summary>
    /// Overridden so the native side builds a slider rather than a plain widget.
    /// </summary>
    internal override System.IntPtr Create()
    {
      return INTL_Create(this);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the handle material.
    /// </summary>
    /// <param name="material">The material to use.</param>
    public void SetHandleMaterial(Material material)
    {
      // Uses the same default UVs as ProgressBarWidget.SetBarMaterial: the full texture, with V
      // flipped.
      SetHandleMaterial(material, new Vector2(0.0f, 1.0f), new Vector2(1.0f, 0.0f));
    }

    /// <summary>
    /// Sets the handle material.
    /// </summary>
    /// <param name="material">The material to set.</param>
    /// <param name="lowerLeftUv">The lower left UV point to use when rendering.</param>
    /// <param name="upperRightUv">The upper right UV point to use when rendering.</param>
    public void SetHandleMaterial(Material material, Vector2 lowerLeftUv, Vector2 upperRightUv)
    {
      // A null material becomes a null pointer, which the engine receives as it is.
      INTL_SetHandleMaterial(Ptr, material.GetPtrOrNull(), ref lowerLeftUv, ref upperRightUv);
    }

    #endregion

    #region Properties

    /// <summary>
    /// The direction the slider should move.
    /// </summary>
    public SliderDirection Direction
    {
      get { return INTL_GetDirection(Ptr); }
      set { INTL_SetDirection(Ptr, value); }
    }

    /// <summary>
    /// The tint of the handle.
    /// </summary>
    public uint HandleTint
    {
      get { return INTL_GetHandleTint(Ptr); }
      set { INTL_SetHandleTint(Ptr, value); }
    }

    #endregion
  }
}
