/*
 * Builds a fixed-layout invite panel with a title, a multi-select friends list and Invite, Select
 * All and Cancel buttons, and gives the owner methods to fill and read it. The caller supplies
 * names through SetListItems and attaches click behaviour through the three SetOn...ButtonClicked
 * methods. It reads the chosen rows back as indices through GetSelectedIndices. Each button keeps
 * its own list of the handlers subscribed through this class, so a later call can remove them
 * again. The Select All button does nothing until a handler is attached; OnSelectAll is public and
 * marks every row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
	public class ClanInviteFriendsView : Control
	{
		/// <summary>
		/// Records each handler this class has subscribed to InviteButton.Click, because the event
		/// cannot be enumerated from here to unsubscribe them later; the next two lists do the same
		/// for their buttons.
		/// </summary>
		private readonly List<ControlEventHandler> InviteButtonEventHandlers = new List<ControlEventHandler>();

		private readonly List<ControlEventHandler> SelectAllButtonEventHandlers = new List<ControlEventHandler>();

		private readonly List<ControlEventHandler> CancelButtonEventHandlers = new List<ControlEventHandler>();

		private Label Title;

		private ListBox FriendsList;

		private Button InviteButton;

		private Button SelectAllButton;

		private Button CancelButton;

		public ClanInviteFriendsView()
		{
			ControlStyle = Appearances.WindowThinBorderWithBar;
			Size = new Size(497.676f, 640f);
			ContentMargin = new Padding(0f);
			Anchor = (AnchorStyle.Bottom | AnchorStyle.Right);
			Title = new Label
			{
				Size = new Size(200f, 23f),
				Position = new Point(151.088f, 602.5f),
				Anchor = AnchorStyle.Top,
				Text = "INVITE FRIENDS",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.VCenter_HCenter
			};
			Children.Add(Title);
			// MultiSimple lets several friends be picked at once; GetSelectedIndices later reports
			// all of them.
			FriendsList = new ListBox(Appearances.ListBox)
			{
				Size = new Size(434f, 451f),
				Position = new Point(35.5f, 112.5f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				SelectionMode = SelectionMode.MultiSimple
			};
			Children.Add(FriendsList);
			InviteButton = new Button(Appearances.HudButtonSmall)
			{
				Size = new Size(134f, 54f),
				Position = new Point(35.5f, 31.5f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "INVITE",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.VCenter_Left
			};
			Children.Add(InviteButton);
			SelectAllButton = new Button(Appearances.HudButtonSmall)
			{
				Size = new Size(134f, 54f),
				Position = new Point(184.088f, 31.5f),
				Anchor = AnchorStyle.Top,
				Text = "SELECT ALL",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.VCenter_Left
			};
			Children.Add(SelectAllButton);
			CancelButton = new Button(Appearances.HudButtonSmall)
			{
				Size = new Size(134f, 54f),
				Position = new Point(335.5f, 31.5f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "CANCEL",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.VCenter_Left
			};
			Children.Add(CancelButton);
		}

		/// <summary>
		/// With removeAllExisting true (the default), every handler added earlier through this
		/// method is unsubscribed, so the new handler becomes the only one; passing null then just
		/// clears the button. With false, other handlers stay, and only an earlier copy of this
		/// same handler is removed first, so it is never subscribed twice. A null handler is never
		/// added.
		/// </summary>
		public void SetOnInviteButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
		{
			if (removeAllExisting)
			{
				foreach (ControlEventHandler inviteButtonEventHandler in InviteButtonEventHandlers)
				{
					InviteButton.Click -= inviteButtonEventHandler;
				}
				InviteButtonEventHandlers.Clear();
			}
			else if (InviteButtonEventHandlers.Contains(handler))
			{
				InviteButton.Click -= handler;
				InviteButtonEventHandlers.Remove(handler);
			}
			if (handler != null)
			{
				InviteButton.Click += handler;
				InviteButtonEventHandlers.Add(handler);
			}
		}

		/// <summary>
		/// Same replace-or-append rules as SetOnInviteButtonClicked, applied to the Select All
		/// button and its own handler list.
		/// </summary>
		public void SetOnSelectAllButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
		{
			if (removeAllExisting)
			{
				foreach (ControlEventHandler selectAllButtonEventHandler in SelectAllButtonEventHandlers)
				{
					SelectAllButton.Click -= selectAllButtonEventHandler;
				}
				SelectAllButtonEventHandlers.Clear();
			}
			else if (SelectAllButtonEventHandlers.Contains(handler))
			{
				SelectAllButton.Click -= handler;
				SelectAllButtonEventHandlers.Remove(handler);
			}
			if (handler != null)
			{
				SelectAllButton.Click += handler;
				SelectAllButtonEventHandlers.Add(handler);
			}
		}

		/// <summary>
		/// Same replace-or-append rules as SetOnInviteButtonClicked, applied to the Cancel button
		/// and its own handler list.
		/// </summary>
		public void SetOnCancelButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
		{
			if (removeAllExisting)
			{
				foreach (ControlEventHandler cancelButtonEventHandler in CancelButtonEventHandlers)
				{
					CancelButton.Click -= cancelButtonEventHandler;
				}
				CancelButtonEventHandlers.Clear();
			}
			else if (CancelButtonEventHandlers.Contains(handler))
			{
				CancelButton.Click -= handler;
				CancelButtonEventHandlers.Remove(handler);
			}
			if (handler != null)
			{
				CancelButton.Click += handler;
				CancelButtonEventHandlers.Add(handler);
			}
		}

		public void SetListItems(IEnumerable<string> items)
		{
			// Scroll speed shrinks as the list grows: 20 names give 0.07 * (100 / 20) = 0.35, and
			// 100 names give 0.07. An empty sequence is clamped to a divisor of 1, giving 7
			// instead of dividing by zero.
			FriendsList.ScrollSpeed = 0.07f * (100f / Mathf.Max(items.Count(), 1f));
			// The names are copied into a new collection that replaces the previous items, so
			// selection indices follow this order.
			FriendsList.Items = new ObservableCollection<object>(items.ToList<object>());
		}

		/// <summary>
		/// Marks every current row as selected one index at a time; sender is not used, so the
		/// method can be called directly as well as from a click.
		/// </summary>
		public void OnSelectAll(Control sender)
		{
			for (int i = 0; i < FriendsList.Items.Count; i++)
			{
				FriendsList.SetSelected(i, selected: true);
			}
		}

		/// <summary>
		/// Returns the list's selected row positions, which index into the sequence last passed to
		/// SetListItems; the caller maps them back to friends.
		/// </summary>
		public List<int> GetSelectedIndices()
		{
			return FriendsList.SelectedIndices;
		}
	}
}
