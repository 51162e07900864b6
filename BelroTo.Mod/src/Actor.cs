/*
 * Records an agent's movement as a time-ordered list of snapshots and plays it back. Recording
 * reads the agent's position, look direction, input flags, combat intent and any queued animation
 * on each call, and stores a snapshot only when something changed or enough time passed. AddRecord
 * overwrites the snapshot at the cursor LastIndex or inserts the new one right after it. Playback
 * moves LastIndex forward through reached timestamps and applies that snapshot's flags, combat
 * intent and animation. It sets the position directly on drift, on fast time scale, or when
 * attached to another actor found by Id. Spawn must run before Play, RecordActing and the other
 * agent-based methods.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    internal class Actor
    {
        /// <summary>
        /// Stays null until Spawn runs, and most methods dereference it without a null check.
        /// </summary>
        public Agent ThisAgent = null;
        /// <summary>
        /// Cursor into Timetable for the snapshot in effect; Play moves it forward and AddRecord
        /// inserts directly after it.
        /// </summary>
        public int LastIndex = 0;
        public int AgentId = -1;
        /// <summary>
        /// Resolved lazily in Play from AttachedToId; only ids above zero turn attachment on, and
        /// an id with no matching actor is reset to -1.
        /// </summary>
        public Actor AttachedTo = null;
        public int AttachedToId = -1;
        /// <summary>
        /// Applied in the attached actor's frame through Parent, so the offset turns with that
        /// actor.
        /// </summary>
        public Transform AttachedOffset = Transform.Identity;
        public bool ConstantPosition = false;
        /// <summary>
        /// One-shot animation request consumed and cleared by Play or RecordActing; "-1" cancels
        /// the running action without starting a new one.
        /// </summary>
        public string NextAnim = null;
        /// <summary>
        /// Matched against other actors' AttachedToId when they look up what to follow.
        /// </summary>
        public int Id = 0;

        public string Skeleton = (@"/mod/characters/male/skeleton/fighter_skeleton");
        /// <summary>
        /// Its translation seeds the time-0 snapshot, so the default constructor starts playback
        /// from this point.
        /// </summary>
        public Transform SpawnPos = new Transform(new Vector3(1000, 1000, 1000));

        /// <summary>
        /// Spawn uses only entries whose names contain "horse" or "human", as the character model.
        /// </summary>
        public string[] SpawnItems = { "human_male_alt", "rus_armor", "polearm" };
        /// <summary>
        /// Indexed by SetAnimation from digit keys.
        /// </summary>
        public string[] CustomAnims = { };
        /// <summary>
        /// Kept in ascending timestamp order by AddRecord; FindTimeIndex needs an entry at or
        /// before the queried time.
        /// </summary>
        public List<ActorData> Timetable = new List<ActorData>();

        /// <summary>
        /// Seeds one snapshot at time 0 facing +Z, so index 0 is valid for Play and
        /// InterpolateActor, and FindTimeIndex finds a match for any non-negative time.
        /// </summary>
        public Actor()
        {
            Timetable = new List<ActorData>();
            Timetable.Add(new ActorData(0f, SpawnPos.Translation, new Vector3(0f, 0f, 1f), AgentControlFlags.None, CombatAction.Null));
        }

        /// <summary>
        /// Same seeding as the default constructor, but the time-0 snapshot uses the given
        /// transform's translation.
        /// </summary>
        public Actor(Transform pos)
        {
            this.SpawnPos = pos;
            Timetable = new List<ActorData>();
            Timetable.Add(new ActorData(0f, SpawnPos.Translation, new Vector3(0f, 0f, 1f), AgentControlFlags.None, CombatAction.Null));
        }

        /// <summary>
        /// Creates the agent at pos or SpawnPos, gives it human data and a player record named
        /// "actor" unless a name is given, picks the character model, and then spawns the data.
        /// </summary>
        public Agent Spawn(string name = null, Transform? pos = null, bool setSpawnItems = true) {
            if (pos == null) { pos = SpawnPos; }
            this.ThisAgent = SuperKludge.SpawnAgent(pos.Value, Skeleton, false);
            var agentData = new HumanAgentData();
            agentData.AssignAgent(ThisAgent);
            ThisAgent.UserData = agentData;
            HumanAgentData.SetUserDataBySkeleton(ThisAgent, Skeleton);
            var data = ThisAgent.Get<HumanAgentData>();
            data.PlayerData = new PlayerData(null);
            if (name == null)
            {
                data.PlayerData.Name = "actor";
            }
            else
            {
                data.PlayerData.Name = name;
            }



            Random rnd = new Random();
            // Each matching item overwrites CharacterModel in shuffled order, so with several
            // model items the one that ends up last, and is used, is random.
            var shuffledItems = SpawnItems.OrderBy(x => rnd.Next()).ToArray();
            foreach (var item in shuffledItems)
            {
            if (item.Contains("horse") || item.Contains("human")){
                ThisAgent.Get<HumanAgentData>().CharacterModel = ItemModels.ItemModelsListByName[item];
            }
            }
            // Runs after CharacterModel is set, so the spawn uses the chosen model.
            ThisAgent.Get<HumanAgentData>().Spawn();

            return ThisAgent;
        }

        /// <summary>
        /// Clears the player link before removing the human data.
        /// </summary>
        internal void Remove()
        {
            ThisAgent.Player = null;
            ThisAgent.Get<HumanAgentData>().Remove();
        }

        /// <summary>
        /// If the new timestamp equals the one at LastIndex, the snapshot is replaced in place.
        /// Otherwise, snapshots after the cursor up to the newest one not later than the new time
        /// are dropped, and the record is inserted after the cursor. Example: timestamps 0,1,2,3
        /// with LastIndex 1 and a new time of 2.5 remove the 2 and give 0,1,2.5,3 with LastIndex 2.
        /// </summary>
        internal void AddRecord(ActorData currentData)
        {
            if (Timetable == null)
            {
                Timetable = new List<ActorData>();
            }

            // Refills an emptied list with the time-0 seed and resets the cursor, so
            // Timetable[LastIndex] below is valid.
            if (Timetable.Count == 0)
            {
                Timetable.Add(new ActorData(0f, SpawnPos.Translation, new Vector3(0f, 0f, 1f), AgentControlFlags.None, CombatAction.Null));
                LastIndex = 0;
            }

            // Looked up before the list changes; FindTimeIndex throws if every timestamp is later
            // than the new one.
            int thisIndex = FindTimeIndex(currentData.Timestamp);

            var lastTimestamp = Timetable[LastIndex].Timestamp;
            if (lastTimestamp == currentData.Timestamp)
            {
                Timetable[LastIndex] = currentData;
            }
            else
            {
                Timetable.RemoveAll(x => x.Timestamp > lastTimestamp && x.Timestamp <= Timetable[thisIndex].Timestamp);
                Timetable.Insert(++LastIndex, currentData);
            }
        }

        /// <summary>
        /// Applies the recording to the agent for the given playback time; intended to be called
        /// once per frame.
        /// </summary>
        internal void Play(float time, bool end = false)
        {
            if (!ThisAgent.Valid) { return; }

            if (Timetable.Count == 0) { return; }
            // A dead agent only has its input cleared, so it does not keep walking on recorded
            // flags.
            if (ThisAgent.Get<HumanAgentData>().Combat != null && ThisAgent.Get<HumanAgentData>().Combat.Action == CombatAction.Dead)
            {
                ThisAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                return;
            }

            // Position and look overrides are collected here and applied once at the end, so a
            // later stage, such as attachment, replaces earlier ones.
            bool setManual = false;
            Transform manualPosition = ThisAgent.Position;
            bool setManualLookDir = false;
            Vector3 manualLookDir = ThisAgent.Position.Forward;

            if (ThisAgent.Get<HumanAgentData>().Combat != null)
            {
                ThisAgent.Get<HumanAgentData>().Combat.ClientInput(time);
            }

            var currentState = Timetable[LastIndex];
            // When the take ran above normal time scale, or for the named skeleton, the position
            // comes from interpolation rather than from movement input, and it is used only while
            // progress is within 0 to 1.
            if (currentState.Timescale > 1f || Skeleton == "skeleton_bird")
            {
                float progress;
                var interpolated = InterpolateActor(time, out progress, true);
                if (progress >= 0f && progress <= 1f)
                {
                    setManual = true;
                    manualPosition = interpolated;
                    setManualLookDir = true;
                    manualLookDir = interpolated.Forward;
                }
            }
            // Later snapshots replace this only when they carry an animation, so a null entry
            // keeps the previous one.
            string anim = currentState.Animation;

            int i = 0;

            var finishedTimeStampChecking = true;
            // Each pass that finds a reached timestamp moves LastIndex forward by one and takes
            // that snapshot. The loop ends at the first entry it checks that has not been reached
            // yet, or at the end of the list.
            do
            {
                i++;
                if (Timetable.Count > LastIndex + i)
                {
                    if (time >= Timetable[LastIndex + i].Timestamp)
                    {
                        currentState = Timetable[++LastIndex];
                        if (currentState.Animation != null)
                        {
                            anim = currentState.Animation;
                        }
                        // Snaps the agent to the snapshot position, keeping its rotation, when it
                        // has drifted more than 0.05 and no other override, excluded skeleton or
                        // link applies.
                        if (GeomHelper.GetDistance(ThisAgent.Position.Translation, currentState.Position, true) > 0.05f && !setManual && Skeleton != ("skeleton_bird_movie") && Skeleton != ("skeleton_horse") && ThisAgent.Get<HumanAgentData>().LinkedTo == null)
                        {
                            setManual = true;
                            manualPosition = ThisAgent.Position.ReplaceTranslation(currentState.Position);
                        }
                    }
                    else
                    {
                        finishedTimeStampChecking = false;
                    }
                }
                else
                {
                    // At the end of a timetable longer than 100 entries, a non-horse agent is
                    // killed through its combat data.
                    if (Timetable.Count > 100 && Skeleton != "skeleton_horse")
                    {
                        if (ThisAgent.Get<HumanAgentData>().Combat != null)
                        {
                            ThisAgent.Get<HumanAgentData>().Combat.Die();
                        }
                        break;
                    }

                    break;
                }
            } while (finishedTimeStampChecking);

            ThisAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
            // The reached snapshot's flags and combat intent drive the agent for this frame.
            ThisAgent.Get<HumanAgentData>().ControlFlags = currentState.InputFlags;

            if (ThisAgent.Get<HumanAgentData>().Combat != null)
            {
                ThisAgent.Get<HumanAgentData>().Combat.IntendedAction = currentState.CombatAction;

                ThisAgent.Get<HumanAgentData>().Combat.IntendedAngle = currentState.CombatAngle;
            }
            // ActorData is a struct, so the change must be written back into Timetable for later
            // replays to play the queued animation.
            if (NextAnim != null)
            {
                currentState.Animation = NextAnim;
                Timetable[LastIndex] = currentState;
                anim = NextAnim;
                NextAnim = null;
                Timetable[LastIndex] = currentState;
            }

            // A colon makes the animation a command. Text before the first colon, if any, is still
            // played. The second field is add, remove or replace, and the named item is read from
            // field three, or field four for replace. Example: ":add:birdhattop" plays nothing,
            // raises UserTransform by 0.075 on Z and respawns the data.
            if (anim != null && anim.Contains(":"))
            {
                string[] cmd = anim.Split(':');
                anim = cmd[0].Length > 0 ? cmd[0] : null;
                if (cmd[1] == "add")
                {
                    if (cmd[2] == "birdhattop")
                    {
                        ThisAgent.UserTransform = new Transform(new Vector3(0f, 0f, 0.075f));
                    }
                    ThisAgent.Get<HumanAgentData>().Spawn();
                }
                else if (cmd[1] == "remove")
                {
                    if (cmd[2] == "birdhattop")
                    {
                        ThisAgent.UserTransform = new Transform(new Vector3(0f, 0f, 0f));
                    }
                    ThisAgent.Get<HumanAgentData>().Spawn();
                }
                else if (cmd[1] == "replace")
                {
                    if (cmd[3] == "birdhattop")
                    {
                        ThisAgent.UserTransform = new Transform(new Vector3(0f, 0f, 0.075f));
                    }
                    ThisAgent.Get<HumanAgentData>().Spawn();
                }
            }
            // Any animation first cancels slot 0; "-1" stops after that cancel.
            if (anim != null)
            {
                ThisAgent.CancelAction(0, 255, AgentActionNetworkMode.Server);

                if (anim != "-1")
                {
                    // These names kill the combat state, reset UserTransform and play on slot 0.
                    if (anim.Contains("guard_standing") || anim.Contains("Horse"))
                    {
                        ThisAgent.Get<HumanAgentData>().Combat.Die();
                        ThisAgent.UserTransform = Transform.Identity;
                        SuperKludge.PlayAgentAction(ThisAgent, 0, anim);

                        // Lowers the agent by the height of bone 5 above the ground, and lowers
                        // the dead transform by 1. Example: bone Z 12.3 over ground 11.8 moves the
                        // agent down 0.5. The return skips the attachment and look updates below.
                        if (anim.Contains("Horse_Death"))
                        {
                            var headPos = ThisAgent.GetBonePosition(5);
                            var groundHeight = TerrainHelper.GetGroundHeight(World.Scene, headPos.Translation, false);
                            var dif = headPos.Translation.Z - groundHeight;
                            Gui.Message(dif, uint.MaxValue);
                            var trans = ThisAgent.Position.TranslateZ(-dif);
                            ThisAgent.Get<HumanAgentData>().Combat.DeadTransform = ThisAgent.Get<HumanAgentData>().Combat.DeadTransform.TranslateZ(-1f);
                            ThisAgent.Position = trans;
                            manualPosition = trans;
                            setManual = true;
                            return;
                        }
                    }
                    else
                    {
                        // Other names are looked up as assets and started on slot 1 only when the
                        // slot isn't already playing that action.
                        var animation = Assets.TryGet<AgentAction>(anim);
                        var oldAct = ThisAgent.GetAction(1);
                        var action_progress = ThisAgent.GetActionProgress(1);
                        if (oldAct != animation)
                        {
                            ThisAgent.PlayAction(1, animation, unchecked((AgentActionNetworkMode)(-1)));
                            Gui.Message(action_progress + ", " + anim + ", " + NextAnim, uint.MaxValue);
                        }
                        else
                        {
                            // The same action, once at least 80 percent done, is cancelled and
                            // "-1" is queued, so the next frame stops it instead of starting it
                            // again.
                            if (oldAct == animation && action_progress >= 0.8f)
                            {
                                ThisAgent.CancelAction(0, 255, AgentActionNetworkMode.Server);
                                ThisAgent.CancelAction(1, 255, AgentActionNetworkMode.Server);
                                NextAnim = "-1";
                            }
                        }
                    }
                }
            }

            //check if we have to attach to another actor
            if (AttachedToId > 0)
            {
                // Looked up once and cached; movement physics is turned off so it doesn't fight
                // the position set each frame.
                if (AttachedTo == null)
                {
                    AttachedTo = MovieMode.ActorList.FirstOrDefault(x => x.Id == AttachedToId);
                    if (AttachedTo == null)
                    {
                        // With no matching actor, attachment is dropped and the frame ends before
                        // any position or look override is applied.
                        AttachedToId = -1;
                        return;
                    }
                    ThisAgent.MovementPhysics = false;
                }
                ThisAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                // Follows the other actor's transform composed with AttachedOffset, and looks
                // along its forward direction.
                manualPosition = AttachedTo.ThisAgent.Position.Parent(AttachedOffset);
                setManual = true;
                setManualLookDir = true;
                manualLookDir = manualPosition.Forward;

                if (MovieMode.ShowPositionDebug)
                {
                    if (MovieMode.CurrentActorDebug != null && MovieMode.CurrentActorDebug.ThisAgent != null && MovieMode.CurrentActorDebug.ThisAgent == this.ThisAgent)
                    {
                        Gui.Message("#6 position: " + ThisAgent.Position.Translation, uint.MaxValue);
                    }
                }
            }
            if (setManual)
            {
                ThisAgent.Position = manualPosition;
            }

            if (setManualLookDir)
            {
                ThisAgent.LookDir = manualLookDir;
            }
            else
            {
                // Without an override, the look direction comes from the reached snapshot.
                ThisAgent.LookDir = currentState.LookAt;
            }
        }

        /// <summary>
        /// Convenience overload that discards the progress value.
        /// </summary>
        public Transform InterpolateActor(float time, bool changeView = false, int indexOffset = 0)
        {
            float progress;
            return InterpolateActor(time, out progress, changeView, indexOffset);
        }


        /// <summary>
        /// Searches forward from LastIndex plus indexOffset for two consecutive snapshots around
        /// time. percent is (next - time) / (next - previous), which is 1 at the previous timestamp
        /// and 0 at the next. Example: timestamps 2 and 4 at time 3.5 give 0.25, so the position
        /// lies a quarter of the way back from next toward previous. Outside 0 to 1, progress is -1
        /// and the next position is returned.
        /// </summary>
        public Transform InterpolateActor(float time, out float progress, bool changeView = false, int indexOffset = 0)
        {
            // An offset past the end of the list falls back to the cursor itself.
            if (Timetable.Count <= LastIndex + indexOffset) { indexOffset = 0; }
            ActorData previous = Timetable[LastIndex + indexOffset];
            ActorData next = previous;
            progress = 0;

            // An invalid agent gets the first snapshot's position, because ThisAgent.Position
            // can't be used.
            if (!ThisAgent.Valid) { return new Transform(Timetable.First().Position); }

            //first check if we have fitting indices
            float percent;
            // A negative percent means time is already past next, so the search moves one pair
            // forward.
            do
            {
                if (Timetable.Count > LastIndex + indexOffset + 1)
                {
                    previous = Timetable[LastIndex + indexOffset];
                    next = Timetable[LastIndex + indexOffset + 1];
                    percent = (next.Timestamp - time) / (next.Timestamp - previous.Timestamp);
                }
                else
                {
                    percent = -1f;
                    break;
                }
                indexOffset++;
            } while ((percent < 0f && !float.IsInfinity(percent)));

            // Equal timestamps with a nonzero numerator give infinity, which ends the search and
            // is treated as sitting at next.
            if (float.IsInfinity(percent))
            {
                percent = 0f;
            }

            progress = percent;

            Transform trans = ThisAgent.Position; //old transform
            // Pairs more than 100 apart leave the agent where it is.
            if (GeomHelper.GetDistance(previous.Position, next.Position, false) > 100f) { return ThisAgent.Position; } //ignore big distance
            trans = trans.ReplaceTranslation(next.Position);
            if (percent >= 0f && percent <= 1f)
            {
                Vector3 offset = (trans.LocalPos(previous.Position) * percent);
                trans = trans.ReplaceTranslation(trans.ParentPos(offset));
                if (changeView)
                {
                    // The look direction is blended with the same weights as the position.
                    trans = trans.LookTo(previous.LookAt * percent + next.LookAt * (1f - percent));
                }
                return trans;
            }
            else
            {
                progress = -1f;
                return trans;
            }
        }


        /// <summary>
        /// Returns the index of the last snapshot, in list order, whose timestamp is not later than
        /// time; it throws when there is none.
        /// </summary>
        internal int FindTimeIndex(float time)
        {
            var validCandidates = Timetable.Where(x => x.Timestamp <= time);

            if (validCandidates.Count() == 0)
            {
                throw new Exception("index 0, should not happen");
            }

            var fittingState = validCandidates.Last();

            return Timetable.IndexOf(fittingState);
        }

        /// <summary>
        /// Turns a digit key into a CustomAnims index: the key code minus 49, with D0 as 9, and
        /// Shift adds 10. Example: a code of 49 with Shift gives 10. Shift with Back queues "-1"
        /// instead, and an index out of range leaves NextAnim unchanged.
        /// </summary>
        internal void SetAnimation(KeyCode key)
        {
            int i = 0;
            if (key == KeyCode.D0)
            {
                i = 9;
            }
            else
            {
                i = (int)key - 49;
            }

            if (InputHandler.KeyDown(KeyCode.LeftShift))
            {
                i += 10;
            }


            if (key == KeyCode.Back && InputHandler.KeyDown(KeyCode.LeftShift))
            {
                NextAnim = "-1";
            }
            else
                if (i >= 0 && CustomAnims.Length > i)
            {
                NextAnim = CustomAnims[i];
            }
            Gui.Message(NextAnim, uint.MaxValue);
        }

        /// <summary>
        /// Wraps the agent id for network use.
        /// </summary>
        internal Tuple<int> NetworkObject()
        {
            return new Tuple<int>(ThisAgent.Id);
        }

        /// <summary>
        /// Samples the live agent into Timetable for the given take time.
        /// </summary>
        internal void RecordActing(float currentTime)
        {
            var thisActor = this;
            // Times under one second count as the start of a take, so leftover input is cleared on
            // the agent and on PlayerControl.
            if (currentTime < 1f)
            { //record start
                ThisAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                PlayerControl.InputFlags = AgentControlFlags.None;
            }

            if (!ThisAgent.Valid) { return; }

            //record only when not dying
            if (ThisAgent.Get<HumanAgentData>().Combat != null && ThisAgent.Get<HumanAgentData>().Combat.Action == CombatAction.Dead) return;

            // Without combat data, the default combat action and angle are recorded.
            var combat = ThisAgent.Get<HumanAgentData>().Combat;
            ActorData currentState = new ActorData(currentTime, ThisAgent.Position.Translation, ThisAgent.LookDir, ThisAgent.Get<HumanAgentData>().ControlFlags, combat != null ? combat.IntendedAction : CombatAction.Null, combat != null ? combat.IntendedAngle : -1, thisActor.NextAnim);

            // A queued animation plays at once on slot 0, unless it is "-1", and is stored in the
            // snapshot so Play repeats it.
            if (thisActor.NextAnim != null)
            {
                thisActor.ThisAgent.CancelAction(0, 255, AgentActionNetworkMode.Server);
                if (thisActor.NextAnim != "-1")
                {
                    SuperKludge.PlayAgentAction(thisActor.ThisAgent, 0, thisActor.NextAnim);
                }
                Gui.Message("playing anim " + thisActor.NextAnim);
                thisActor.NextAnim = null;
            }


            if (thisActor.Timetable.Count == 0)
            {
                //first entry!
                thisActor.AddRecord(currentState);
            }
            else
            {
                ActorData lastState = thisActor.Timetable.Last();

                // Same timestamp: overwrite, keeping the previous animation if this sample has
                // none.
                if (lastState.Timestamp == currentState.Timestamp)
                {
                    if (currentState.Animation == null)
                    {
                        currentState.Animation = lastState.Animation;
                    }
                    thisActor.AddRecord(currentState);
                }
                else
                if (lastState.LookAt.X != currentState.LookAt.X || lastState.LookAt.Y != currentState.LookAt.Y || lastState.LookAt.Z != currentState.LookAt.Z || lastState.Animation != currentState.Animation || lastState.InputFlags != currentState.InputFlags)
                {
                    thisActor.AddRecord(currentState);
                }
                else
                if (lastState.Timestamp < (currentState.Timestamp - 0.5))
                {
                    thisActor.AddRecord(currentState);
                }
            }
        }

        /// <summary>
        /// Returns 0 for an invalid agent or one with at most 10 snapshots, 1 when a player is
        /// assigned, and 2 for more than 10 snapshots.
        /// </summary>
        internal int DebugColor()
        {
            if (!ThisAgent.Valid) { return 0; } //dead = black
            if (ThisAgent.Player != null) { return 1; } //player assigned = red
            if (Timetable.Count > 10) { return 2; } //done acting = green
            return 0; //still recording = black
        }

        /// <summary>
        /// Removes all attachments and respawns the data, so the spawned items are rebuilt.
        /// </summary>
        internal void ResetItems()
        {
            var data = ThisAgent.Get<HumanAgentData>();
            data.RemoveAllAttachments();
            data.Spawn();
        }
    }


    /// <summary>
    /// One recorded snapshot; as a struct it is copied on read, so edits must be stored back into
    /// the list.
    /// </summary>
    internal struct ActorData
    {
        public float Timestamp;
        public Vector3 Position;
        public Vector3 LookAt;
        public AgentControlFlags InputFlags;
        public CombatAction CombatAction;
        public int CombatAngle;
        public float Timescale;
        public string Animation;

        public ActorData(float timestamp, Vector3 position, Vector3 lookAt, AgentControlFlags inputFlags, CombatAction combatAction = CombatAction.Null, int angle = -1, string animation = null)
        {
            this.Timestamp = timestamp;
            this.Position = position;
            this.LookAt = lookAt;
            this.InputFlags = inputFlags;
            this.CombatAction = combatAction;
            this.CombatAngle = angle;
            this.Animation = animation;
            // Taken from the world at construction time, not passed in; Play uses it to choose
            // interpolation.
            this.Timescale = World.TimeScale;
        }
    }


}
