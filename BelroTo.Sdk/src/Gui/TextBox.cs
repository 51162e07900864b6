/*
 * Provides an editable text field. Mouse and keyboard handlers move CaretPos and change Text
 * through TextInternal, and every OnUpdate redraws by clearing the content parts and adding text
 * plus a caret. Multi-line text is laid out and drawn in one call. Single-line text keeps a
 * horizontal scroll state in _shiftAlign and _shiftPos that shows only a prefix or suffix of a
 * string too wide for the control, and it caches the shown string and its per-character draw
 * infos. Property and layout changes set _drawCacheNeedsUpdate, and changes to layout inputs also
 * null _displayDrawInfos so the next measure is forced. While focused, OnFrame blinks the caret.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
	/// <summary/>
	public class TextBox : Control
	{
		TypedBindingCollection<TextBox> _typedDataBinding = null;

        Alignment _textAlign = Alignment.MiddleLeft;
        bool _multiline;

        /// <summary>
        /// With the default Int32.MaxValue, OnKeyPress in effect never refuses a character.
        /// </summary>
        int _maxLength = Int32.MaxValue;

        int _caretPos;
        bool _caretVisible;

        char _passwordChar;

        /// <summary>
        /// Time since the caret last changed state. The CaretVisible setter resets it, so each edit
        /// or caret move keeps the caret lit for a full blink interval.
        /// </summary>
        float _caretIntervalTime;
        bool _drawCacheNeedsUpdate = true;
        /// <summary>
        /// True only while TextInternal is assigning Text. It tells OnTextChanged not to clamp the
        /// caret, because the editing handler sets CaretPos itself right afterwards.
        /// </summary>
        bool _isInternalTextChange;

        bool _readOnly;

        /// <summary>
        /// None means the whole text is shown. Left means the text from _shiftPos on is shown
        /// left-aligned, with the start hidden. Right means the text before _shiftPos is shown
        /// right-aligned, with the end hidden.
        /// </summary>
        Alignment _shiftAlign;
        int _shiftPos;

        /// <summary>
        /// Together these hold the cached single-line output: the shown substring, its
        /// per-character draw infos, and the draw info at the caret.
        /// </summary>
        string _displayText;
        FontCharacterDrawInfo[] _displayDrawInfos;
        FontCharacterDrawInfo _displayCaretInfo;

		/// <summary />
		public TextBox()
		{

		}

		/// <summary />
        public TextBox( Appearance appearance )
            : base( appearance )
        {
        }

        /// <summary/>
        public TypedBindingCollection<TextBox> DataBinding
		{
			[DebuggerStepThrough]
			get { return _typedDataBinding ?? ( _typedDataBinding = new TypedBindingCollection<TextBox>( base.DataBinding ) ); }
		}

        /// <summary />
        public Alignment TextAlign
        {
            get { return _textAlign; }

            set
            {
                if( _textAlign == value )
                    return;

                _textAlign = value;
                OnTextAlignChanged();
            }
        }

        /// <summary />
        public bool Multiline
        {
            get { return _multiline; }
            set
            {
                if( _multiline == value )
                    return;

                _multiline = value;
                OnMultilineChanged();
            }
        }

        /// <summary />
        public char PasswordChar
        {
            get { return _passwordChar; }
            set
            {
                if( _passwordChar == value )
                    return;

                _passwordChar = value;
                OnPasswordCharChanged();
            }
        }

        /// <summary />
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                // Negative values are rejected before the equality check. Zero is accepted and
                // blocks all typing in OnKeyPress.
                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "value", "The maximum length cannot be less than 0." );

                if( _maxLength == value )
                    return;

                _maxLength = value;
                OnMaxLengthChanged();
            }
        }

        /// <summary />
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                if( _readOnly == value )
                    return;

                _readOnly = value;
                OnReadOnlyChanged();
            }
        }

        /// <summary/>
        protected string TextInternal
        {
            set
            {
                try
                {
                    // The flag is reset in finally so that a throwing Text setter cannot leave
                    // later external changes unclamped.
                    _isInternalTextChange = true;
                    Text = value;
                }
                finally
                {
                    _isInternalTextChange = false;
                }
            }
        }

        /// <summary />
        protected int CaretPos
        {
            get
            {
                return _caretPos;
            }
            set
            {
                _caretPos = value;

                // Moving the caret may change which part of the single-line text has to be
                // scrolled into view, so the cache is marked stale.
                _drawCacheNeedsUpdate = true;
                Invalidate();
            }
        }

        /// <summary />
        protected bool CaretVisible
        {
            get
            {
                return _caretVisible;
            }
            set
            {
                _caretVisible = value;
                _caretIntervalTime = 0;

                Invalidate();
            }
        }

        /// <summary />
        protected virtual void OnTextAlignChanged()
        {
            _drawCacheNeedsUpdate = true;
            // Alignment changes where characters are placed, so the measured infos are dropped
            // even if the shown string stays the same.
            _displayDrawInfos = null;

            Invalidate();
        }

        /// <summary />
        protected virtual void OnMultilineChanged()
        {
            _drawCacheNeedsUpdate = true;

            Invalidate();
        }

        /// <summary />
        protected virtual void OnPasswordCharChanged()
        {
            _drawCacheNeedsUpdate = true;
            _displayDrawInfos = null;

            Invalidate();
        }

        /// <summary />
        protected virtual void OnMaxLengthChanged()
        {
        }

        /// <summary />
        protected virtual void OnReadOnlyChanged()
        {
        }

        /// <summary />
        protected override void OnMouseDown( KeyCode button, Point position )
        {
            base.OnMouseDown( button, position );

            if ( string.IsNullOrEmpty( Text ) )
            {
                CaretPos = 0;
            }
            else
            {
                var x = position.X;

                var drawInfos = default(FontCharacterDrawInfo[]);
                // Hit-testing starts at the position after the last character and steps left one
                // character at a time.
                var caretPos = Text.Length;

                if( _multiline )
                {
                    drawInfos = Font.GetDrawInfo( Text, DisplayRect, TextAlign, TextSizing.MultiLine );
                }
                else
                {
                    // Single-line hit-testing reuses the cached infos of the shown substring. When
                    // the text is shifted Right, the shown text ends at _shiftPos, so counting
                    // starts there.
                    drawInfos = _displayDrawInfos;

                    if( _shiftAlign == Alignment.Right )
                        caretPos = _shiftPos;
                }

                // For example, suppose Text is "abc" with infos at x 0, 10, 20, 30 and a click at
                // x 15. Entries 3 and 2 lie right of the click, so the caret drops to 1, and entry
                // 1 stops the loop, giving caret 1. Entry 0 is never tested, so the caret cannot
                // go below its starting value minus (entries - 1).
                for( var c = drawInfos.Length - 1; c > 0; c-- )
                {
                    var drawInfo = drawInfos[ c ];

                    if( x >= drawInfo.OutPosition.X )
                    {
                        break;
                    }
                    else
                    {
                        caretPos--;
                    }
                }

                CaretPos = caretPos;
            }

            CaretVisible = true;
        }

        /// <summary />
        protected override void OnKeyDown( KeyCode key )
        {
            base.OnKeyDown( key );

            if( key == KeyCode.BackSpace )
            {
                if( !ReadOnly && !string.IsNullOrEmpty( Text ) && CaretPos > 0 )
                {
                    // Text is shortened before the caret moves back. Because the change is
                    // internal, OnTextChanged does not clamp the caret in between.
                    TextInternal = Text.Remove( CaretPos - 1, 1 );
                    CaretPos = CaretPos - 1;

                    CaretVisible = true;
                }
            }
            else if( key == KeyCode.Delete )
            {
                if( !ReadOnly && !string.IsNullOrEmpty( Text ) && CaretPos < Text.Length )
                {
                    // Delete removes the character after the caret, so the caret index stays the
                    // same.
                    TextInternal = Text.Remove( CaretPos, 1 );

                    CaretVisible = true;
                }
            }
            else if( key == KeyCode.Left )
            {
                if( CaretPos > 0 )
                {
                    CaretPos = CaretPos - 1;
                    CaretVisible = true;
                }
            }
            else if( key == KeyCode.Right )
            {
                if( !string.IsNullOrEmpty( Text ) && CaretPos < Text.Length )
                {
                    CaretPos = CaretPos + 1;
                    CaretVisible = true;
                }
            }
            else if( key == KeyCode.Home )
            {
                if( CaretPos > 0 )
                {
                    CaretPos = 0;
                    CaretVisible = true;
                }
            }
            else if( key == KeyCode.End )
            {
                if( !string.IsNullOrEmpty( Text ) && CaretPos < Text.Length )
                {
                    CaretPos = Text.Length;
                    CaretVisible = true;
                }
            }
			else if (key == KeyCode.Enter)
			{
				// Enter clears focus, which ends editing through OnFocusLost instead of inserting
				// a line break.
				this.Manager.FocusedControl = null;
			}
        }

        /// <summary />
        protected override void OnKeyPress( char key )
        {
            base.OnKeyPress( key );

            if( !ReadOnly )
            {
                var text = Text ?? string.Empty;

                // A character is inserted only while the text is shorter than MaxLength. For
                // example, with MaxLength 3, "abc" takes nothing more.
                if( text.Length < MaxLength )
                {
                    TextInternal = text.Insert( CaretPos, key.ToString() );
                    CaretPos++;

                    CaretVisible = true;
                }
            }
        }

        /// <summary />
        protected override void OnFrame( float time )
        {
            base.OnFrame( time );

            if( !Focused )
                return;

            _caretIntervalTime += time;

            // Assigning CaretVisible resets _caretIntervalTime, so the caret toggles once per
            // CaretBlinkRate.
            if( _caretIntervalTime > GuiSettings.CaretBlinkRate )
            {
                CaretVisible = !CaretVisible;
            }
        }

        /// <summary />
        protected override void OnFocusGot()
        {
            base.OnFocusGot();
            CaretVisible = true;
        }

        /// <summary />
        protected override void OnFocusLost()
        {
            base.OnFocusLost();
            CaretVisible = false;
        }

        /// <summary />
        protected override void OnTextChanged()
        {
            // External assignments can shorten the text under the caret. For example, caret 10
            // with Text set to "abc" moves the caret to 3.
            if( !_isInternalTextChange )
            {
                var text = Text ?? string.Empty;

                if( CaretPos > text.Length )
                    CaretPos = text.Length;
            }

            _drawCacheNeedsUpdate = true;

            base.OnTextChanged();
        }

        /// <summary />
        protected override void OnSizeChanged()
        {
            _drawCacheNeedsUpdate = true;
            // Size, margins, padding and font change how characters are measured, so these
            // handlers null the cached infos as well as marking the cache stale.
            _displayDrawInfos = null;

            base.OnSizeChanged();
        }

        /// <summary />
        protected override void OnContentMarginChanged()
        {
            _drawCacheNeedsUpdate = true;
            _displayDrawInfos = null;

            base.OnContentMarginChanged();
        }

        /// <summary />
        protected override void OnPaddingChanged()
        {
            _drawCacheNeedsUpdate = true;
            _displayDrawInfos = null;

            base.OnPaddingChanged();
        }

        /// <summary />
        protected override void OnFontChanged()
        {
            _drawCacheNeedsUpdate = true;
            _displayDrawInfos = null;

            base.OnFontChanged();
        }

        /// <summary />
        protected override void OnCreate()
		{
            base.OnCreate();
            Draw();
		}

		/// <summary />
		protected override void OnUpdate()
		{
			base.OnUpdate();

			Draw();
		}

		/// <summary />
		protected override bool IsInputKey( KeyCode key )
		{
			// Every key except Escape is reported as an input key for this control.
			if( key == KeyCode.Escape )
				return false;

			return true;
		}

		private void Draw()
		{
            // Parts are rebuilt from scratch on every draw, so text and caret are added again each
            // update.
            ContentContainer.ClearParts();

            if( Multiline )
            {
                Draw_MultiLine();
            }
            else
            {
                Draw_SingleLine();
            }
        }

        /// <summary />
        private void Draw_SingleLine()
        {
            if( _drawCacheNeedsUpdate )
            {
                Draw_SingleLine_UpdateCache();
            }

            // While shifted, the horizontal part of TextAlign is replaced by the shift side and
            // the vertical part is kept.
            var align = ( _shiftAlign == Alignment.None ) ? TextAlign : TextAlign.GetVertical() | _shiftAlign;
            ContentContainer.AddText( Font, ForeColor, _displayText, DisplayRect, align, TextSizing.SingleLine );

            Draw_Caret( _displayCaretInfo );
        }

        /// <summary />
        private void Draw_SingleLine_UpdateCache()
        {
            // With a PasswordChar set, scrolling and measuring run on a masked string of the same
            // length, so caret indices still line up.
            var text = default(string);

            if( PasswordChar != 0 )
            {
                text = new string( PasswordChar, ( Text ?? string.Empty ).Length );
            }
            else
            {
                text = Text ?? string.Empty;
            }

            // 변수 캡쳐
            var shiftPos = _shiftPos;
            // These locals start as the stored scroll state and are changed below. The measure
            // closure sees the changed values and re-measures only when the infos are missing or
            // differ from the stored fields.
            var shiftAlignment = _shiftAlign;
            var realText = _displayText;

            Action measure = () =>
            {
                if( _displayDrawInfos == null || shiftPos != _shiftPos || shiftAlignment != _shiftAlign || realText != _displayText )
                {
                    var align = ( shiftAlignment == Alignment.None ) ? TextAlign : TextAlign.GetVertical() | shiftAlignment;
                    _displayDrawInfos = Font.GetDrawInfo( realText, DisplayRect, align, TextSizing.SingleLine );
                }
            };

            // The text may have become shorter since the last draw, so the old shift position is
            // clamped first.
            if( shiftPos > text.Length )
                shiftPos = text.Length;

            // Text that fits the control needs no scrolling, so any earlier shift is dropped.
            if ( Font.MeasureText( text ) <= DisplayRect.Width )
            {
                shiftAlignment = Alignment.None;
                shiftPos = 0;
            }

            if( ( shiftAlignment == Alignment.None ) )
            {
                // 시프팅이 없으니 전체 스트링을 표시함

                realText = text;
                measure();
                
                // For example, suppose the shift count is 5. A caret at index 40 whose position
                // lies past the right edge switches to Right with shiftPos 45, so five characters
                // after the caret stay visible.
                _displayCaretInfo = _displayDrawInfos[ _caretPos ];

                if ( _displayCaretInfo.OutPosition.X < 0 )
                {
                    shiftAlignment = Alignment.Left;

                    shiftPos = _caretPos - GuiSettings.TextBoxCharacterShiftCount;
                }
                else if ( _displayCaretInfo.OutPosition.X > DisplayRect.Width )
                {
                    shiftAlignment = Alignment.Right;

                    shiftPos = _caretPos + GuiSettings.TextBoxCharacterShiftCount;
                }
            }
            else if( shiftAlignment == Alignment.Left )
            {
                // 시프팅이 Left 이다

                if( _caretPos < shiftPos )
                {
                    // 시프팅이 너무 많이 이동함 역으로 Shift 길이만큼 이동시켜줌
                    shiftPos = _caretPos - GuiSettings.TextBoxCharacterShiftCount;
                }
                else
                {
                    // 아직 shift 된 상태이고 CorrectPos 가 컨트롤 안에 존재한다
                    realText = text.Substring( shiftPos );
                    measure();

                    // The draw infos cover only the suffix, so the caret index is offset by
                    // shiftPos.
                    _displayCaretInfo = _displayDrawInfos[ _caretPos - shiftPos ];

                    if ( _displayCaretInfo.OutPosition.X > DisplayRect.Width )
                    {
                        shiftAlignment = Alignment.Right;

                        shiftPos = _caretPos + GuiSettings.TextBoxCharacterShiftCount;
                    }
                }
            }
            else if( shiftAlignment == Alignment.Right )
            {
                // 시프팅이 Right 이다

                if( _caretPos > shiftPos )
                {
                    // 시프팅이 너무 많이 이동함 역으로 Shift 길이만큼 이동시켜줌
                    shiftPos = _caretPos + GuiSettings.TextBoxCharacterShiftCount;
                }
                else
                {
                    // 아직 shift 된 상태이고 CorrectPos 가 컨트롤 안에 존재한다
                    realText = text.Substring( 0, shiftPos );
                    measure();

                    _displayCaretInfo = _displayDrawInfos[ _caretPos ];

                    if ( _displayCaretInfo.OutPosition.X < 0 )
                    {
                        shiftAlignment = Alignment.Left;

                        shiftPos = _caretPos - GuiSettings.TextBoxCharacterShiftCount;
                    }
                }
            }

            // A shift of count characters past either end is clamped. For example, caret 2 with
            // count 5 gives -3, which becomes 0, and shiftPos 45 on 42 characters becomes 42.
            if ( shiftPos < 0 )
            {
                shiftPos = 0;
            }
            else if ( shiftPos > text.Length )
            {
                shiftPos = text.Length;
            }

            // The final measure uses the settled state. The state is stored only after it, so the
            // closure compares against the previous draw.
            if( shiftAlignment == Alignment.None )
            {
                realText = text;
                measure();

                _displayCaretInfo = _displayDrawInfos[ _caretPos ];
            }
            else if( shiftAlignment == Alignment.Left )
            {
                realText = text.Substring( shiftPos );
                measure();

                _displayCaretInfo = _displayDrawInfos[ _caretPos - shiftPos ];
            }
            else if( shiftAlignment == Alignment.Right )
            {
                realText = text.Substring( 0, shiftPos );
                measure();

                _displayCaretInfo = _displayDrawInfos[ _caretPos ];
            }

            _shiftPos = shiftPos;
            _shiftAlign = shiftAlignment;
            _displayText = realText;
        }

        /// <summary />
        private void Draw_MultiLine()
        {
            // Multi-line text is laid out in one call that also returns the caret's draw info. It
            // draws Text as is, so PasswordChar masking happens only on the single-line path.
            var caretInfo = ContentContainer.AddText( Font, ForeColor, Text, DisplayRect, TextAlign, TextSizing.MultiLine, CaretPos );
            Draw_Caret( caretInfo );
        }

        /// <summary />
        private void Draw_Caret( FontCharacterDrawInfo caretInfo )
        {
            if( !CaretVisible || !Focused )
                return;

            var x = caretInfo.OutPosition.X;
            var y = caretInfo.OutPosition.Y;
            var height = Font.Size;

            var material = Assets.Get<Material>( "core/default" );
            // The caret is a bar as tall as the font size, with its width scaled by ScaleFactor,
            // placed at the caret character's output position.
            ContentContainer.AddPart( material, ForeColor, x, y, GuiSettings.CaretWidth * ScaleFactor, height, 0, 0, false, false, 1.0f );
        }

        /// <summary />
        public void LimitWordSize(int maxLength, int maxWordSize)
        {
			var text = this.Text;

            // Text longer than maxLength is only truncated, and no words are split. Spaces
            // inserted in the other branch can make the result longer than maxLength.
            if (this.Text.Length > maxLength)
            {
                text = new string(this.Text.Take(maxLength).ToArray());
            }
            else
            {
				var lastSpacePosition = -1;
				// The loop reads text.Length on each pass, so it also covers spaces it has just
				// inserted.
				for(var i = 0; i < text.Length; i++)
				{
					if (text[i] == ' ')
					{
						lastSpacePosition = i;
					}
					else if(i - lastSpacePosition > maxWordSize)
					{
						// A space is inserted when a run of non-space characters would exceed
						// maxWordSize. For example, with maxWordSize 3, "abcdefg" becomes "abc
						// defg" and then "abc def g".
						text = text.Substring(0, i) + " " + text.Substring(i);
						lastSpacePosition = i;
					}
				}
            }

            this.Text = text;
        }
    }

}
