using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
  /// <summary>
  /// A widget that displays a <see cref="Model"/>.
  /// </summary>
  public class ModelWidget : Widget
  {
    #region Interop

    /// <summary>
    /// The native side receives this managed instance so the engine can link the new native widget
    /// to it.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern System.IntPtr INTL_Create(object o);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern bool INLT_GetAutoFrame(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INLT_SetAutoFrame(System.IntPtr ptr, bool value);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern View INTL_GetView(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern Model INTL_GetModel(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetModel(System.IntPtr ptr, System.IntPtr modelPtr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern Animator INTL_GetAnimator(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetAnimator(System.IntPtr ptr, System.IntPtr animatorPtr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern Transform INTL_GetTransform(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTransform(System.IntPtr ptr, ref Transform transform);

    #endregion

    #region Constructors

    /// <summary>
    /// Create a new <see cref="ModelWidget"/>.
    /// </summary>
    public ModelWidget() { }

    /// <summary>
    /// Wraps an existing native widget by its pointer, without creating a new one through Create.
    /// </summary>
    internal ModelWidget(System.IntPtr ptr) : base(ptr) { }

    #endregion

    #region Methods

    /// <summary>
    /// Called by the base class to make the native widget; each subclass overrides it so the engine
    /// builds the matching widget type.
    /// </summary>
    internal override System.IntPtr Create()
    {
      return INTL_Create(this);
    }

    #endregion

    #region Properties

    /// <summary>
    /// The auto frame setting of the model.
    /// </summary>
    public bool AutoFrame
    {
      get { return INLT_GetAutoFrame(Ptr); }
      set { INLT_SetAutoFrame(Ptr, value); }
    }

    /// <summary>
    /// The view of the underlying model.
    /// </summary>
    public View View { get { return INTL_GetView(Ptr); } }

    /// <summary>
    /// The underlying model for this widget.
    /// </summary>
    public Model Model
    {
      get { return INTL_GetModel(Ptr); }
      // A null model is passed as a null pointer, which detaches the model instead of throwing.
      set { INTL_SetModel(Ptr, value.GetPtrOrNull()); }
    }

    /// <summary>
    /// The animator used to animate the underlying model.
    /// </summary>
    public Animator Animator
    {
      get { return INTL_GetAnimator(Ptr); }
      // A null animator becomes a null pointer, in the same way as Model.
      set { INTL_SetAnimator(Ptr, value.GetPtrOrNull()); }
    }

    /// <summary>
    /// The offset transform to apply to the underlying model.
    /// </summary>
    public Transform Transform
    {
      get { return INTL_GetTransform(Ptr); }
      // The transform is passed by reference to the native call, so no copy is made at the call
      // boundary.
      set { INTL_SetTransform(Ptr, ref value); }
    }

    #endregion
  }
}
