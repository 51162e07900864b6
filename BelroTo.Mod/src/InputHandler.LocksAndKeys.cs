using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
	/// <summary>
	/// Configures input options.
	/// </summary>
	public static class InputHandler {
		/// <summary>
		/// Set when ending the permanent lock should also release the ordinary lock. Setting
		/// InputLocked to true clears it, so that lock outlives the permanent one.
		/// </summary>
		private static bool disablePermalockAfterOverride;
		private static bool permalockEnabled;

		/// <summary>
		/// Determines if the mouse position should be locked while input is not locked.
		/// </summary>
		public static bool MousePosLocked { get; set; }

		/// <summary>
		/// Locks the inputs until they are unlocked. Overridden by <see cref="InputPermanentlyLocked"/>.
		/// </summary>
		private static bool _inputLocked { get; set; }

		/// <summary>
		/// Locks the inputs permanently until they are unlocked. Overrides and overwrites <see cref="InputLocked"/>.
		/// </summary>
		public static bool InputPermanentlyLocked {
			get => permalockEnabled;
			set {
				// disablePermalockAfterOverride refers to when you need to permanently lock the input, but you
				// need to override it because a message is popping up or something like a HudLabel. This does
				// not affect any code that sets [InputPermanentlyLocked] to true, as that means to always lock input
				// temporarily.
				if (!value && disablePermalockAfterOverride)
					_inputLocked = false;
				// Turning the permanent lock on also locks input and sets the flag. Turning it off
				// later releases input unless InputLocked was set to true in the meantime.
				if (value) {
					_inputLocked = true;
					disablePermalockAfterOverride = true;
				}
				// Stored after the branches above. A false value always ends the permanent lock,
				// but if the flag is clear the ordinary lock stays as it was.
				permalockEnabled = value;
			}
		}

		/// <summary>
		/// Locks the inputs until they are unlocked. Can be overridden by <see cref="InputPermanentlyLocked"/> at any time
		/// but can only override <see cref="InputPermanentlyLocked"/> when the latter is false.
		/// </summary>
		public static bool InputLocked {
			get => _inputLocked;
			set {
				//If the value is false, we want to uninstate the permanent lock so it can be unlocked
				if (!value && permalockEnabled) {
					// Only the flag changes here. Input stays locked until InputPermanentlyLocked
					// becomes false, which then releases it.
					disablePermalockAfterOverride = true;
					return;
				}
				// Locking explicitly clears the flag, so this lock survives a later end of the
				// permanent lock.
				if (value)
					disablePermalockAfterOverride = false;
				// Reached only when locking, or when unlocking with no permanent lock active.
				_inputLocked = value;
			}
		}

		/// <summary>
		/// Returns true if the key-press was triggered this frame (aka on the key-down, not while the key is held)
		/// </summary>
		public static bool KeyClicked(KeyCode key, bool ignoreLockedInput = false) {
			// On a dedicated server this is always false. ignoreLockedInput skips only the lock
			// check: the window must still be on top and the key must not be in BlockedKeys.
			if (Game.IsDedicatedServer) return false;
			//This area take precedence over everything (even locking input) but only becomes true for special cases
			return (!InputLocked || ignoreLockedInput) && World.Window.OnTop && Input.KeyClicked(key) &&
			       !BlockedKeys.Contains(key);
		}

		/// <summary>
		/// Returns true when the key is held down, but not on the first frame.
		/// </summary>
		public static bool KeyDown(KeyCode key, bool ignoreLockedInput = false) {
			// Same checks and order as KeyClicked, but for a held key.
			if (Game.IsDedicatedServer) return false;
			//This area take precedence over everything (even locking input) but only becomes true for special cases
			return (!InputLocked || ignoreLockedInput) && World.Window.OnTop && Input.KeyDown(key) &&
			       !BlockedKeys.Contains(key);
		}

		/// <summary>
		/// Returns true when the key is released after being held.
		/// </summary>
		public static bool KeyRaised(KeyCode key, bool ignoreLockedInput = false) {
			// Same checks and order as KeyClicked, but for a released key.
			if (Game.IsDedicatedServer) return false;
			//This area take precedence over everything (even locking input) but only becomes true for special cases
			return (!InputLocked || ignoreLockedInput) && World.Window.OnTop && Input.KeyRaised(key) &&
			       !BlockedKeys.Contains(key);
		}

		/// <summary>
		/// Returns the delta applied from any mouse movement based on the factors of <see cref="MousePosLocked"/> and <see cref="InputLocked"/>.
		/// </summary>
		public static Vector3Int MouseDelta => MousePosLocked || InputLocked || !World.Window.OnTop
			? Vector3Int.Zero
			: Input.MouseDelta;

		/// <summary>
		/// Returns true if top-most window and W, A, S, D, Space, a mouse button, Z, Q or E is clicked.
		/// </summary>
		public static bool AnyActionKeyClicked() => !InputLocked && World.Window.OnTop && (Input.KeyClicked(KeyCode.W) ||
		                                                                                   Input.KeyClicked(KeyCode.S) ||
		                                                                                   Input.KeyClicked(KeyCode.A) ||
		                                                                                   Input.KeyClicked(KeyCode.D) ||
		                                                                                   Input.KeyClicked(
			                                                                                   KeyCode.Space) ||
		                                                                                   Input.KeyClicked(
			                                                                                   KeyCode.LButton) ||
		                                                                                   Input.KeyClicked(
			                                                                                   KeyCode.RButton) ||
		                                                                                   Input.KeyClicked(KeyCode.Z) ||
		                                                                                   Input.KeyClicked(KeyCode.Q) ||
		                                                                                   Input.KeyClicked(KeyCode.E));

		/// <summary>
		/// List of keys that are blocked from being pressed when <see cref="KeyClicked"/> is called.
		/// </summary>
		public static List<KeyCode> BlockedKeys = new List<KeyCode>();

		/// <summary>
		/// Returns true if any of the provided keys have passed the <see cref="KeyClicked"/> calculations.
		/// </summary>
		public static bool AnyKeyClicked(bool ignoreLockedInput = false, params KeyCode[] keys) =>
			(!InputLocked || ignoreLockedInput) && World.Window.OnTop &&
			keys.Except(BlockedKeys).Any(Input.KeyClicked);


		/// <summary>
		/// Returns true if any of the provided keys have passed the <see cref="KeyDown"/> calculations.
		/// </summary>
		public static bool AnyKeyDown(bool ignoreLockedInput = false, params KeyCode[] keys) =>
			(!InputLocked || ignoreLockedInput) && World.Window.OnTop &&
			keys.Except(BlockedKeys).Any(Input.KeyDown);

	}
}
