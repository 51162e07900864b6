/*
 * Turns kill and campaign events into on-screen messages, using one of two display paths chosen
 * once in the constructor. If the game mode has a new GUI, messages become KillMessages items
 * added to that GUI. Otherwise a TemporaryMessagesPanel is registered with the GuiManager and
 * refreshed every battle frame, and kills are rendered as coloured text strings. Both OnPlayerKill
 * overloads branch on that choice. The fief, march, enlist and ambush methods always write to
 * _killMessages. Two replaceable delegates let callers filter which kills are shown and decide per
 * pair whether a same-team kill counts as a teamkill.
 */
namespace BelroTo.Mod
{
    using global::BelroTo.Mod.Gui1.Controls.Hud;
    using global::BelroTo.Sdk;
    using global::BelroTo.Sdk.Gui;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;
    using System;

    internal class KillMessagesManager
    {
        /// <summary>
        /// Used only on the old path, where _killMessages stays null.
        /// </summary>
        private TemporaryMessagesPanel _killMessagesPanel;
        private KillMessages              _killMessages;
        /// <summary>
        /// Set once in the constructor and never changed, so the display path is fixed for the
        /// lifetime of the object.
        /// </summary>
        private bool                      _useNew;
        /// <summary>
        /// Both OnPlayerKill overloads consult this first and drop the kill when it returns false.
        /// It defaults to accepting every kill.
        /// </summary>
        public  Func<PlayerData, PlayerData, bool> ShowKillMessage;
        /// <summary>
        /// The default ignores both players and returns the constructor flag. When it returns true,
        /// a same-team kill is reported as a plain Kill.
        /// </summary>
        public  Func<PlayerData, PlayerData, bool> IsFreeForAll;

        /// <summary>
        /// Disable and Enable only toggle the new-GUI item list, so they require the new-GUI path.
        /// </summary>
        public void Disable()
        {
            _killMessages.Visible = false;
        }
        public void Enable()
        {
            _killMessages.Visible = true;
        }

        public KillMessagesManager(bool freeForAll = false, bool stratmap = false)
        {
            IsFreeForAll = (arg1, arg2) => freeForAll;
            ShowKillMessage = (arg1, arg2)=>true;
            if (My.Gamemode.NewGui != null)
            {
                _useNew = true;
                _killMessages = new KillMessages(stratmap);
                _killMessages.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
                // The anchor and padding place the list at the bottom-left of the new GUI.
                My.Gamemode.NewGui.Add(_killMessages, Alignment.Wide, spacing: new Padding(25f, 0f, 0f, 400f));
            }
            else
            {
                _killMessagesPanel = new TemporaryMessagesPanel(new GuiPoint(0f, 35f), 8, 10.0, 5.5f, 100f, 1.5f, 0f);
                BelroTo.Game.GuiManager.AddControl("KillMessages", _killMessagesPanel);
                // The panel is registered hidden, and its Update is hooked to the frame event only
                // here. Update would throw if the new path had been taken.
                BelroTo.Game.GuiManager.ShowControl("KillMessages", false);
                BattleEvent.BattleFrameStarted(Update);
            }
        }

        private void Update(float time)
        {
            _killMessagesPanel.Update();
        }

