using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
  /// <summary>
  /// A widget that displays a progress bar.
  /// </summary>
  public class ProgressBarWidget : Widget
  {
    #region Interop

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern System.IntPtr INTL_Create(object o);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern ProgressBarDirection INTL_GetDirection(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetDirection(System.IntPtr ptr, ProgressBarDirection value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern float INTL_GetValue(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetValue(System.IntPtr ptr, float value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern uint INTL_GetBarTint(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetBarTint(System.IntPtr ptr, uint tint);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetBarMaterial(
      System.IntPtr ptr, System.IntPtr materialPtr,
      ref Vector2 lowerLeftUv, ref Vector2 upperRightUv);

    #endregion

    #region Constructors

    /// <summary>
    /// Create a new <see cref="ProgressBarWidget"/>.
    /// </summary>
    public ProgressBarWidget() { }

    internal ProgressBarWidget(System.IntPtr ptr) : base(ptr) { }

    #endregion

    #region Methods

    /// <summary>
    /// Each subclass overrides this so the native side builds a progress bar rather than a plain
    /// widget.
    /// </summary>
    internal override System.IntPtr Create()
    {
      return INTL_Create(this);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the bar material.
    /// </summary>
    /// <param name="material">The material to use.</param>
    public void SetBarMaterial(Material material)
    {
      // The default UVs run from (0, 1) at the lower left to (1, 0) at the upper right, so the
      // whole texture is used with V flipped, top of the image at the top of the bar.
      SetBarMaterial(material, new Vector2(0.0f, 1.0f), new Vector2(1.0f, 0.0f));
    }

    /// <summary>
    /// Sets the bar material.
    /// </summary>
    /// <param name="material">The material to set.</param>
    /// <param name="lowerLeftUv">The lower left UV point to use when rendering.</param>
    /// <param name="upperRightUv">The upper right UV point to use when rendering.</param>
    public void SetBarMaterial(Material material, Vector2 lowerLeftUv, Vector2 upperRightUv)
    {
      // A null material becomes a null pointer. The UVs are passed by reference only for the
      // native call, and the caller's values stay unchanged.
      INTL_SetBarMaterial(Ptr, material.GetPtrOrNull(), ref lowerLeftUv, ref upperRightUv);
    }

    #endregion

    #region Properties

    /// <summary>
    /// The direction the progress bar should grow.
    /// </summary>
    public ProgressBarDirection Direction
    {
      get { return INTL_GetDirection(Ptr); }
      set { INTL_SetDirection(Ptr, value); }
    }

    /// <summary>
    /// The progress bar value.
    /// </summary>
    public float Value
    {
      get { return INTL_GetValue(Ptr); }
      // The setter does no range check here. Any clamping or scaling of the value is left to the
      // engine.
      set { INTL_SetValue(Ptr, value); }
    }

    /// <summary>
    /// The tint of the progress bar.
    /// </summary>
    public uint BarTint
    {
      get { return INTL_GetBarTint(Ptr); }
      // The tint is a packed colour in one uint, in the same form as TextColor and HandleTint.
      set { INTL_SetBarTint(Ptr, value); }
    }

    #endregion
  }
}
