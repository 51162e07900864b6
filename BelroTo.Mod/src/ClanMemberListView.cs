/*
 * Shows a clan's members as a header row of column labels above a list in which each row is drawn
 * by a new ClanMemberItemView. The owner sets LocalPlayerRank and then passes members to
 * SetListItems, which turns on owner drawing, applies rank-based selection and adjusts the upkeep
 * column title. Each drawn row's two action buttons report back through
 * OnActionButtonClickedForMember with the member and action number 1 or 2. GetSelectedMember and
 * SetSelectionChanged let the owner read and follow the selected row.
 */
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
	public class ClanMemberListView : Control
	{
		private Label MemberNameLabel;

		private Label HighestTitleLabel;

		private Label LevelLabel;

		private Label UpkeepPaidLabel;

		private ListBox MemberList;

		private Label TroopsLabel;

		/// <summary>
		/// Invoked directly by each row's buttons with that row's member and 1 or 2, so it should
		/// be assigned before rows are shown.
		/// </summary>
		public ActionForMember OnActionButtonClickedForMember;

		/// <summary>
		/// Read by SetListItems to choose the selection mode and passed by ListDrawItem to every
		/// row, so set it before calling SetListItems.
		/// </summary>
		public ClanRank LocalPlayerRank;

		public ClanMemberListView()
		{
			ControlStyle = null;
			base.Size = new Size(1024.111f, 576f);
			ContentMargin = new Padding(0f);
			Anchor = (AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Bottom);
			MemberNameLabel = new Label
			{
				Size = new Size(108f, 23f),
				Position = new Point(14f, 550f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "MEMBER",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.CenterLeft
			};
			base.Children.Add(MemberNameLabel);
			HighestTitleLabel = new Label
			{
				Size = new Size(132f, 23f),
				Position = new Point(299f, 550f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "HIGHEST TITLE",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.CenterLeft
			};
			base.Children.Add(HighestTitleLabel);
			LevelLabel = new Label
			{
				Size = new Size(61f, 23f),
				Position = new Point(436f, 550f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "LEVEL",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.CenterLeft
			};
			base.Children.Add(LevelLabel);
			UpkeepPaidLabel = new Label
			{
				Size = new Size(198f, 23f),
				Position = new Point(581f, 550f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "UPKEEP PAID (28 days)",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.CenterLeft
			};
			base.Children.Add(UpkeepPaidLabel);
			// Spans y 38 to 545, just below the header labels at y 550. The SelectionMode One set
			// here is replaced by SetListItems according to rank.
			MemberList = new ListBox
			{
				Size = new Size(1010.111f, 507f),
				Position = new Point(4f, 38f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right),
				Text = "",
				Font = Appearances.SongStd.Regular(12f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				BackColor = new Color(0, 0, 0, 0),
				SelectionMode = SelectionMode.One
			};
			base.Children.Add(MemberList);
			TroopsLabel = new Label
			{
				Size = new Size(81f, 23f),
				Position = new Point(500f, 550f),
				Anchor = (AnchorStyle.Top | AnchorStyle.Left),
				Text = "TROOPS",
				Font = Appearances.SongStd.Regular(20f),
				ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
				TextSizing = TextSizing.Fit,
				TextAlign = Alignment.CenterLeft
			};
			base.Children.Add(TroopsLabel);
		}

		/// <summary>
		/// Returns null when no row is selected or when the selected item is not a ClanMemberDto.
		/// </summary>
		public ClanMemberDto GetSelectedMember()
		{
			return MemberList.SelectedItem as ClanMemberDto;
		}

		public void SetListItems(IList<ClanMemberDto> data)
		{
			MemberList.DrawMode = DrawMode.OwnertDrawVariable;
			// Removing before adding keeps repeated SetListItems calls from subscribing
			// ListDrawItem more than once.
			MemberList.DrawItem -= ListDrawItem;
			MemberList.DrawItem += ListDrawItem;
			MemberList.Items = new ObservableCollection<object>(data.ToList<object>());
			// Only officers and leaders can select a row; for any other rank, selection is
			// switched off.
			if (LocalPlayerRank == ClanRank.Officer || LocalPlayerRank == ClanRank.Leader)
			{
				MemberList.SelectionMode = SelectionMode.One;
			}
			else
			{
				MemberList.SelectionMode = SelectionMode.None;
			}
			// The first member's period sets the header: a period of 30 turns "UPKEEP PAID (28
			// days)" into "UPKEEP PAID (30 days)". An empty list or a period of 28 leaves the text
			// as it is.
			if (data.Count > 0 && data[0].UpkeepPaidPeriodDays != 28)
			{
				UpkeepPaidLabel.Text = UpkeepPaidLabel.Text.Replace("28", data[0].UpkeepPaidPeriodDays.ToString());
			}
		}

		/// <summary>
		/// Runs for each row being drawn: it casts the item to ClanMemberDto, builds a fresh row
		/// view, wires its two buttons to forward this member with action 1 or 2, and hands the
		/// view back through e.Control for the list to display.
		/// </summary>
		protected virtual void ListDrawItem(Control sender, DrawItemEventArgs<object> e)
		{
			ClanMemberDto data = (ClanMemberDto)e.Item;
			ClanMemberItemView clanMemberItemView = new ClanMemberItemView();
			// The closures capture this row's member, so each button reports the member it was
			// drawn for.
			clanMemberItemView.SetOnActionButtonClicked(delegate
			{
				OnActionButtonClickedForMember(data, 1);
			});
			clanMemberItemView.SetOnActionButton2Clicked(delegate
			{
				OnActionButtonClickedForMember(data, 2);
			});
			clanMemberItemView.Setup(data, LocalPlayerRank);
			e.Control = clanMemberItemView;
		}

		/// <summary>
		/// Each call adds another subscriber to the list's SelectionChanged event; nothing here
		/// removes one.
		/// </summary>
		public void SetSelectionChanged(ControlEventHandler callback)
		{
			MemberList.SelectionChanged += callback;
		}

		public delegate void ActionForMember(ClanMemberDto member, int actionNumber);
	}
}