        /// <summary>
        /// Builds a BattleStarting item with an empty offender name and the fief as victim. Like
        /// the other event methods below it, it adds the item with 60 as the second Add argument,
        /// against 10 for kills.
        /// </summary>
        public void OnFiefAttackStarting(string fiefName)
        {
            var newMessage = new KillMessages.Item();
            newMessage.Type = KillMessages.Type.BattleStarting;
            newMessage.Offender = new KillMessages.Person() { IsPlayer = true };
            newMessage.Offender.Name = "";
            newMessage.Offender.Color = Color.White;
            newMessage.Victim = new KillMessages.Person() { IsPlayer = false };
            newMessage.Victim.Name = fiefName;
            newMessage.Victim.Color = Color.White;
            _killMessages.Add(newMessage, 60f);
        }
        public void OnMarchingToFief(string clanName, string fiefName)
        {
            var newMessage = new KillMessages.Item();
            newMessage.Type = KillMessages.Type.Marching;
            newMessage.Offender = new KillMessages.Person() { IsPlayer = true };
            newMessage.Offender.Name = clanName;
            newMessage.Offender.Color = Color.White;
            newMessage.Victim = new KillMessages.Person() { IsPlayer = false };
            newMessage.Victim.Name = fiefName;
            newMessage.Victim.Color = Color.White;
            _killMessages.Add(newMessage, 60f);
        }
        public void OnArmyArrived(string clanName, string fiefName, bool schedulePrompt)
        {
            var newMessage = new KillMessages.Item();
            // With schedulePrompt true the item is Scheduling, otherwise Arrived.
            newMessage.Type = schedulePrompt ? KillMessages.Type.Scheduling : KillMessages.Type.Arrived;
            newMessage.Offender = new KillMessages.Person() { IsPlayer = true };
            newMessage.Offender.Name = clanName;
            newMessage.Offender.Color = Color.White;
            newMessage.Victim = new KillMessages.Person() { IsPlayer = false };
            newMessage.Victim.Name = fiefName;
            newMessage.Victim.Color = Color.White;
            _killMessages.Add(newMessage, 60f);
        }
        public void OnEnlisting(string enlistingAtName, string targetName, bool withPrompt, bool defend, bool ambush)
        {
            var newMessage = new KillMessages.Item();
            // The flags are checked in order ambush, defend, withPrompt. For example, ambush and
            // defend both true yields EnlistingAmbush, and all three false yields plain Enlisting.
            newMessage.Type = ambush ? KillMessages.Type.EnlistingAmbush : defend ? KillMessages.Type.EnlistingDefend : withPrompt ? KillMessages.Type.EnlistingWithPrompt : KillMessages.Type.Enlisting;
            newMessage.Offender = new KillMessages.Person() { IsPlayer = true };
            newMessage.Offender.Name = enlistingAtName;
            newMessage.Offender.Color = Color.White;
            newMessage.Victim = new KillMessages.Person() { IsPlayer = false };
            newMessage.Victim.Name = targetName;
            newMessage.Victim.Color = Color.White;
            _killMessages.Add(newMessage, 60f);
        }
        public void OnFiefAttackScheduled(string clanName, string fiefName, bool askJoinAttack, bool askJoinDefend)
        {
            var newMessage = new KillMessages.Item();
            // askJoinAttack wins over askJoinDefend when both are set.
            if (askJoinAttack)
                newMessage.Type = KillMessages.Type.AttackingJoinAttack;
            else if (askJoinDefend)
                newMessage.Type = KillMessages.Type.AttackingJoinDefend;
            else
                newMessage.Type = KillMessages.Type.Attacking;
            newMessage.Offender = new KillMessages.Person() { IsPlayer = true };
            newMessage.Offender.Name = clanName;
            newMessage.Offender.Color = Color.White;
            newMessage.Victim = new KillMessages.Person() { IsPlayer = false };
            newMessage.Victim.Name = fiefName;
            newMessage.Victim.Color = Color.White;
            _killMessages.Add(newMessage, 60f);
        }
        public void OnAmbush(string clanName, string targetClanName)
        {
            var newMessage = new KillMessages.Item();
            newMessage.Type = KillMessages.Type.Ambush;
            newMessage.Offender = new KillMessages.Person() { IsPlayer = true };
            newMessage.Offender.Name = clanName;
            newMessage.Offender.Color = Color.White;
            newMessage.Victim = new KillMessages.Person() { IsPlayer = false };
            newMessage.Victim.Name = targetClanName;
            newMessage.Victim.Color = Color.White;
            _killMessages.Add(newMessage, 60f);
        }

        /// <summary>
        /// Colour given to kill participants with no Player attached, in the two-argument overload
        /// below.
        /// </summary>
        public static readonly uint BotColour = 0xFFFF6262;

        /// <summary>
        /// Overload where the caller supplies both colours and the teamkill decision. IsFreeForAll
        /// is not consulted here, and nothing guards against null players.
        /// </summary>
        public void OnPlayerKill(
            PlayerData victim, 
            PlayerData killer, 
            GuiColor   victim_col, 
            GuiColor   killer_col, 
            bool       teamKill,
            bool       playerIsKiller)
        {
            if (!ShowKillMessage(victim, killer))
            {
                return;
            }

            if (_useNew)
            {
                var newMessage = new KillMessages.Item();
                // Reference equality: a player killing themselves is a Suicide whatever teamKill
                // says.
                if (killer == victim)
                {
                    newMessage.Type = KillMessages.Type.Suicide;
                }
                else
                {
                    newMessage.Type = teamKill
                        ? KillMessages.Type.Teamkill
                        : KillMessages.Type.Kill;
                }
                newMessage.Offender = new KillMessages.Person() { IsPlayer = playerIsKiller};
                newMessage.Offender.Name = killer.GetName(new Color(killer_col.Value), false);
                newMessage.Offender.Color = new Color(killer_col.Value);
                newMessage.Victim = new KillMessages.Person() { IsPlayer = false };
                newMessage.Victim.Name = victim.GetName(new Color(victim_col.Value), false);
                newMessage.Victim.Color = new Color(victim_col.Value);
                _killMessages.Add(newMessage, 10f);
            }
            else
            {
                string killer_col_hex = "\uE000" + killer_col.Value.ToString("X") + "\uE000";
                string victim_col_hex = "\uE000" + victim_col.Value.ToString("X") + "\uE000";
                string kill_act = teamKill ? " teamkilled " : " killed ";
                string msg =
                    killer_col_hex + killer.GetName(new Color(killer_col.Value), false) + "\uE0000xFFFFFFFF\uE000" +
                    kill_act +
                    victim_col_hex + victim.GetName(new Color(victim_col.Value), false);
                var message = new TemporaryMessage { Message = msg, Color = GuiColor.White };
                _killMessagesPanel.AddMessage(message);
            }
        }

