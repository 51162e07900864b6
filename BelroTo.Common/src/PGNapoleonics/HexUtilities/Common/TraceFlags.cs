using System;

namespace PGNapoleonics.HexUtilities.Common {
	/// <summary>
	/// Bit flags to tag trace messages for selectively displaying classes of messages.
	/// </summary>
	/// <seealso cref="PGNapoleonics.HexUtilities.Common.Trace"/>
	[Flags]
	public enum TraceFlags {
		#region Values
		/// <summary>
		/// Nothing to trace.
		/// </summary>
		None = 0x0000,
		#region SubsystemMap
		/// <summary>
		/// Map, base hex calculation and caching.
		/// </summary>
		Caching = 0x0001,
		/// <summary>
		/// Field of view calculations for terrain and units.
		/// </summary>
		FieldOfView = 0x0002,
		/// <summary>
		/// Mouse clicking and highlights.
		/// </summary>
		Mouse = 0x0004,
		/// <summary>
		/// Mouse move notification and hex identification.
		/// </summary>
		MouseMove = 0x0008,
		/// <summary>
		/// Main form event handling.
		/// </summary>
		MainForm = 0x0010,
		/// <summary>
		/// Initial setup of main form controls and events.
		/// </summary>
		Initialization = 0x0020,
		/// <summary>
		/// Docking of command text box and status box.
		/// </summary>
		Docking = 0x0040,
		/// <summary>
		/// Point and click handling for main form menu.
		/// </summary>
		MenuEvents = 0x0080,
		/// <summary>
		/// Keyboard handlers
		/// </summary>
	  KeyEvents = 0x0100,
		/// <summary>
		/// Window size change event handling.
		/// </summary>
		Sizing = 0x0200,
		/// <summary>
		/// Scrolling events by scrollbars, keyboard, mouse clicks and programmatic calls.
		/// </summary>
		ScrollEvents = 0x0400,
		/// <summary>
		/// Tool Tip events.
		/// </summary>
		ToolTipEvents = 0x0800,
		/// <summary>
		/// Paint events of main window.
		/// </summary>
		Paint = 0x1000,
		/// <summary>
		/// Details graphics calls for the calling level.
		/// </summary>
		PaintMap = 0x2000,
		/// <summary>
		/// Details graphics calls for the calling level.
		/// </summary>
		PaintDetail = 0x4000,
		/// <summary>
		/// Shortest path hexes enqueued by <strong>SearchMap.FindPath</strong> and <strong>SearchMap.FindPathToHexside</strong>.
		/// </summary>
		FindPathEnqueue = 0x8000,
		/// <summary>
		/// Shortest path hexes dequeued by <strong>SearchMap.FindPath</strong> and <strong>SearchMap.FindPathToHexside</strong>.
		/// </summary>
		FindPathDequeue = 0x10000,
		/// <summary>
		/// Verbose list of hexes haandleed by <strong>SearchMap.FindPath</strong> and <strong>SearchMap.FindPathToHexside</strong>.
		/// </summary>
		FindPathDetail = 0x20000,
		/// <summary>
		/// List of shortcuts for hexes considered by <strong>SearchMap.FindPath</strong> and <strong>SearchMap.FindPathToHexside</strong>.
		/// </summary>
		FindPathShortcut = 0x40000
		#endregion SubsystemMap
		#endregion Values
	}
}
