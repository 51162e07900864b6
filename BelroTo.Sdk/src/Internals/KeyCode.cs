/*
 * Names keyboard and mouse keys by virtual-key code. A member written without a value takes the
 * previous member's value plus one, so each run counts up from its first entry.
 */
namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Keys and mouse buttons by their virtual-key code (the engine passes these to
	/// Widget.OnKeyDown and Input); callers cast raw codes such as 160 (left shift).
	/// The members after the canonical set are other spellings of the same keys.
	/// </summary>
	public enum KeyCode : int
	{
		/// <summary>
		/// None is 0, which is also the value of a KeyCode field that has never been set.
		/// </summary>
		None = 0,
		MouseLeft = 1,
		MouseRight = 2,
		MouseMiddle = 4,
		BackSpace = 8,
		Tab = 9,
		Enter = 13,
		Shift = 16,
		Control = 17,
		Alt = 18,
		Pause = 19,
		Escape = 27,
		Space = 32,
		PageUp = 33,
		PageDown = 34,
		End = 35,
		Home = 36,
		Left = 37,
		Up = 38,
		Right = 39,
		Down = 40,
		Insert = 45,
		Delete = 46,
		/// <summary>
		/// The top-row digits run from 48, so Alpha5 is 48 + 5 = 53 and the digit is the code minus
		/// 48.
		/// </summary>
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		/// <summary>
		/// Letters follow the ASCII capitals: A is 65, so Z is 65 + 25 = 90.
		/// </summary>
		A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		/// <summary>
		/// Numpad digits run from 96 to 105, a separate range from the top-row digits at 48 to 57,
		/// so a digit check has to test both ranges.
		/// </summary>
		Numpad0 = 96, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
		NumpadMultiply = 106,
		NumpadAdd = 107,
		NumpadSubtract = 109,
		NumpadDecimal = 110,
		NumpadDivide = 111,
		/// <summary>
		/// F1 is 112 and each later key adds one, so F12 is 123.
		/// </summary>
		F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		NumLock = 144,
		ScrollLock = 145,
		/// <summary>
		/// The side-specific modifiers are different values from Shift, Control and Alt (16 to 18),
		/// so a comparison with LeftShift never equals Shift.
		/// </summary>
		LeftShift = 160,
		RightShift = 161,
		LeftControl = 162,
		RightControl = 163,
		LeftAlt = 164,
		RightAlt = 165,
		Equal = 187,
		Minus = 189,
		Period = 190,
		Slash = 191,
		/// <summary>
		/// The prop editor's wireframe toggle; no key is bound to it.
		/// </summary>
		KEY_WIREFRAME = 255,

		// Mouse
		Mouse0 = MouseLeft, MOUSE0 = MouseLeft, MouseButton0 = MouseLeft, LButton = MouseLeft, LeftButton = MouseLeft,
		/// <summary>
		/// Each alias is defined by naming a canonical member, so it has exactly that member's
		/// value. Two aliases of one key therefore cannot appear as separate case labels in one
		/// switch, because their constants are equal.
		/// </summary>
		LeftMouseButton = MouseLeft, MOUSE_BUTTON_LEFT = MouseLeft, MOUSE_LEFT = MouseLeft, MouseButtonLeft = MouseLeft,
		MouseLeftButton = MouseLeft, KEY_MOUSELEFT = MouseLeft, BattlegroundMouseAction1 = MouseLeft, Action = MouseLeft,
		Mouse1 = MouseRight, MOUSE1 = MouseRight, MouseButton1 = MouseRight, RButton = MouseRight, RightButton = MouseRight,
		RightMouseButton = MouseRight, MOUSE_BUTTON_RIGHT = MouseRight, MOUSE_RIGHT = MouseRight, MouseRightButton = MouseRight,
		Rmb = MouseRight, BattlegroundMouseAction2 = MouseRight,
		Mouse2 = MouseMiddle, MOUSE_BUTTON_MIDDLE = MouseMiddle, MOUSE_CENTER = MouseMiddle, MiddleMouseButton = MouseMiddle,
		Mmb = MouseMiddle, MouseMiddleButton = MouseMiddle,

		// Modifiers
		SHIFT = Shift, CTRL = Control, ALT = Alt,
		/// <summary>
		/// When a value has several names, ToString and Enum.GetName may return any one of them, so
		/// code that turns keys into text should not depend on which spelling comes back.
		/// </summary>
		LShift = LeftShift, LShiftKey = LeftShift, KEY_LSHIFT = LeftShift, SHIFT_LEFT = LeftShift, ShiftLeft = LeftShift, KeyShiftLeft = LeftShift,
		RShift = RightShift, RShiftKey = RightShift, KEY_RSHIFT = RightShift,
		LCONTROL = LeftControl, CONTROL_LEFT = LeftControl, ControlLeft = LeftControl, KEY_LCTRL = LeftControl, KeyLeftControl = LeftControl,
		CONTROL_RIGHT = RightControl, ControlRight = RightControl, KeyRightControl = RightControl,
		ALT_LEFT = LeftAlt, KEY_LALT = LeftAlt, KeyLeftAlt = LeftAlt,
		AltRight = RightAlt, RALT = RightAlt, KeyRightAlt = RightAlt,

		// Editing and navigation
		ESCAPE = Escape, EscapeMenu = Escape,
		/// <summary>
		/// Every Enter spelling, KP_ENTER included, is 13; there is no separate keypad Enter value.
		/// </summary>
		ENTER = Enter, KEY_ENTER = Enter, Return = Enter, KeyReturn = Enter, KP_ENTER = Enter,
		Backspace = BackSpace, Back = BackSpace, KEY_BACKSPACE = BackSpace,
		KEY_TAB = Tab, SPACE = Space, KEY_HOME = Home, KEY_END = End, KEY_INSERT = Insert,
		KEY_LEFT = Left, LeftArrow = Left, RightArrow = Right, UpArrow = Up, DownArrow = Down,
		KEY_PERIOD = Period, MINUS = Minus, OemMinus = Minus, EQUAL = Equal, OemPlus = Equal,
		KeyNumLock = NumLock,

		// Numpad
		Add = NumpadAdd, KEY_KP_ADD = NumpadAdd, NUMPAD_ADDITION = NumpadAdd, NumpadPlus = NumpadAdd,
		Subtract = NumpadSubtract, KEY_KP_SUBTRACT = NumpadSubtract, NUMPAD_SUBTRACT = NumpadSubtract, NumpadMinus = NumpadSubtract,
		Multiply = NumpadMultiply, Divide = NumpadDivide, Decimal = NumpadDecimal, NUMPAD_DECIMAL = NumpadDecimal,
		NumberPad1 = Numpad1, NUM1 = Numpad1,

		// Digits
		Zero = Alpha0, D0 = Alpha0, KEY_0 = Alpha0, Key0 = Alpha0,
		One = Alpha1, KEY_1 = Alpha1, Key1 = Alpha1, Number1 = Alpha1, _1 = Alpha1,
		Two = Alpha2, Key2 = Alpha2, Number2 = Alpha2, _2 = Alpha2,
		Three = Alpha3, Key3 = Alpha3, Number3 = Alpha3, _3 = Alpha3,
		Four = Alpha4, Key4 = Alpha4, Number4 = Alpha4, _4 = Alpha4,
		Five = Alpha5, D5 = Alpha5, Key5 = Alpha5, Number5 = Alpha5, _5 = Alpha5,
		Six = Alpha6, Key6 = Alpha6, Number6 = Alpha6,
		Seven = Alpha7, Key7 = Alpha7,
		Eight = Alpha8, Number8 = Alpha8,
		Nine = Alpha9, KEY_9 = Alpha9, Number9 = Alpha9,

		// Letters
		KeyA = A, KeyB = B, KEY_C = C, KEY_c = C, KeyD = D, KEY_E = E, KeyE = E, KeyF = F, KEY_G = G, KeyG = G, KeyH = H,
		KEY_L = L, KeyL = L, KeyM = M, KeyQ = Q, KEY_R = R, KeyS = S, KeyT = T, KEY_W = W, KeyW = W, KeyY = Y, KeyZ = Z,
	}
}
