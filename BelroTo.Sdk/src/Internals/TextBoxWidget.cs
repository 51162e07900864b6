using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
  /// <summary>
  /// A widget that represents a text box.
  /// </summary>
  public class TextBoxWidget : TextWidget
  {
    #region Events

    /// <summary>
    /// Raised when the contents of the text box have changed.
    /// </summary>
    public event VoidEventHandler TextChanged;

    /// <summary>
    /// The engine raises this on edits. Nothing in the shown code calls it, so keep the name and
    /// signature as they are.
    /// </summary>
    void OnTextChanged()
    {
      // Does nothing when no handler is attached.
      if (TextChanged != null) TextChanged();
    }

    #endregion

    #region Interop

    [MethodImpl(MethodImplOptions.InternalCall)]
    private static extern System.IntPtr INTL_Create(object o);

    #endregion

    #region Constructors

    /// <summary>
    /// Create a new <see cref="TextBoxWidget"/>.
    /// </summary>
    public TextBoxWidget() { }

    internal TextBoxWidget(System.IntPtr ptr) : base(ptr) { }

    #endregion

    #region Methods

    /// <summary>
    /// Overrides TextWidget.Create so an editable text box is built instead of a plain label. All
    /// the text properties are inherited.
    /// </summary>
    internal override System.IntPtr Create()
    {
      return INTL_Create(this);
    }

    #endregion
  }
}
