/*
 * Runs capture logic for one point in the sequential battle mode. At most once per whole second,
 * Update syncs the list of living character players in the area and refreshes assist times. It
 * turns the head-count difference between team 1 and team 2 into a signed rate and moves
 * PointsCaptured within 0–100. Positive values push toward team 2 and negative values toward team
 * 1, and progress goes to the players inside. Ownership changes at the edges of a 30-wide neutral
 * band, and 15-point end zones drive Reinforced and its events. SetReinforced jumps a point
 * straight to a team's end and tells clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod;

internal class SequentialBattlePoint : CapturablePoint
{
    public SequentialBattlePoint()
    {
        // MaxId is incremented before use, so each new point takes the next number and its default
        // name follows it.
        Id = ++MaxId;
        Name = string.Format("Point {0}", Id);
    }

    public const int NEUTRAL_ZONE = 30;

    public const int REINFORCED_ZONE = 15;

    public string Name { get; set; }

    private const int MAX_CAP_POINTS = 100;

    public bool Active;

    public bool Contested;

    public string EntityModelName { get; set; }

    public int FlagPropId { get; set; }

    public int OriginTeam { get; set; }

    public int Index { get; set; }

    public bool ActivationInProgress { get; set; }

    private bool CapturingAvailable { get; set; } = true;

    public bool Reinforced { get; set; } = true;

    private float GetCaptureRate(float increment)
    {
        // Quadratic in the number of extra players, with shrinking gains. 1 gives about 0.557 per
        // update, 2 about 0.877 and 3 about 1.14.
        return -0.0285714287f * Mathf.Pow(increment, 2) + 0.405714276f * increment + 0.18f;
    }

    /// <summary>
    /// Team 1 goes to 0 and team 2 to 100. Any other id leaves PointsCaptured unchanged but still
    /// sets Reinforced and looks up the team.
    /// </summary>
    public void SetReinforced(int team)
    {
        if (team == 1)
            PointsCaptured = 0;
        else if (team == 2)
            PointsCaptured = MAX_CAP_POINTS;
        Reinforced = true;
        Team = BelroTo.SequentialBattle.GetTeam(team);
        SequentialBattleNetworkCapurablePoints.PointReinforced.SendToInitializedClientsExcludeServer(Id, Team.Id, false);
    }

    public override void Update(float time)
    {
        // _lastUpdated holds world time truncated to whole seconds, so the body runs at most once
        // per second. It does not run at all while inactive or while capturing is unavailable.
        if (_lastUpdated == (int)World.Time || !CapturingAvailable || !Active)
            return;

        _lastUpdated = (int)World.Time;
        foreach (Agent agent in World.Agents.Where((Agent agent) => agent.Get<HumanAgentData>().IsCharacterAgent()))
        {
            // An agent is added only when inside, alive and not yet listed. Removal below covers
            // leaving the area, becoming invalid or dying.
            if (IsInArea(agent) && agent.IsAlive && !PlayersInArea.Contains(agent.GetPlayerData<PlayerData>()))
            {
                PlayerData playerData = agent.GetPlayerData<PlayerData>();
                PlayersInArea.Add(playerData);
                OnPlayerEnterArea(playerData);
            }
            else if (!IsInArea(agent) || !agent.Valid || agent.IsDead)
            {
                if (PlayersInArea.Contains(agent.GetPlayerData<PlayerData>()))
                {
                    // The progress display is hidden only for agents with a player, and only when
                    // the standard display is in use.
                    if (agent.Player != null && StandardProgressDisplay)
                        CapturablePointsManager.CapturingPointHideProgress.SendToClient(agent.Player, Id);

                    PlayersInArea.Remove(agent.GetPlayerData<PlayerData>());
                    OnPlayerLeaveArea(agent.GetPlayerData<PlayerData>());
                }
            }
        }

        // Everyone inside gets their assist time set to now. Entries older than 10 seconds are
        // collected first and removed after the loop, because a dictionary cannot change while it
        // is being enumerated.
        foreach (PlayerData key in PlayersInArea)
            if (PlayersWhoAssisted.ContainsKey(key))
                PlayersWhoAssisted[key] = (float)World.Time;
            else
                PlayersWhoAssisted.Add(key, (float)World.Time);

        var toRemove = new List<PlayerData>();
        foreach (KeyValuePair<PlayerData, float> keyValuePair in PlayersWhoAssisted)
            if ((float)World.Time - keyValuePair.Value > 10f)
                toRemove.Add(keyValuePair.Key);

        foreach (PlayerData expiredPlayer in toRemove)
            PlayersWhoAssisted.Remove(expiredPlayer);

        // Only team ids 1 and 2 are counted, so players of any other team do not affect the rate.
        var numOfAttackers = PlayersInArea.Count((data) => data.Team.Id == 1);
        var numOfDefenders = PlayersInArea.Count((data) => data.Team.Id == 2);

        var defenderLead = numOfDefenders - numOfAttackers;
        var captureRate = 0f;
        // Three defenders against one attacker give a lead of 2 and a rate of about +0.877 toward
        // team 2.
        if (defenderLead > 0)
            captureRate = GetCaptureRate(Math.Abs(defenderLead));
        else if (defenderLead < 0)
            captureRate = -GetCaptureRate(Math.Abs(defenderLead));

        else if (numOfAttackers > 0 && defenderLead <= 0 && PointsCaptured >= MAX_CAP_POINTS - REINFORCED_ZONE)
            captureRate = -GetCaptureRate(Math.Abs(Mathf.Clamp(defenderLead, 1, 1000)));
        else if (numOfDefenders > 0 && defenderLead >= 0 && PointsCaptured <= REINFORCED_ZONE)
            captureRate = GetCaptureRate(Math.Abs(Mathf.Clamp(defenderLead, 1, 1000)));

        else
        {
            Contested = false;
            OnCapturingCancel();
        }

        if (Math.Abs(captureRate) > 0f)
        {
            // A capture starts only while the point is unowned or owned by the team losing ground,
            // and only once per contest. If the gaining team already owns it, any running contest
            // is cancelled.
            PointsCaptured = Mathf.Clamp(PointsCaptured + captureRate, 0f, MAX_CAP_POINTS);
            var losingTeamId = (captureRate > 0f) ? 1 : 2;
            var newTeam = (captureRate > 0f) ? 2 : 1;
            if (Team == null || Team.Id == losingTeamId)
            {
                if (!Contested)
                {
                    Contested = true;
                    OnCapturingStart(newTeam);
                }
            }
            else if (Contested)
            {
                Contested = false;
                OnCapturingCancel();
            }
        }

        // Progress is rounded and sent only to initialized clients whose player is inside the
        // area.
        CapturablePointsManager.CapturingPointProgress.SendToInitializedClients((Player player) => PlayersInArea.Contains(player.Get<PlayerData>()), Id, (int)Mathf.Round(PointsCaptured),
                                numOfAttackers, numOfDefenders);
        // With a band of 30 the limits are 35 and 65. At 35 or less the point is team 1's, at 65
        // or more it is team 2's, and in between it turns neutral, raising PointNeutralised once
        // per change.
        if (PointsCaptured <= (MAX_CAP_POINTS - NEUTRAL_ZONE) / 2)
        {
            if (Team == null || Team.Id != 1)
            {
                Team = BelroTo.SequentialBattle.GetTeam(1);
                OnPointCaptured();
            }
        }
        else if (PointsCaptured >= (MAX_CAP_POINTS + NEUTRAL_ZONE) / 2)
        {
            if (Team == null || Team.Id != 2)
            {
                Team = BelroTo.SequentialBattle.GetTeam(2);
                OnPointCaptured();
            }
        }
        else if (Team != null)
        {
            Team = null;
            PointNeutralised?.Invoke();
        }

        // Team 1 is reinforced at 15 or less and team 2 at 85 or more. The events fire only when
        // the state changes, while a neutral point is marked unreinforced without any event.
        if (Team != null)
        {
            if (Team.Id == 1)
            {
                if (PointsCaptured <= REINFORCED_ZONE && !Reinforced)
                {
                    Reinforced = true;
                    PointReinforced?.Invoke(null, Team.Id);
                }
                else if (PointsCaptured > REINFORCED_ZONE && Reinforced)
                {
                    Reinforced = false;
                    PointWeakened?.Invoke(null, Team.Id);
                }
            }
            else if (PointsCaptured >= MAX_CAP_POINTS - REINFORCED_ZONE && !Reinforced)
            {
                Reinforced = true;
                PointReinforced?.Invoke(null, Team.Id);
            }
            else if (PointsCaptured < MAX_CAP_POINTS - REINFORCED_ZONE && Reinforced)
            {
                Reinforced = false;
                PointWeakened?.Invoke(null, Team.Id);
            }
        }
        else
        {
            Reinforced = false;
        }
    }

    public event EventHandler<int> PointReinforced;

    public event EventHandler<int> PointWeakened;

    public event VoidEventHandler PointNeutralised;

    public List<AbstractSequentialBattleSpawnpoint> Spawnpoints { get; set; }

    public SequentialBattlePointType PointType { get; set; }
}