        /// <summary>
        /// Overload that works out colours, teamkill and local-player flags itself from the two
        /// PlayerData objects.
        /// </summary>
        public void OnPlayerKill(
            PlayerData victim,
            PlayerData killer)
        {
            // Null players are reported through Game.Message and skipped before any field of
            // theirs is read.
            if (victim == null || killer == null)
            {
                Game.Message("Null PlayerData in OnPlayerKill");
                return;
            }

            if (!ShowKillMessage(victim, killer))
            {
                return;
            }

            // Both flags compare by reference against the local player's PlayerData. Killer and
            // victim can both be true on a suicide.
            bool playerIsKiller = killer == (global::BelroTo.Sdk.Internals.Network.Network.MyPlayer.Get<PlayerData>());
            bool playerIsVictim = victim == (global::BelroTo.Sdk.Internals.Network.Network.MyPlayer.Get<PlayerData>());
            // Two players with no team (both null) count as the same team here.
            var teamKill = victim?.Team == killer?.Team;

            if (_useNew)
            {
                var newMessage = new KillMessages.Item();
                if (killer == victim)
                {
                    newMessage.Type = KillMessages.Type.Suicide;
                }
                else
                {
                    // Example: two players on the same team with freeForAll false give Teamkill;
                    // with freeForAll true, or on different teams, they give Kill.
                    newMessage.Type = IsFreeForAll(killer, victim) || !teamKill
                        ? KillMessages.Type.Kill
                        : KillMessages.Type.Teamkill;
                }
                newMessage.Offender = new KillMessages.Person() { IsPlayer = playerIsKiller};
                // Bots (no Player) take BotColour. Players take their team's GuiColor, or white
                // with no team. The local player's colour then overrides either.
                var killerColor = killer.Player == null ? new Color(BotColour) : (killer.Team?.GuiColor ?? Color.White);
                if (playerIsKiller)
                {
                    killerColor = new Color(60, 131, 21);
                }
                newMessage.Offender.Name = killer.GetName(killerColor, false);
                newMessage.Offender.Color = killerColor;
                // The kill streaks are copied onto the item only on this overload's new-GUI path.
                newMessage.Offender.Killstreak = killer.KillStreak;
                newMessage.Victim = new KillMessages.Person() { IsPlayer = playerIsVictim };
                var victimColor = victim.Player == null ? new Color(BotColour) : (victim.Team?.GuiColor ?? Color.White);
                if (playerIsVictim)
                {
                    victimColor = new Color(60, 131, 21);
                }
                newMessage.Victim.Name = victim.GetName(victimColor, false);
                newMessage.Victim.Color = victimColor;
                newMessage.Victim.Killstreak = victim.KillStreak;
                _killMessages.Add(newMessage, 10f);
            }
            else
            {
                // Old path: the local killer gets a fixed colour marker. Other killers get their
                // team GuiColor in hex, or FFFFFFFF with no team. The names themselves are
                // coloured from Team.Color rather than GuiColor.
                string killer_col_hex = playerIsKiller
                    ? "\uE0000xFFFFA500\uE000"
                    : "\uE000" + (killer.Team?.GuiColor.Value.ToString("X") ?? "FFFFFFFF") + "\uE000";
                string victim_col_hex = "\uE000" + (victim.Team?.GuiColor.Value.ToString("X") ?? "FFFFFFFF") + "\uE000";
                string kill_act = IsFreeForAll(killer, victim) || !teamKill ? " killed " : " teamkilled ";
                string msg =
                    killer_col_hex + killer.GetName(killer.Team?.Color ?? Color.White, false) + "\uE0000xFFFFFFFF\uE000" +
                    kill_act +
                    victim_col_hex + victim.GetName(victim.Team?.Color ?? Color.White, false);
                var message = new TemporaryMessage { Message = msg, Color = GuiColor.White };
                _killMessagesPanel.AddMessage(message);
            }
        }
    }
}
