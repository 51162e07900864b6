/*
 * Wraps a native text widget so managed code can read and set its text, font, color, size,
 * padding, sizing mode and alignment. The class holds no fields of its own: every property getter
 * and setter makes one internal call, keyed by the handle the base Widget class exposes as Ptr, so
 * the native object holds all the state. Create hands the managed instance itself to the native
 * side and returns the pointer it gets back. Struct values (Vector2, Border) go to the native side
 * by reference, while enums, strings and uint colors go by value.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
  /// <summary>
  /// A widget that represents text.
  /// </summary>
  public class TextWidget : Widget
  {
    #region Interop

    /// <summary>
    /// Takes the managed object rather than a handle and returns the new native pointer that Create
    /// passes on.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern System.IntPtr INTL_Create(object o);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern string INTL_GetText(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetText(System.IntPtr ptr, string text);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern Font INTL_GetTextFont(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTextFont(System.IntPtr ptr, System.IntPtr fontPtr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern uint INTL_GetTextColor(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTextColor(System.IntPtr ptr, uint color);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern Vector2 INTL_GetTextSize(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTextSize(System.IntPtr ptr, ref Vector2 size);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern Border INTL_GetTextBorder(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTextBorder(System.IntPtr ptr, ref Border border);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern TextSizing INTL_GetTextSizing(System.IntPtr ptr);

    /// <summary>
    /// The parameter is named alignment, but it carries the TextSizing value given to the
    /// TextSizing setter.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTextSizing(System.IntPtr ptr, TextSizing alignment);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern TextHorizontalAlignment INTL_GetTextHorizontalAlignment(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTextHorizontalAlignment(System.IntPtr ptr, TextHorizontalAlignment alignment);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern TextVerticalAlignment INTL_GetTextVerticalAlignment(System.IntPtr ptr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern void INTL_SetTextVerticalAlignment(System.IntPtr ptr, TextVerticalAlignment alignment);

    #endregion

    #region Constructors

    /// <summary>
    /// Create a new <see cref="TextWidget"/>.
    /// </summary>
    public TextWidget() { }

    /// <summary>
    /// Takes an already existing native pointer and passes it to the base constructor, while the
    /// public constructor passes nothing.
    /// </summary>
    internal TextWidget(System.IntPtr ptr) : base(ptr) { }

    #endregion

    #region Methods

    /// <summary>
    /// TextBoxWidget overrides this again with its own private INTL_Create, because each class
    /// declares its own extern of that name.
    /// </summary>
    internal override System.IntPtr Create()
    {
      return INTL_Create(this);
    }

    #endregion

    #region Properties

    /// <summary>
    /// The text.
    /// </summary>
    public string Text
    {
      // No value is cached on the managed side, so each read of Text makes a new call into the
      // native widget.
      get { return INTL_GetText(Ptr); }
      set { INTL_SetText(Ptr, value); }
    }

    /// <summary>
    /// The text font.
    /// </summary>
    public Font TextFont
    {
      get { return INTL_GetTextFont(Ptr); }
      // Unlike the Model and Animator setters in ModelWidget, which use GetPtrOrNull, this setter
      // gets the font pointer through GetPtrOrThrow.
      set { INTL_SetTextFont(Ptr, value.GetPtrOrThrow()); }
    }

    /// <summary>
    /// The text color. Text has to be black (000000) to be tinted.
    /// </summary>
    public uint TextColor
    {
      get { return INTL_GetTextColor(Ptr); }
      set { INTL_SetTextColor(Ptr, value); }
    }

    /// <summary>
    /// The size of the rendered text.
    /// </summary>
    public Vector2 TextSize
    {
      get { return INTL_GetTextSize(Ptr); }
      // The setter's value is a local copy of the caller's struct, so passing it by ref cannot
      // change the caller's variable.
      set { INTL_SetTextSize(Ptr, ref value); }
    }

    /// <summary>
    /// The border to leave padding between text and widget edges.
    /// </summary>
    public Border TextBorder
    {
      get { return INTL_GetTextBorder(Ptr); }
      // Border is passed by ref in the same way as TextSize.
      set { INTL_SetTextBorder(Ptr, ref value); }
    }

    /// <summary>
    /// The text-sizing rendering mode.
    /// </summary>
    public TextSizing TextSizing
    {
      get { return INTL_GetTextSizing(Ptr); }
      set { INTL_SetTextSizing(Ptr, value); }
    }

    /// <summary>
    /// The horizontal alignment of the text.
    /// </summary>
    public TextHorizontalAlignment TextHorizontalAlignment
    {
      get { return INTL_GetTextHorizontalAlignment(Ptr); }
      set { INTL_SetTextHorizontalAlignment(Ptr, value); }
    }

    /// <summary>
    /// The vertical alignment of the text.
    /// </summary>
    public TextVerticalAlignment TextVerticalAlignment
    {
      get { return INTL_GetTextVerticalAlignment(Ptr); }
      set { INTL_SetTextVerticalAlignment(Ptr, value); }
    }

    #endregion
  }
}
