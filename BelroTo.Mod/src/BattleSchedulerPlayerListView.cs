/*
 * Builds a fixed-size window with an "APPROVED PLAYERS" heading, a player-name list and an OK
 * button, and manages the button's click handlers. The constructor creates the three children and
 * adds them. SetListItems fills the list. SetOnOKButton or SetOnOKButtonClicked attach handlers,
 * and a private list records each one so it can later be detached.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BelroTo.Mod
{
	public class BattleSchedulerPlayerListView : AbstractPlayerListView
	{
		private Button OKButton;
		private Label Title;
		private ListBox PlayerList;
		/// <summary>
		/// Tracks only the handlers subscribed through SetOnOKButtonClicked; the removal logic
		/// below leaves alone any handler added to OKButton.Click directly.
		/// </summary>
		private List<ControlEventHandler> OKButtonEventHandlers = new List<ControlEventHandler>();

		public BattleSchedulerPlayerListView()
		{
			ControlStyle = Appearances.WindowThinBorderWithBar;
			Size = new Size(534.33f, 637.816f);
			ContentMargin = new Padding(0f);
			Anchor = AnchorStyle.None;

			OKButton = new Button(Appearances.HudButtonSmall);
			OKButton.Size = new Size(212f, 39f);
			OKButton.Position = new Point(157.415f, 10f);
			OKButton.Anchor = AnchorStyle.Bottom;
			OKButton.Text = "OK";
			OKButton.Font = Appearances.SongStd.Regular(20f);
			OKButton.ForeColor = Color.White;
			OKButton.TextSizing = TextSizing.Shrink;
			OKButton.TextAlign = Alignment.Bottom | Alignment.Center;
			Children.Add(OKButton);

			Title = new Label();
			Title.Size = new Size(212f, 23f);
			Title.Position = new Point(157.415f, 600.316f);
			Title.Anchor = AnchorStyle.Top;
			Title.Text = "APPROVED PLAYERS";
			Title.Font = Appearances.SongStd.Regular(20f);
			Title.ForeColor = Color.White;
			Title.BackColor = Color.Transparent;
			Title.TextSizing = TextSizing.Shrink;
			Title.TextAlign = Alignment.Top | Alignment.Center;
			Children.Add(Title);

			PlayerList = new ListBox(Appearances.ListBox);
			PlayerList.Size = new Size(497.83f, 506f);
			PlayerList.Position = new Point(20.5f, 61f);
			PlayerList.Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;
			PlayerList.Text = "";
			PlayerList.Font = Appearances.SongStd.Regular(30f);
			PlayerList.ForeColor = Color.White;
			PlayerList.BackColor = new Color(0, 0, 0, 0);
			PlayerList.SelectionMode = SelectionMode.One;
			Children.Add(PlayerList);

		}

		public void SetOnOKButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
		{
			// With removeAllExisting true, every tracked handler is unsubscribed and the list
			// cleared, so a null handler leaves the button with none of them.
			if (removeAllExisting)
			{
				foreach (var e in OKButtonEventHandlers)
				{
					OKButton.Click -= e;
				}
				OKButtonEventHandlers.Clear();
			}
			else
			{
				// Otherwise a handler that is already tracked is detached first, so re-adding it
				// below does not subscribe it twice.
				if (OKButtonEventHandlers.Contains(handler))
				{
					OKButton.Click -= handler;
					OKButtonEventHandlers.Remove(handler);
				}
			}

			if (handler != null)
			{
				OKButton.Click += handler;
				OKButtonEventHandlers.Add(handler);
			}
		}

		public void SetListItems(IEnumerable<string> items)
		{
			PlayerList.Items = new ObservableCollection<object>(items.ToList());
			// Turns selection off after each fill, replacing the SelectionMode.One set in the
			// constructor, so the list only displays names.
			PlayerList.SelectionMode = SelectionMode.None;
		}

		public override void SetOnOKButton(ControlEventHandler handler)
		{
			// Always replaces: handlers set earlier through either method are detached.
			SetOnOKButtonClicked(handler, true);
		}
	}
}
