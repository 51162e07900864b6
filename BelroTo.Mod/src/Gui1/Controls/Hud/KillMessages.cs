/*
 * Renders a heads-up feed of kill, battle and army messages as a fixed number of rows, each built
 * from four labels. Callers queue entries through Add, which stamps each one with an expiry time.
 * On every create and update, Draw filters out expired entries, puts the newest first, applies a
 * scroll offset and sends each row to a type-specific Draw_* method that fills, places or hides
 * that row's labels. OnFrame holds messages in view and scrolls them while the expand key is held,
 * except on the strategic map, where rows are laid out differently.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
	class KillMessages : Control
	{
		public enum Type
		{
			Kill,
			TeamKill,
			Suicide,
			Attacking,
			AttackingJoinAttack,
			AttackingJoinDefend,
			BattleStarting,
			Marching,
			Enlisting,
			EnlistingWithPrompt,
			EnlistingDefend,
			EnlistingAmbush,
			ArmyArrived,
			ArmyArrivedSchedulePrompt,
			Ambush,
			// Spellings KillMessagesManager uses.
			Teamkill = TeamKill,
			Arrived = ArmyArrived,
			Scheduling = ArmyArrivedSchedulePrompt,
		}

		public class Person
		{
			public string Name { get; set; }
			public Sdk.Color Color { get; set; } = Sdk.Color.White;
			public bool IsPlayer { get; set; }
			public int Killstreak { get; set; }
		}

		public class Item
		{
			public Person Offender { get; set; }
			public Person Victim { get; set; }
			public Type Type { get; set; }
		}

		const float WIDTH = 500;
        private const int MAX_DISPLAY_COUNT = 10;
        private const float MAX_DISPLAY_SECONDS = 10f;

		/// <summary>
		/// Delimiter written around each hex color value in the army and battle lines. Each name is
		/// wrapped as token, color, token, name, token, white, token.
		/// </summary>
		const string TOKEN = "\uE000";

		const string TEXT_KILL = "  KILLED  ";
		const string TEXT_TEAMKILL = "  TEAMKILLED  ";
		const string TEXT_SIEGING = " are sieging ";
		const string TEXT_ARRIVED = " have arrived at ";
        const string TEXT_SCHEDULE_PROMPT = ". Click army to schedule!";
        const string TEXT_AMBUSH_PROMPT = ". Click army to join!";
        const string TEXT_MARCHING = " are marching on ";
		const string TEXT_SHUTDOWN = "  SHUTDOWN  ";
		const string TEXT_KILLING_SPREE = "  KILLSPREE:  ";
		const string TEXT_SUICIDE = "  COMMITTED SUICIDE";
		const string TEXT_DEFEND = ". Defend our fief!";
		const string TEXT_JOIN_ATTACK = ". Join our assault!";
		const string TEXT_ENLISTING = "Raising army at {0} to march on {1}";
		const string TEXT_ENLISTING_AMBUSH = "Raising army at {0} to ambush {1}";
        const string TEXT_AMBUSH = "{0} are going to ambush the army of {1}";
		const string TEXT_ENLISTING_DEFEND = "Defense troops needed at {0}!";
        const string TEXT_ENLISTING_PROMPT = ". Click enlist to add troops!";

        /// <summary>
        /// Widths of the fixed middle texts, measured once at the unscaled 20pt font. The Draw_*
        /// methods multiply by ScaleFactor when they place labels.
        /// </summary>
        float TEXT_KILL_WIDTH;
		float TEXT_TEAMKILL_WIDTH;
		float TEXT_SUICIDE_WIDTH;
		float TEXT_SHUTDOWN_WIDTH;

		/// <summary>
		/// Number of visible rows: 10 on the strategic map and 5 elsewhere.
		/// </summary>
		int numEntries;
		/// <summary>
		/// One array of four labels per row. Every Draw_* method depends on this order: 0 is the
		/// killer, 1 is the centered middle text with its background, 2 is the victim and 3 is the
		/// killstreak.
		/// </summary>
		Label[][] _labels;
		/// <summary>
		/// Expired entries stay in this list. Draw only filters them out, and OnFrame can revive
		/// them.
		/// </summary>
		List<InternalItem> _items = new List<InternalItem>();

        /// <summary>
        /// Count of newest entries scrolled past. Draw clamps it to the valid range before using
        /// it.
        /// </summary>
        int item_view_offset;
        bool messages_revealed;

		public KillMessages(bool stratMap = false)
		{
			numEntries = (stratMap ? MAX_DISPLAY_COUNT : 5);
			Size = new Size(WIDTH, 20 * numEntries);

			_labels = new Label[numEntries][];

			for (int i = 0; i < numEntries; i++)
			{
				// Row 0 is the newest entry. Off the strategic map, with 5 rows, the Y values are
				// 80, 60, 40, 20 and 0, so the newest entry sits at the bottom. On the strategic
				// map they are -20, -40 and so on, stacking upward above the control's origin.
				int offset = (stratMap ? 0 : 20 * numEntries) - (i + 1) * 20;

				Label killerLabel = new Label					// KILLER
				{
					Size = new Size(150, 20),
					Position = new Point(100, offset),
					TextAlign = Alignment.BottomRight,
					TextSizing = TextSizing.Expand
				};
				Label middleLabel = new Label					// BACKGROUND
				{
					Size = new Size(WIDTH, 20),
					BackColor = Color.Black.Alpha(75),
					Position = new Point(0, offset),
					Font = Appearances.SongStd.Regular(20f),
					ForeColor = Color.White,
					TextAlign = Alignment.BottomCenter,
				};
				Label victimLabel = new Label					// VICTIM!
				{
					Size = new Size(150, 20),
					Position = new Point(0, offset),
					TextAlign = Alignment.BottomLeft,
					TextSizing = (stratMap ? TextSizing.Shrink : TextSizing.Expand)
				};
				Label killstreakLabel = new Label					// KILLSTREAK
				{
					Size = new Size(200, 20),
					Position = new Point(0, offset),
					ForeColor = Color.White,
					TextAlign = Alignment.BottomRight,
					TextSizing = TextSizing.Expand
				};

				_labels[i] = new Label[4];

				_labels[i][0] = killerLabel;
				_labels[i][1] = middleLabel;
				_labels[i][2] = victimLabel;
				_labels[i][3] = killstreakLabel;

				// All four labels of a row get the same Y here. The Draw_* methods only change X,
				// so Draw_Suicide can read any label's Y for its row.
				Children.Add(_labels[i]);
			}

			TEXT_KILL_WIDTH = Appearances.SongStd.Regular(20f).MeasureText(TEXT_KILL);
			TEXT_TEAMKILL_WIDTH = Appearances.SongStd.Regular(20f).MeasureText(TEXT_TEAMKILL);
			TEXT_SUICIDE_WIDTH = Appearances.SongStd.Regular(20f).MeasureText(TEXT_SUICIDE);
			TEXT_SHUTDOWN_WIDTH = Appearances.SongStd.Regular(20f).MeasureText(TEXT_SHUTDOWN);
		}

		/// <summary>
		/// displayTime is seconds from Engine.Time. After it passes, the entry is dropped from view
		/// unless OnFrame renews it.
		/// </summary>
		public void Add(Item item, float displayTime = MAX_DISPLAY_SECONDS)
		{
            _items.Add
			(
				new InternalItem
				{
					Item = item,
					RemoveAt = Engine.Time + displayTime
				}
			);

            // While the feed is expanded, the offset moves by one. The newly prepended entry then
            // shifts the list without moving the window, so the rows being read stay in place. For
            // example, an offset of 3 becomes 4.
            if(messages_revealed)
            {
                item_view_offset = Mathf.Min(_items.Count, item_view_offset + 1);
            }

            Invalidate();
		}

		protected override void OnCreate()
		{
			base.OnCreate();

			Draw();
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			Draw();
		}

		void Draw()
		{
			// The finally block resumes layout even when an unknown type throws in the default
			// case.
			try
			{
				SuspendLayout();

				// Reverse() puts the newest entry first, so it lands in row 0.
				List<InternalItem> validItems = _items.Where(e => e.RemoveAt > Engine.Time).Reverse().ToList();
				// The offset can be at most the number of entries that don't fit. With 12 valid
				// entries and 5 rows, a stored offset of 9 becomes 7, and the rows show entries 7
				// to 11. With fewer entries than rows, it becomes 0.
				int item_offset = Mathf.Clamp(item_view_offset, 0, Mathf.Max(0, validItems.Count - numEntries));

				for (int i = 0; i < numEntries; i++)
				{
					InternalItem item = null;
					// Rows beyond the last valid entry are hidden.
					if (i + item_offset <= validItems.Count - 1)
						item = validItems[i + item_offset];

					if (item == null)
					{
						Draw_Clear(_labels[i]);
					}
					else
					{
						switch (item.Item.Type)
						{
							case Type.Kill:
								Draw_Kill(_labels[i], item.Item);
								break;

							case Type.TeamKill:
								Draw_TeamKill(_labels[i], item.Item);
								break;

							case Type.Suicide:
								Draw_Suicide(_labels[i], item.Item);
								break;

							case Type.Attacking:
							case Type.AttackingJoinAttack:
							case Type.AttackingJoinDefend:
							case KillMessages.Type.Marching:
							case KillMessages.Type.Enlisting:
							case KillMessages.Type.EnlistingWithPrompt:
							case KillMessages.Type.EnlistingDefend:
							case KillMessages.Type.EnlistingAmbush:
                            case KillMessages.Type.ArmyArrived:
                            case KillMessages.Type.ArmyArrivedSchedulePrompt:
                            case KillMessages.Type.Ambush:
                                Draw_Attacking(_labels[i], item.Item, item.Item.Type);
								break;

							case Type.BattleStarting:
								Draw_BattleStarting(_labels[i], item.Item);
								break;

							default:
								throw new InvalidOperationException($"Unknown kill type {item.Item.Type}.");
						}
					}
				}
			}
			finally
			{
				ResumeLayout();
			}
		}

		void Draw_Clear(Label[] labels)
		{
			foreach (var label in labels)
				label.Visible = false;
		}

		void Draw_Kill(Label[] labels, Item item)
		{
			Label killer = labels[0];
			Label killed = labels[1];
			Label victim = labels[2];
			Label killstreak = labels[3];

			killer.Text = item.Offender.Name;
			killer.ForeColor = item.Offender.Color;
			killer.Font = (item.Offender.IsPlayer ? Appearances.SongStd.Bold(20f * ScaleFactor) : Appearances.SongStd.Regular(20f * ScaleFactor));

			// 250 is half of WIDTH. The middle text is centered there, and the killer and victim
			// sit on either side of it.
			float killed_W = TEXT_KILL_WIDTH;

			killed.Text = TEXT_KILL;
			victim.Text = item.Victim.Name + "!";
			victim.ForeColor = item.Victim.Color;
			victim.Font = (item.Victim.IsPlayer ? Appearances.SongStd.Bold(20f * ScaleFactor) : Appearances.SongStd.Regular(20f * ScaleFactor));
			// Draw_Attacking and Draw_BattleStarting reuse this label with a background and a
			// width set to their text, so both are reset here.
			victim.BackColor = Color.Black.Alpha(0);
			victim.Size = new Size(150 * ScaleFactor, 20 * ScaleFactor);

			// The victim width is measured at the unscaled font, then added to the scaled victim X
			// to place the killstreak label 10 units after the victim name.
			float victim_W = Appearances.SongStd.Regular(20f).MeasureText(victim.Text);

			// The killer label is 150 wide and right-aligned, so its right edge meets the middle
			// text. For example, with a middle width of 80, the killer spans X 60 to 210 before
			// scaling, and the victim starts at 290.
			killer.Position = new Point((250 - killed_W / 2 - 150) * ScaleFactor, killer.Position.Y);
			victim.Position = new Point((250 + killed_W / 2) * ScaleFactor, victim.Position.Y);
			killstreak.Position = new Point(victim.Position.X + victim_W + 10, victim.Position.Y);

			killer.Visible = true;
			killed.Visible = true;
			victim.Visible = true;
			killstreak.Visible = true;
		}

		void Draw_TeamKill(Label[] labels, Item item)
		{
			Label killer = labels[0];
			Control killed = labels[1];
			Label victim = labels[2];
			Label killstreak = labels[3];

			killer.Text = item.Offender.Name;
			killer.ForeColor = item.Offender.Color;
			killer.Font = (item.Offender.IsPlayer ? Appearances.SongStd.Bold(20f * ScaleFactor) : Appearances.SongStd.Regular(20f * ScaleFactor));

			killed.Text = TEXT_TEAMKILL;
			victim.Text = item.Victim.Name + "!";
			victim.ForeColor = item.Victim.Color;
			victim.Font = (item.Victim.IsPlayer ? Appearances.SongStd.Bold(20f * ScaleFactor) : Appearances.SongStd.Regular(20f * ScaleFactor));
			victim.BackColor = Color.Black.Alpha(0);
			victim.Size = new Size(150 * ScaleFactor, 20 * ScaleFactor);

			// Same layout as Draw_Kill, using the teamkill width. No killstreak is shown for team
			// kills.
			killer.Position = new Point((250 - TEXT_TEAMKILL_WIDTH / 2 - 150) * ScaleFactor, killer.Position.Y);
			victim.Position = new Point((250 + TEXT_TEAMKILL_WIDTH / 2) * ScaleFactor, victim.Position.Y);

			killer.Visible = true;
			killed.Visible = true;
			victim.Visible = true;
			killstreak.Visible = false;
		}

		void Draw_Suicide(Label[] labels, Item item)
		{
			// Label 0 is used for the victim's name so the name sits left of the centered suicide
			// text. Label 2 is hidden.
			Control victim = labels[0];
			Label killed = labels[1];
			Label suicide = labels[2];
			Label killstreak = labels[3];

			killed.Text = TEXT_SUICIDE + "!";
			victim.Text = item.Victim.Name;
			victim.ForeColor = item.Victim.Color;
			victim.Font = (item.Victim.IsPlayer ? Appearances.SongStd.Bold(20f * ScaleFactor) : Appearances.SongStd.Regular(20f * ScaleFactor));

			// Only the victim's side is positioned, using the suicide text width.
			victim.Position = new Point((250 - TEXT_SUICIDE_WIDTH / 2 - 150) * ScaleFactor, suicide.Position.Y);

			victim.Visible = true;
			killed.Visible = true;
			suicide.Visible = false;
			killstreak.Visible = false;
		}

		void Draw_BattleStarting(Label[] labels, Item item)
		{
			Label attacker = labels[0];
			Label attacker_prompt = labels[1];
			Label votes = labels[2];
			Label killstreak = labels[3];

			// The middle label and its background are hidden here. The single remaining label
			// therefore supplies its own background and width further down.
			attacker.Visible = false;
			attacker_prompt.Visible = false;
			killstreak.Visible = false;
			votes.Visible = true;

			votes.Text = "Battle of ";
			// The battle name is wrapped in token-delimited color values, the light blue one first
			// and then white.
			votes.Text = $"{votes.Text}{TOKEN}{Color.LightBlue.Value:X}{TOKEN}{item.Victim.Name}{TOKEN}{Color.White.Value:X}{TOKEN}";
			votes.Text += " is starting!  Join from the battle list.";

			votes.Font = Appearances.SongStd.Regular(20f * ScaleFactor);
			votes.ForeColor = item.Victim.Color;

			votes.Position = new Point(0, votes.Position.Y);
			// The width is the measured width of the full composed text, so the background fits
			// the message. X is reset to 0 because Draw_Kill may have moved this label.
			votes.Size = new Size(votes.Font.MeasureText(votes.Text), 20);

			votes.BackColor = Color.Black.Alpha(75);
		}

		void Draw_Attacking(Label[] labels, Item item, Type attackType)
		{
			Label attacker = labels[0];
			Label attacker_prompt = labels[1];
			Label champ_army = labels[2];
			Label killstreak = labels[3];

			attacker.Visible = false;
			attacker_prompt.Visible = false;
			killstreak.Visible = false;
			champ_army.Visible = true;

			// First step: choose the phrase. The three Attacking types fall through to the default
			// sieging phrase.
			string prompt = "";
			switch(attackType)
			{
				case Type.Enlisting:
				case Type.EnlistingWithPrompt:
					prompt = TEXT_ENLISTING;
					break;

				case Type.EnlistingDefend:
					prompt = TEXT_ENLISTING_DEFEND;
					break;

				case Type.EnlistingAmbush:
					prompt = TEXT_ENLISTING_AMBUSH;
					break;

                case KillMessages.Type.Marching:
                    prompt = TEXT_MARCHING;
                    break;

                case Type.ArmyArrived:
                case Type.ArmyArrivedSchedulePrompt:
                    prompt = TEXT_ARRIVED;
                    break;

                case Type.Ambush:
                    prompt = TEXT_AMBUSH;
                    break;

                default:
                    prompt = TEXT_SIEGING;
                    break;

				}

			// For these types, the phrase is a format string, with {0} as the offender and {1} as
			// the victim. For all other types, the text is offender + phrase + victim.
			if (attackType == Type.Enlisting || attackType == Type.EnlistingWithPrompt || attackType == Type.EnlistingDefend || attackType == Type.EnlistingAmbush || attackType == Type.Ambush)
			{
				champ_army.Text = string.Format(prompt, $"{TOKEN}{Color.LightGoldenrodYellow.Value:X}{TOKEN}{item.Offender.Name}{TOKEN}{Color.White.Value:X}{TOKEN}",
                                                        $"{TOKEN}{Color.LightBlue.Value:X}{TOKEN}{item.Victim.Name}{TOKEN}{Color.White.Value:X}{TOKEN}");
			}
			else
			{
				champ_army.Text = $"{TOKEN}{Color.LightGoldenrodYellow.Value:X}{TOKEN}{item.Offender.Name}{TOKEN}{Color.White.Value:X}{TOKEN}";
				champ_army.Text += prompt;
				champ_army.Text += $"{TOKEN}{Color.LightBlue.Value:X}{TOKEN}{item.Victim.Name}{TOKEN}{Color.White.Value:X}{TOKEN}";
			}
			champ_army.Font = Appearances.SongStd.Regular(20f * ScaleFactor);

			// Second step: add a suffix. Types not listed here, such as Enlisting,
			// EnlistingDefend, EnlistingAmbush and ArmyArrived, get none. For example, with
			// offender Rebels and victim Town, AttackingJoinDefend gives "Rebels are sieging Town.
			// Defend our fief!", with the color tokens around both names.
			switch (attackType)
			{
				case Type.Attacking:
                case KillMessages.Type.Marching:
					champ_army.Text += "!";
					break;

                case Type.Ambush:
                    champ_army.Text += KillMessages.TEXT_AMBUSH_PROMPT;
                    break;

				case Type.AttackingJoinDefend:
					champ_army.Text += TEXT_DEFEND;
					break;

				case Type.AttackingJoinAttack:
					champ_army.Text += TEXT_JOIN_ATTACK;
					break;

                case Type.ArmyArrivedSchedulePrompt:
                    champ_army.Text += KillMessages.TEXT_SCHEDULE_PROMPT;
                    break;

                case Type.EnlistingWithPrompt:
					champ_army.Text += TEXT_ENLISTING_PROMPT;
					break;
			}

			// The victim's color is used for the text outside the colored names.
			champ_army.ForeColor = item.Victim.Color;

			champ_army.Position = new Point(0, champ_army.Position.Y);
			champ_army.Size = new Size(champ_army.Font.MeasureText(champ_army.Text), 20);

			champ_army.BackColor = Color.Black.Alpha(75);
		}

        protected override void OnFrame(float time)
        {
            // On the strategic map, none of this runs, so the expiry and the offset are left
            // untouched.
            if (!(BelroTo.Game is GameModes.StrategicMap.StrategicMapGameMode))
            {
                if(MappedInputHandler.KeyDown(MappedInputKey.Expand_Kill_Feed))
                {
                    // Holding the key renews every entry, including expired ones, so the whole
                    // history comes back into view for as long as the key is held.
                    for (int i = 0; i < _items.Count; i++)
                    {
                        _items[i].RemoveAt = Engine.Time + MAX_DISPLAY_SECONDS;
                    }

                    if (InputHandler.KeyClicked(Sdk.Internals.KeyCode.UpArrow))
                    {
                        // Up moves the view toward newer entries, down to an offset of 0.
                        item_view_offset = Mathf.Max(0, item_view_offset - 1);
                    }

                    if (InputHandler.KeyClicked(Sdk.Internals.KeyCode.DownArrow))
                    {
                        // The bound can go negative when there are fewer entries than rows. For
                        // example, 3 entries with 5 rows gives -2. Draw clamps it back to 0.
                        item_view_offset = Mathf.Min(_items.Count - numEntries, item_view_offset + 1);
                    }

                    messages_revealed = true;
                }
                else
                {
                    // Releasing the key returns the view to the newest entries and stops Add from
                    // moving the offset.
                    item_view_offset = 0;
                    messages_revealed = false;
                }
            }

            // The control is redrawn every frame, whether or not the key is held.
            Invalidate();
		}

        /// <summary>
        /// True only for the three combat types, which are Kill, Suicide and TeamKill.
        /// </summary>
        private bool ItemIsKillMessage(Item item)
        {
            return (item.Type == Type.Kill || item.Type == Type.Suicide || item.Type == Type.TeamKill);
        }

        class InternalItem
		{
			/// <summary>
			/// Absolute time in Engine.Time units. Draw shows the entry while this is later than
			/// the current time.
			/// </summary>
			public double RemoveAt { get; set; }
			public Item Item { get; set; }
		}
	}
}
