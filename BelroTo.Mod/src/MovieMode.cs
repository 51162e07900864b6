/*
 * Records, replays and scrubs a movie in a networked battle. Each Actor keeps a timetable of
 * sampled input and position, and a shared timeline position drives all actors. The constructor
 * hooks one handler at frame start and one at frame end. Both go into MovieInput(time, end): the
 * start pass advances CurrentTime from the change in World.Time and plays actors, and the end pass
 * records the controlled actor or snaps replaying actors to their interpolated position. The
 * server or host owns actor state, while clients send requests and mirror the results.
 * ContextualString reads hotkeys, and SaveMovie and LoadMovie write and read per-actor JSON files
 * under a take directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Newtonsoft.Json;
using System.IO;
using System.Text.RegularExpressions;
using static BelroTo.Mod.PlayerExtension;

namespace BelroTo.Mod
{
    /// <summary>
    /// All timeline, selection and GUI state lives in instance fields, but the actor list is static
    /// and so is shared by every MovieMode instance.
    /// </summary>
    class MovieMode
    {
        // level data
        public static List<Actor> ActorList = new List<Actor>();

        // controls
        GuiObject _timeLine;
        GuiObject _timeLinePointer;
        GuiObject _timer;
        /// <summary>
        /// Timeline position in seconds. It is advanced by World.Time deltas during play, set
        /// directly by jumps and scrubbing, and is the key for recording and interpolation.
        /// </summary>
        public float CurrentTime = 0;
        /// <summary>
        /// Serves both as the Home-key jump target and, after LoadMovie, as the World.Time at load
        /// that Autoplay measures elapsed time from.
        /// </summary>
        public float StartTime = 0;
        /// <summary>
        /// Length of the timeline. It grows by 10 while recording past it, and LoadMovie sets it to
        /// the last recorded timestamp plus 10.
        /// </summary>
        public float TimeLineEnd = 100;
        public String Take = "default";
        /// <summary>
        /// World.Time seen at the previous start-of-frame pass. Subtracting it from the current
        /// World.Time gives the amount to advance CurrentTime.
        /// </summary>
        private double _lastTime = 0;
        private bool _play = false;
        private bool _record = false;
        public float TimeScale = 1;
        /// <summary>
        /// Gates most hotkeys in ContextualString. The constructor clears it only on a client.
        /// </summary>
        public bool Admin = true;
        private Actor _currentActor = null;
        public Actor SelectedTemplateActor = null;
        private bool _dragTimeSlider = false;
        private List<Actor> _actorTemplates;
        private Actor _selectedActorTemplate;
        public static bool ShowPositionDebug = false;
        public static Actor CurrentActorDebug = null;
        GuiObject _cameraSpeedGui = null;
        GuiObject _cameraSpeedGuiText = null;
        /// <summary>
        /// Set by SetActorsToTime when jumping below 1 second. The end-of-frame pass then rewinds
        /// everything to 0 once CurrentTime passes 1.
        /// </summary>
        public bool WarmUp = false;
        public GuiObject Aim;
        /// <summary>
        /// Counts start-of-frame calls while LoadWhenReady is pending. The load fires on the 101st
        /// call.
        /// </summary>
        private int _loadFrameCounter = 0;



        /// <summary>
        /// Non-null exactly while the template selection ring is shown. PickActor refuses to change
        /// selection while it is set.
        /// </summary>
        public List<Actor> PickTemplateList = null;

        // misc helpers
        private int _stratframes = 0;
        /// <summary>
        /// Pending take name and user for LoadMovie, consumed by the start-of-frame handler after
        /// its frame delay.
        /// </summary>
        public Tuple<string, string> LoadWhenReady = null;

        /// <summary>
        /// Only non-dedicated instances build GUI widgets, so _timer and the timeline widgets stay
        /// null on a dedicated server. SetRecord and SetTimeLinePointer check for that before
        /// touching them.
        /// </summary>
        public MovieMode()
        {

            Gui.Message("welcome to movie mode");

            // Clients whose player name lacks a fixed substring lose the admin hotkeys. The server
            // and a listen host keep Admin true.
            if (Network.IsClient && !Network.MyPlayer.Name.Contains("syvatec"))
            {
                Admin = false;
            }

            if (!Game.IsDedicatedServer)
            {
                Aim = BelroTo.Game.ClientEntity.Gui.Add("");
                Aim.WidgetPosition = new Vector2(50, 50);
                Aim.WidgetSize = new Vector2(0.3f, 0.3f);
                // Colours are packed into one uint by hand: each factor of 256 moves a byte up one
                // position, so the first term lands in the highest byte.
                Aim.BackgroundColor = (uint)204 * 256 * 256 * 256 + 255 * 256 * 256;
                Aim.UpdateWidget();

                AddGuiElements();
                _cameraSpeedGui = BelroTo.Game.ClientEntity.Gui.Add("");
                // Thin full-height bar at the right edge. SetCameraSpeed slides it vertically to
                // show the speed.
                _cameraSpeedGui.WidgetSize = new Vector2(0.1f, 100);
                _cameraSpeedGui.WidgetPosition = new Vector2(99, 0);
                _cameraSpeedGui.BackgroundColor = (uint)255 * 256 * 256 * 256 + 255 * 256 * 256;

                _cameraSpeedGuiText = BelroTo.Game.ClientEntity.Gui.Add("");
                _cameraSpeedGuiText.WidgetSize = new Vector2(2, 2);
                _cameraSpeedGuiText.WidgetPosition = new Vector2(95, 50);
            }
            else
            {
                // Only the dedicated server listens for joins, so that a new client receives each
                // actor's skeleton and colour.
                BattleEvent.NetworkPlayerConnected(PlayerConnected);
            }

            // Start-of-frame advances time and plays actors, and end-of-frame records and corrects
            // positions. Both run through MovieInput with a different end flag.
            BattleEvent.BattleFrameStarted(MovieInput);
            BattleEvent.BattleFrameEnded(MovieRecord);

            BelroTo.Game.LogicCamera.Restart();

            _loadFrameCounter = 0;
        }

        /// <summary>
        /// For each actor with a valid agent, sends the debug colour to the joining player. The
        /// skeleton is sent too, unless it equals the default fighter skeleton path.
        /// </summary>
        private void PlayerConnected(Player player)
        {
            foreach (Actor a in ActorList)
            {
                if (a.ThisAgent != null && a.ThisAgent.Valid)
                {
                    if (a.Skeleton != "/mod/characters/male/skeleton/fighter_skeleton")
                    {
                        BelroTo.Development.SetAgentSkeleton.SendToClient(player, a.ThisAgent.Id, a.Skeleton);
                    }
                    BelroTo.Development.SetAgentColor.SendToClient(player, a.ThisAgent.Id, a.DebugColor());
                }
            }
        }

        /// <summary>
        /// Handles a network request to jump to "time". On the server it stops play, releases every
        /// player's agent so actors replay, stops recording, repositions actors and re-broadcasts
        /// their colours. On a client it resets the local time scale and repositions actors.
        /// </summary>
        private void ReceiveSetTime(Dictionary<string, object> args, Player sender, NetmsgConnection connection)
        {
            float time = (float)args["time"];

            if (!Network.IsClient)
            {
                CurrentTime = time;

                // clean agents
                _play = false;
                foreach (Player p in Network.Players)
                {
                    if (p.Agent != null)
                    {
                        p.Agent.Player = null;
                    }
                }

                SetRecord(false);
                SetActorsToTime(CurrentTime);
                foreach (Actor a in ActorList)
                {
                    // Runs for every actor in the list, reading ThisAgent.Id without a validity
                    // check.
                    BelroTo.Development.SetAgentColor.SendToInitializedClientsExcludeServer(a.ThisAgent.Id, a.DebugColor());
                }
            }
            else
            {

                CurrentTime = time;
                _play = false;
                World.TimeScale = 1.0f;

                SetRecord(false);
                SetActorsToTime(CurrentTime);
            }
        }


        private void ReceiveSetRecord(Dictionary<string, object> args, Player sender, NetmsgConnection connection)
        {

        }


        /// <summary>
        /// Server: applies the play state and turns recording on, which on a dedicated server only
        /// sets the flag. Client: a pause only clears _play, while resuming goes through SetPlay
        /// and so also restores World.TimeScale.
        /// </summary>
        private void ReceiveSetPlay(Dictionary<string, object> args, Player sender, NetmsgConnection connection)
        {
            bool play = (bool)args["play"];

            Gui.Message("receiving play: " + play + " from player " + sender.Name);

            // server
            if (!Network.IsClient)
            {
                SetPlay(play);
                SetRecord(true);
            }
            else
            {
                if (!play)
                {
                    _play = false;
                }
                else
                {
                    SetPlay(play);
                }
            }
        }

        /// <summary>
        /// A negative "id" means no agent. On the server, requests are ignored while playing. A
        /// null target releases the sender's current agent, and a valid non-horse actor agent is
        /// handed to the sender only if no player holds it. On a client, "msg" carries either an
        /// error text or the selected actor as JSON.
        /// </summary>
        private void ReceiveSelectNetworkActor(Dictionary<string, object> args, Player sender, NetmsgConnection connection)
        {
            int agentId = (int)args["id"];
            Agent targetAgent = null;
            if (agentId >= 0)
            {
                targetAgent = World.GetAgentById(agentId);
            }
           
            if (!Network.IsClient)
            {
                if (_play)
                {
                    return;
                }

                if (targetAgent == null)
                {
                    // deselect
                    Gui.Message("player " + sender.Name + "selects agent ");
                    targetAgent = sender.Agent;
                    if (targetAgent != null)
                    {
                        targetAgent.Player = null;
                    }
                }
                else
                {
                    Actor targetActor = ActorList.Where(x => x.ThisAgent == targetAgent).FirstOrDefault();
                    // Agents not in ActorList and horse actors cannot be taken over, so the
                    // request ends here.
                    if (targetActor == null || targetActor.Skeleton == "skeleton_horse")
                    {
                        // no horse control
                        return;
                    }
                    Gui.Message("player " + sender.Name + " selects agent " + targetAgent.Id+", actor: "+targetActor.Id);
                    if (targetActor == null)
                    {
                        return;
                    }
                    if (targetAgent.Player == null)
                    {

                        targetAgent.Player = sender;
                        // ThisAgent and Timetable are detached before serializing so the JSON
                        // carries only the actor's settings. Both are restored right after, so the
                        // actor keeps running.
                        targetActor.ThisAgent = null;
                        // temporary remove stuff
                        List<ActorData> timetable = targetActor.Timetable;
                        targetActor.Timetable = null;
                        String aj = JsonConvert.SerializeObject(targetActor);
                        targetActor.ThisAgent = targetAgent;
                        targetActor.Timetable = timetable;
                    }
                    else
                    {
                        // already occupied by some player
                    }

                }
            }
            else
            {
                string msg = (string)args["msg"];
                // client
                if (targetAgent == null)
                {
                    // A null agent on the client means the server refused. The local mirror list
                    // is wiped and the refusal text is shown.
                    ActorList.Clear();
                    _currentActor = null;
                    Gui.Message(msg, ColorRgba.Red);
                    SetRecord(false);
                }
                else
                {
                    // The client builds its own copy of the actor from the server's JSON and binds
                    // it to the local agent with that id. It then starts recording for it.
                    Actor selectedActor = JsonConvert.DeserializeObject<Actor>(msg);
                    selectedActor.ThisAgent = targetAgent;
                    ActorList.Add(selectedActor);
                    _currentActor = selectedActor;

                    SetRecord(true);
                }
            }
        }

        /// <summary>
        /// Returns the canvas to an empty 100-second timeline. On the server, every world agent is
        /// moved to the identity transform, released from its player and stripped of
        /// HumanAgentData. The SetPlay(false) at the end leaves World.TimeScale at 0, so the canvas
        /// starts paused.
        /// </summary>
        public void ResetCanvas()
        {
            Gui.Message("resetting");
            TimeLineEnd = 100;
            CurrentTime = 0;
            _lastTime = (float)World.Time;
            _play = false;
            _record = false;
            ActorList = new List<Actor>();
            _currentActor = null;
            SelectedTemplateActor = null;
            _dragTimeSlider = false;
            TimeScale = 1;

            World.TimeScale = TimeScale;

            Transform t = Transform.Identity;
            if (!Network.IsClient)
            {
                foreach (Agent a in World.Agents)
                {
                    a.Position = t;
                    a.Player = null;

                    a.Get<HumanAgentData>().Remove();


                }
            }

            SetPlay(false);
            SetRecord(false);
        }


        /// <summary>
        /// Shared body of the start pass (end false) and the end pass (end true). Advancing time,
        /// playing actors and updating the GUI happen only in the start pass. Recording and
        /// snapping to interpolated positions happen only in the end pass.
        /// </summary>
        private void MovieInput(float time, bool end = false)
        {

            double currentTime;
            // After a jump below 1 second, the first end pass past 1 second rewinds to 0. It puts
            // each actor at its first interpolated pose with LastIndex 0 and skips the rest of
            // that frame.
            if (end && WarmUp && CurrentTime > 1)
            {
                WarmUp = false;
                CurrentTime = 0;
                foreach (Actor a in ActorList)
                {
                    a.LastIndex = 0;
                    a.ThisAgent.Position = a.InterpolateActor(0, true, 0);
                }

                return;
            }
            // While paused, the start pass only makes sure the world stays frozen. The end pass
            // falls through, but every later block needs _play or runs only in the start pass.
            if (!_play && !end)
            {
                if (World.TimeScale != 0)
                {
                    SetPlay(false);
                }
                return;
            }

            currentTime = World.Time;
            if (!end)
            {
                // set timeline to current time
                float timelineDelta = (float)(currentTime - _lastTime);
                CurrentTime += timelineDelta;
            }

            if (_play && !Network.IsClient)
            {

                // expand timeline if we're recording
                if (!end && (CurrentTime >= TimeLineEnd))
                {
                    if (_record)
                    {
                        // record until infinity
                        TimeLineEnd += 10;
                    }
                    else
                    {
                        CurrentTime = TimeLineEnd;
                        SetPlay(false);
                    }
                }

                foreach (Actor actor in ActorList)
                {
                    if (actor.ThisAgent.Valid)
                    {
                        // Human actors count as controlled or free by their own Player when linked
                        // to another agent. Horse actors count by the Player of the agent they are
                        // linked to, so a ridden horse records with its rider.
                        bool humanCondition1 = actor.Skeleton != "skeleton_horse" && actor.ThisAgent.Get<HumanAgentData>().LinkedTo != null && actor.ThisAgent.Player!=null;
                        bool humanCondition2 = actor.Skeleton != "skeleton_horse" && actor.ThisAgent.Get<HumanAgentData>().LinkedTo != null && actor.ThisAgent.Player == null;
                        
                        bool horseCondition1 = actor.Skeleton == "skeleton_horse" && actor.ThisAgent.Get<HumanAgentData>().LinkedTo != null && actor.ThisAgent.Get<HumanAgentData>().LinkedTo.Player != null;
                        bool horseCondition2 = actor.Skeleton == "skeleton_horse" && actor.ThisAgent.Get<HumanAgentData>().LinkedTo != null && actor.ThisAgent.Get<HumanAgentData>().LinkedTo.Player == null; 

                        // record
                        if (_record && (actor.ThisAgent != null && actor.ThisAgent.Valid)
                         && (actor.ThisAgent.Player != null | humanCondition1 | horseCondition1))
                        {
                            // record
                            if (end)
                            {
                                actor.RecordActing(CurrentTime);
                            }
                        }
                        // play
                        else if ((actor.ThisAgent != null && actor.ThisAgent.Valid
                          && actor.ThisAgent.Player == null)|| (humanCondition2)|| (horseCondition2))
                        {
                            // play
                            if (!end)
                            {
                                actor.Play(CurrentTime);
                            }
                            else
                            {
                                if (actor.ThisAgent.Get<HumanAgentData>().Combat == null || actor.ThisAgent.Get<HumanAgentData>().Combat.Action != CombatAction.Dead)
                                {
                                    if (!BelroTo.Game.LogicMovement.MovementRestrictions.ContainsKey(actor.ThisAgent))
                                    {
                                        // This only adds a second dead check for horses, whose
                                        // Combat is read here without the null check above.
                                        if (!(actor.Skeleton == "skeleton_horse" && actor.ThisAgent.Get<HumanAgentData>().Combat.Action == CombatAction.Dead))
                                        {
                                            actor.ThisAgent.Position = actor.InterpolateActor(CurrentTime, true, 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (_play && Network.IsClient && Network.MyPlayer.Agent != null)
            {
                RecordActing();
            }

            // update gui
            if (!end)
            {
                // Stored only in the start pass, so the next delta spans exactly one frame.
                _lastTime = (float)currentTime;

                SetTimeLinePointer(CurrentTime);
            }
        }


        /// <summary>
        /// Start-of-frame handler. While a delayed load is pending it keeps the world frozen, then
        /// loads after more than 100 frames. It always continues with the normal start pass.
        /// </summary>
        private void MovieInput(float time)
        {
            
            if (LoadWhenReady != null)
            {
                World.TimeScale = 0;
                _loadFrameCounter++;
                if (_loadFrameCounter > 100)
                {
                    LoadMovie(LoadWhenReady.Item1, LoadWhenReady.Item2);
                    LoadWhenReady = null;
                }
            }
            
            MovieInput(time, false);
        }

        /// <summary>
        /// End-of-frame handler that runs the recording pass.
        /// </summary>
        private void MovieRecord(float time)
        {
            MovieInput(time, true);
        }

        /// <summary>
        /// Samples the local player's agent into _currentActor's timetable. A client only gets
        /// control back. On the server, any pending NextAnim is applied once before the sample is
        /// stored.
        /// </summary>
        private void RecordActing()
        {
            Agent player = Network.MyPlayer.Agent;


            if (Network.IsClient)
            {
                PlayerControl.EnableControl = true;
                return;
            }

            // During the first second, control and input flags are cleared, so no stale input is
            // recorded at the start.
            if (CurrentTime < 1)
            {
                player.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                PlayerControl.InputFlags = AgentControlFlags.None;
            }

            // create new datapoint
            ActorData data = new ActorData(CurrentTime, player.Position.Translation, PlayerControl.LookAt, PlayerControl.InputFlags, player.Get<HumanAgentData>().Combat.IntendedAction, player.Get<HumanAgentData>().Combat.IntendedAngle, _currentActor.NextAnim);

            // A pending animation cancels the agent's current actions. The value "-1" stops there.
            // Any other name calls Combat.Die, clears UserTransform and plays that named action.
            // NextAnim is then cleared so it fires only once.
            if (_currentActor.NextAnim != null)
            {
                _currentActor.ThisAgent.CancelAction(0, 255, AgentActionNetworkMode.AllClients);
                // this is hard reset aka does not play idle
                if (_currentActor.NextAnim != "-1")
                {
                    _currentActor.ThisAgent.Get<HumanAgentData>().Combat.Die(null);
                    _currentActor.ThisAgent.UserTransform = Transform.Identity;

                    SuperKludge.PlayAgentAction(_currentActor.ThisAgent, 0, _currentActor.NextAnim);
                }
                Gui.Message("playing anim " + _currentActor.NextAnim);
                _currentActor.NextAnim = null;

            }
            // The first sample is always stored. A sample with the same timestamp keeps the stored
            // animation if it has none. A sample is stored when look direction, animation or input
            // flags change, and otherwise only as a heartbeat more than 0.5 s after the last one.
            // For example, after an unchanged sample at 3.2, the next one stored is the first
            // after 3.7.
            if (_currentActor.Timetable.Count == 0)
            {
                _currentActor.AddRecord(data);
            }
            else
            {
                ActorData lastStoredData = _currentActor.Timetable.Last();
                if (lastStoredData.Timestamp == data.Timestamp)
                {
                    // overwrite if duplicate
                    if (data.Animation == null)
                    {
                        data.Animation = lastStoredData.Animation;
                    }
                    _currentActor.AddRecord(data);
                }
                else if (lastStoredData.LookAt.X != data.LookAt.X
                    || lastStoredData.LookAt.Y != data.LookAt.Y
                    || lastStoredData.LookAt.Z != data.LookAt.Z
                    || lastStoredData.Animation != data.Animation
                    || lastStoredData.InputFlags != data.InputFlags)
                {
                    _currentActor.AddRecord(data);
                }
                else if (lastStoredData.Timestamp < data.Timestamp - 0.5)
                {
                    _currentActor.AddRecord(data);
                }
            }
        }

        /// <summary>
        /// Builds three widgets: a timeline bar 99 units wide starting at x 0.5, a thin pointer
        /// that SetTimeLinePointer moves along it, and the timer label.
        /// </summary>
        private void AddGuiElements()
        {
            _timeLine = BelroTo.Game.ClientEntity.Gui.Add("");
            _timeLine.WidgetPosition = new Vector2(0.5f, 1);
            _timeLine.WidgetSize = new Vector2(99, 2);
            _timeLine.BackgroundColor = (uint)254 * 256 * 256 * 256 + 255 * 256;
            _timeLine.UpdateWidget();

            _timeLinePointer = BelroTo.Game.ClientEntity.Gui.Add("");
            _timeLinePointer.WidgetPosition = new Vector2(0.5f, 1f);
            _timeLinePointer.WidgetSize = new Vector2(0.1f, 2);
            _timeLinePointer.BackgroundColor = (uint)254 * 256 * 256 * 256 + 255 * 256 * 256;
            _timeLinePointer.UpdateWidget();

            _timer = BelroTo.Game.ClientEntity.Gui.Add("0.0");
            _timer.WidgetPosition = new Vector2(50, 93f);
            _timer.WidgetSize = new Vector2(6, 6);
            _timer.BackgroundColor = (uint)204 * 256 * 256 * 256 + 255 * 256 * 256 + 255 * 256 + 255;
            _timer.WidgetTextVertical = TextVerticalAlignment.Top;
            _timer.WidgetTextHorizontal = TextHorizontalAlignment.Right;
            _timer.UpdateWidget();
        }

        /// <summary>
        /// Maps time linearly onto the bar: x = 99 * CurrentTime / TimeLineEnd + 0.5. For example,
        /// 25 s of 100 gives x 25.25, with the label "25.00 [1x]". It returns early on a dedicated
        /// server, where no widgets exist.
        /// </summary>
        private void SetTimeLinePointer(float currentTime)
        {
            if (_timeLinePointer == null)
            {
                return;
            }
            float relativeTime = (currentTime / TimeLineEnd);
            float relativePos = _timeLine.WidgetSize.X * relativeTime + _timeLine.WidgetPosition.X;
            _timeLinePointer.WidgetPosition = new Vector2(relativePos, _timeLinePointer.WidgetPosition.Y);
            _timer.SetText(Math.Round(currentTime, 2).ToString("F2") + " [" + TimeScale + "x]");

            _timeLinePointer.TextSizing = TextSizing.Fill;
            _timeLinePointer.UpdateWidget();
        }

        /// <summary>
        /// Polls hotkeys on each call and returns help text for the on-screen display. Each bare
        /// "if (Admin)" guards only the single if statement directly below it.
        /// </summary>
        public String ContextualString()
        {
            // toggle actor template selection
            if(Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_TAB) && !InputHandler.KeyDown(KeyCode.KEY_LALT))
            {
                // Tab without Left Alt shows the template ring around the camera.
                // ActorSelectionFrame then handles the pick and hides the ring when Tab is
                // released.
                ShowSelectionActors(Camera.ViewerPosition);
            }


            if (Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_C) && InputHandler.KeyDown(KeyCode.KEY_LCTRL))
            {
                ((Development)BelroTo.Game).LogicCamera.SetAdvancedCameraMode(!Camera.AdvancedCameraControls);
            }

            if (Admin)
            if (Camera.AdvancedCameraControls)
            {
                // Each call with a mouse button held changes the speed by 0.1. SetCameraSpeed then
                // clamps the result to 0..100.
                if (InputHandler.KeyDown(KeyCode.MOUSE_BUTTON_LEFT))
                {
                    SetCameraSpeed(Camera.AdvancedCameraSpeed = Camera.AdvancedCameraSpeed + 0.1f);
                }
                if (InputHandler.KeyDown(KeyCode.MOUSE_BUTTON_RIGHT))
                {
                    SetCameraSpeed(Camera.AdvancedCameraSpeed = Camera.AdvancedCameraSpeed  - 0.1f);
                }
            }

            if (Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_R) && InputHandler.KeyDown(KeyCode.KEY_LCTRL))
            {
                ((Development)BelroTo.Game).LogicCamera.ToggleAdvancedCameraModeActive();
            }

            if (Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_BACKSPACE) && InputHandler.KeyDown(KeyCode.KEY_LALT))
            {
                RemoveActor(_currentActor);
            }

            // hotkeys 0-9 to spawn on spawnpoints in stronghold
            for (KeyCode k = KeyCode.KEY_0; k <= KeyCode.KEY_9; ++k)
            {
                if(SuperKludge.MapName == "ks_stronghold")
                {
                    if (InputHandler.KeyClicked(k))
                    {
                        if(_currentActor == null)
                        {
                            break;
                        }

                        List<Prop> spawnPoints;
                        // Horse actors use the horse spawn points, all others use the plain ones.
                        if (_currentActor.Skeleton == "skeleton_horse")
                        {
                            spawnPoints = World.Props.Where(x => Helper.Name(x) == "spawn_point_horse").ToList();
                        }
                        else
                        {
                            spawnPoints = World.Props.Where(x => Helper.Name(x) == "spawn_point").ToList();
                        }

                        int spawnPointIndex = 0;
                        if (k == KeyCode.KEY_0)
                        {
                            spawnPointIndex = 9;
                        }
                        else
                        {
                            spawnPointIndex = (int)k - (int)KeyCode.KEY_1;
                        }

                        // With fewer spawn points than the index, nothing happens. For example,
                        // KEY_0 needs at least 10.
                        if (spawnPoints.Count <= spawnPointIndex)
                        {
                            break;
                        }

                        _currentActor.ThisAgent.Position = spawnPoints[spawnPointIndex].Position;
                        break;
                    }
                    // On that map the Ctrl+digit animation shortcut below is never reached.
                    continue;
                }

                if (Admin)
                if (InputHandler.KeyDown(KeyCode.KEY_LCTRL))
                {

                    if (InputHandler.KeyClicked(k))
                    {
                        
                        Transform cam = Camera.ViewerPosition;
                        Vector3 camDir = Camera.ViewerPosition.Forward;

                                           
                        Dictionary<Agent, float> angles = new Dictionary<Agent, float>();
                        foreach (Agent a in World.Agents)
                        {
                            if (a != Network.MyPlayer.Agent && !a.IsDead && a.Valid)
                            {
                                // The vector points from the agent to the camera, so an agent
                                // straight ahead gives a dot of -1, acos of 180°, and a score of
                                // |180 - 180| = 0. An agent 90° off-axis scores 90, so the lowest
                                // score is the agent nearest the crosshair.
                                float result = MathHelper.SafeAcos(camDir.Dot((Camera.ViewerPosition.Translation - a.Position.Translation).Normalize()));
                                angles.Add(a, Math.Abs(Mathf.Degrees(result) - 180));
                            }
                        }

                        if (angles.Count > 0)
                        {
                            Agent nearest = angles.OrderBy(kvp => kvp.Value).First().Key;
                            Actor nearestActor = (ActorList.Where(x => x.ThisAgent == nearest).FirstOrDefault());
                            nearestActor?.SetAnimation(k);
                        }
                    }
                }
            }

            // clear animation
            if (Admin)
            if (_currentActor != null)
            {
                // Ctrl+Backspace passes Backspace to SetAnimation to clear the current actor's
                // animation.
                if(Admin)
                if (InputHandler.KeyDown(KeyCode.KEY_LCTRL) && InputHandler.KeyClicked(KeyCode.KEY_BACKSPACE))
                {
                    _currentActor.SetAnimation(KeyCode.KEY_BACKSPACE);
                }
            }

            // copy other´s movement
            if (Admin && !Camera.AdvancedCameraControls && !_record && InputHandler.KeyDown(KeyCode.KEY_LCTRL) && InputHandler.KeyClicked(KeyCode.MOUSE_BUTTON_LEFT))
            {
                CopyMovementToChar(false);
            }
            else if (Admin && !Camera.AdvancedCameraControls && !_record && InputHandler.KeyDown(KeyCode.KEY_LCTRL) && InputHandler.KeyClicked(KeyCode.MOUSE_BUTTON_RIGHT))
            {
                CopyMovementToChar(true);
            }
            else if (Admin && !Camera.AdvancedCameraControls && !_record && Network.MyPlayer.Agent == null && InputHandler.KeyClicked(KeyCode.MOUSE_BUTTON_LEFT))
            {
                OccupyClosestActor();
            }
            else if (!Admin && !_play && InputHandler.KeyClicked(KeyCode.KEY_ENTER))
            {
                OccupyClosestActor();
            }
            else if (!_play && InputHandler.KeyClicked(KeyCode.KEY_RSHIFT))
            {
                PickActor(null);
            }
            else if (Admin && !Camera.AdvancedCameraControls && !_record && InputHandler.KeyClicked(KeyCode.MOUSE_BUTTON_RIGHT))
            {
                PickActor(null);
            }

            // toggles
            if (Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_ENTER ))
            {
                // With localOnly false, SetPlay acts only on the server or host, so on a client
                // this key has no local effect.
                SetPlay(!_play, false);
            }

            if (Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_PERIOD))
            {
                // The new actor appears 1 unit in front of the camera with Ctrl held, and on the
                // ground point under the camera otherwise. It uses the template picked in the
                // ring, if any.
                Transform targetLocation = Camera.ViewerPosition;

                if (InputHandler.KeyDown(KeyCode.KEY_LCTRL))
                {
                    targetLocation = targetLocation.TranslateForward(1);
                }
                else
                {
                    //let actor drop to ground level
                    targetLocation = Helper.GetCameraGroundPoint(true);
                }
                PlaceNewActor(targetLocation, _selectedActorTemplate);
            }

            if (Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_INSERT))
            {
                // On a client, Insert only deselects. On the server it toggles recording and
                // deselects when recording stops.
                if (Network.IsClient)
                {
                    PickActor(null);
                }
                else
                {
                    SetRecord(!_record);
                    if (!_record)
                    {
                        PickActor(null);
                    }
                }
            }
            if (!Network.IsClient)
            {
                // Doubles or halves the scale (1 → 2 → 4, or 1 → 0.5). A paused world keeps scale
                // 0, and the new value takes effect at the next SetPlay(true).
                if (InputHandler.KeyClicked(KeyCode.KEY_KP_ADD))
                {
                    TimeScale = TimeScale * 2.0f;
                    if (World.TimeScale != 0)
                    {
                        World.TimeScale = TimeScale;
                    }
                }
                if (InputHandler.KeyClicked(KeyCode.KEY_KP_SUBTRACT))
                {
                    TimeScale = TimeScale / 2.0f;
                    if (World.TimeScale != 0)
                    {
                        World.TimeScale = TimeScale;
                    }
                }
            }
            if (Admin)
            if (InputHandler.KeyClicked(KeyCode.KEY_HOME) && !Network.IsClient)
            {
                CurrentTime = StartTime;
                SetActorsToTime(CurrentTime);
            }
            if (Admin)
                if (InputHandler.KeyClicked(KeyCode.KEY_END) && !Network.IsClient)
            {
                CurrentTime = TimeLineEnd;
                SetActorsToTime(CurrentTime);
            }

            // Middle-drag scrubs by MouseDelta.X / 50 seconds, so 100 units give 2 s, clamped to
            // 0..TimeLineEnd. Scrubbing pauses, locks the camera and repositions actors on every
            // frame of the drag.
            if (!Network.IsClient && InputHandler.KeyDown(KeyCode.MOUSE_BUTTON_MIDDLE) && !_record)
            {
                float deltaMouse = InputHandler.MouseDelta.X / 50;
                CurrentTime += deltaMouse;

                CurrentTime = Math.Min(CurrentTime, TimeLineEnd);
                CurrentTime = Math.Max(CurrentTime, 0);

                _dragTimeSlider = true;
                Camera.LockCamera = true;
                if (!Network.IsClient)
                {

                    SetPlay(false);
                    SetActorsToTime(CurrentTime);
                }
            }
            else if (_dragTimeSlider == true)
            {
                _dragTimeSlider = false;
                Camera.LockCamera = false;
                if (!Network.IsClient)
                {

                    SetActorsToTime(CurrentTime);
                }
            }
            if(Network.IsClient && !Admin)
            {
                return "ping: "+Network.MyPlayer.Ping+"\nEnter: select agent\nRight Shift: unselect agent\nF1 enable/disable gui";
            }
            else
            {
                return "Movie mode! " + Network.MyPlayer.Ping + "\n[lmb/rmb] select/unselect an actor, occupy him \n[ins] start/stop recording of your action[ENTER] pause or unpause action \n[Mid MB] drag time slider while paused \n[home/end] jump to beginning/end \n[period (.)] spawn new actor at your position \n[numpad plus/-] increase/decrease time scale \n";
            }
        }

        /// <summary>
        /// Network handler: "type" must be a valid index into _actorTemplates, and "position" gives
        /// the spawn transform.
        /// </summary>
        private void PlaceNewActor(Dictionary<string, object> args, Player sender, NetmsgConnection connection)
        {

            PlaceNewActor((Transform)args["position"],_actorTemplates[(int)args["type"]]);
        }




        /// <summary>
        /// Server-only spawn. The template's skeleton, items and custom anims are assigned to the
        /// new actor. The id is computed after the add, so the new actor's own initial Id also
        /// takes part in the maximum. For example, with ids 1, 2 and 5 and a new actor starting
        /// lower, it gets 6. Clients get null.
        /// </summary>
        private Actor PlaceNewActor(Transform pos, Actor selectedActorTemplate)
        {
            if (!Network.IsClient)
            {
                    Actor a = new Actor(pos);
                    if (selectedActorTemplate != null)
                    {
                        // create from a template
                        a.Skeleton = selectedActorTemplate.Skeleton;
                        a.SpawnItems = selectedActorTemplate.SpawnItems;
                        a.CustomAnims = selectedActorTemplate.CustomAnims;
                    }
                    ActorList.Add(a);
                    a.Id = ActorList.Max(x => x.Id) + 1;

                    a.Spawn(a.Id.ToString(), null);
                return a;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Stops recording and deselects first, so no later sample targets the removed actor. It
        /// then drops the actor from the list and removes its agent data and agent.
        /// </summary>
        private void RemoveActor(Actor actor)
        {
            if(actor == null)
            {
                return;
            }
            if(_record)
            {
                SetRecord(false);
            }
            if(_currentActor == actor)
            {
                PickActor(null);
            }
            ActorList.Remove(actor);
            actor.ThisAgent.Get<HumanAgentData>().Remove();


            actor.ThisAgent.Remove(false);
        }


        /// <summary>
        /// OccupyClosestActor makes the actor under the crosshair current. With pickTemplate, that
        /// actor becomes the copy source. Otherwise, the source's timetable replaces the target's,
        /// adjusted from the source's spawn placement to the target's. The target is then
        /// deselected again.
        /// </summary>
        private void CopyMovementToChar(bool pickTemplate = false)
        {

            OccupyClosestActor();
            if (_currentActor == null)
            {
                return;
            }

            // save original
            if (pickTemplate)
            {
                SelectedTemplateActor = _currentActor;
                Gui.Message("picked original "+_currentActor.ThisAgent.GetPlayerData<PlayerData>().Name);
            }
            else
            {
                if (SelectedTemplateActor != null)
                {
                    Gui.Message("picked TO CLONE TO "+_currentActor.ThisAgent.GetPlayerData<PlayerData>().Name);
                    // replay relative to the target's spawn position
                    Vector3 startTranslation = SelectedTemplateActor.SpawnPos.LocalPos(_currentActor.SpawnPos.Translation); 

                    _currentActor.Timetable.Clear();

                    Transform actorSpawn = _currentActor.SpawnPos;
                    for (int i = 0; i < SelectedTemplateActor.Timetable.Count; i++)
                    {
                        ActorData d = SelectedTemplateActor.Timetable[i];
                        d.Position = actorSpawn.ReplaceTranslation(d.Position).ParentPos(startTranslation);
                        _currentActor.Timetable.Add(d);
                    }
                    // Reset so the target's playback searches its new timetable from the first
                    // sample.
                    _currentActor.LastIndex = 0;
                    Gui.Message("copied!" + _currentActor.Timetable.Count);
                }


            }
            PickActor(null);
        }


        

        /// <summary>
        /// Jumps every actor to a time. Times below 1 s, or equal to StartTime, count as a restart:
        /// temporary props go, items reset and combat state returns to idle with full health. Only
        /// the server computes indices and positions, and clients only reset state.
        /// </summary>
        private void SetActorsToTime(float time)
        {
            // teleport back to starting position
            bool moveActorsToStart = time < 1 || time == StartTime;
            // reset everything if this is the very beginning
            if (moveActorsToStart && !Network.IsClient)
            {
                PropsHelper.RemoveTempProps();
            }

            foreach (Actor actor in ActorList)
            {
                if (actor.ThisAgent.Valid)
                {
                    if (!Network.IsClient)
                    {
                        int index; 
                        // Below 1 s the first sample is used directly. Otherwise FindTimeIndex
                        // decides, and -1 skips the actor entirely, including the restart reset.
                        if (time<1)
                        {
                            index = 0;
                        }
                        else
                        {
                            index = actor.FindTimeIndex(time);
                        }
                        if (index == -1)
                        {
                            continue;
                        }

                        actor.LastIndex = index;
                        if (moveActorsToStart)
                        {
                            actor.ResetItems();

                        }
                    }
                    if (moveActorsToStart)
                    {
                        actor.ThisAgent.MovementPhysics = true;
                        actor.ThisAgent.Get<HumanAgentData>().Unoccupy();
                        // Cancels channels 0 and 1 so no running action carries over past the
                        // jump.
                        actor.ThisAgent.CancelAction(0, 61, AgentActionNetworkMode.AllClients);
                        actor.ThisAgent.CancelAction(1, 61, AgentActionNetworkMode.AllClients);
                        actor.ThisAgent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction();
                        actor.ThisAgent.Get<HumanAgentData>().Health = 100;
                        actor.ThisAgent.UserTransform = Transform.Identity;
                        if (time < 1)
                        {
                            // Arms the warm-up rewind in MovieInput, so the first second plays
                            // again from 0.
                            WarmUp = true;
                        }
                    }
                    if (!Network.IsClient)
                    {
                        actor.ThisAgent.Position = actor.InterpolateActor(time, true, 0);
                    }
                    // Cleared for every actor on both sides, so no held input keeps steering after
                    // the jump.
                    actor.ThisAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                }
            }

            CurrentTime = time;

            SetTimeLinePointer(time);
        }

        /// <summary>
        /// Scores every other live, valid agent by how far it is off the camera's view axis, as in
        /// the Ctrl+digit scoring. It picks the lowest score. Nothing happens when no agent
        /// qualifies.
        /// </summary>
        private void OccupyClosestActor()
        {

            Dictionary<Agent, float> angles = new Dictionary<Agent, float>();
            Transform cam = Camera.ViewerPosition;
            Vector3 camDir = Camera.ViewerPosition.Forward;
            foreach (Agent a in World.Agents)
            {
                if (a != Network.MyPlayer.Agent && !a.IsDead && a.Valid)
                {
                    float result = MathHelper.SafeAcos(camDir.Dot((Camera.ViewerPosition.Translation - a.Position.Translation).Normalize()));
                    angles.Add(a, Math.Abs((float)Mathf.Degrees(result)-180));
                }
            }

            if (angles.Count > 0)
            {
                Agent nearest = angles.OrderBy(kvp => kvp.Value).First().Key;
                PickActor(nearest);
            }
        }

        /// <summary>
        /// Ignored while the template ring is open. Camera distance and offset are reset first. On
        /// a client only a message is shown. On the server, null releases and clears the current
        /// actor and stops recording, while an actor's agent is placed under the local player's
        /// control.
        /// </summary>
        private void PickActor(Agent agent)
        {
            if (PickTemplateList != null)
            {
                return;
            }
            Camera.MCameraDistance = ManualConfig.MyConfig.CameraDistance;
            Camera.PositionOffset = new Vector3(0.35f, 0.35f, 1.35f);
            
            if (Network.IsClient)
            {
                Gui.Message("selecting agent " + agent?.Id);
            }
            else
            {
                if (agent == null)
                {
                    if(_currentActor != null)
                    {
                        if(_currentActor.ThisAgent.Valid)
                        {
                            _currentActor.ThisAgent.Player = null;
                        }
                    }
                    _currentActor = null;
                    CurrentActorDebug = null;
                    SetRecord(false);
                }
                else
                {
                    Actor target = ActorList.Where(x => x.ThisAgent == agent).FirstOrDefault();
                    // Agents that belong to no actor cannot be selected.
                    if (target == null)
                    {
                        return;
                    }
                    _currentActor = target;
                    CurrentActorDebug = target;
                    target.ThisAgent.Player = Network.MyPlayer;
                }
            }
        }




        /// <summary>
        /// With localOnly true the change always applies, and with false it applies only when not a
        /// client. Pausing sets World.TimeScale to 0, and playing restores it to TimeScale.
        /// </summary>
        private void SetPlay(bool newPlay, bool localOnly = true)
        {
            if(localOnly || !Network.IsClient )
            {
                if (newPlay)
                {
                    _play = true;
                    World.TimeScale = TimeScale;
                }
                else
                {
                    _play = false;
                    World.TimeScale = 0;
                }
            }
        }

        /// <summary>
        /// A dedicated server only stores the flag. Elsewhere, recording turns on only when a
        /// current actor exists, so a true request without one ends in the off branch. The timer
        /// colour, player control and helper arrows follow the state.
        /// </summary>
        private void SetRecord(bool newRecord)
        {
            if(Game.IsDedicatedServer)
            {
                if(_record != newRecord)
                {
                    Gui.Message("setting record to "+newRecord);
                }
                _record = newRecord;
                return;
            }
            if (newRecord && _currentActor != null)
            {
                _timer.BackgroundColor = (uint)238 * 256 * 256 * 256 + 255 * 256 * 256;
                _timer.UpdateWidget();
                _record = true;
                PlayerControl.EnableControl = true;
            }
            else
            {
                _timer.BackgroundColor = (uint)238 * 256 * 256 * 256 + 255 * 256;
                _timer.UpdateWidget();
                _record = false;
                PlayerControl.EnableControl = false;
                PropsHelper.RemoveArrow("redo_helper_height");
                PropsHelper.RemoveArrow("redo_helper");
            }
        }

        /// <summary>
        /// Spawns every listed actor with null arguments.
        /// </summary>
        private void SpawnActors()
        {
            foreach (Actor a in ActorList)
            {
                a.Spawn(null, null);
            }
        }






        /// <summary>
        /// Server: show false hides the ring. Otherwise the ring is spawned at "position" without a
        /// local frame handler. Client: each show message adds one template by index, and a hide
        /// message removes all of them and unhooks the frame handler.
        /// </summary>
        private void ReceiveShowActorRing(Dictionary<string, object> args, Player sender, NetmsgConnection connection)
        {
            bool show = (bool)args["show"];
            String msg = (string)args["msg"];

            if (!Network.IsClient)
            {
                if (!show)
                {
                    HideSelectionProps();
                    return;
                }

                Transform target = (Transform)args["position"];
                ShowSelectionActors(target, true);
                // For each template, the agent is detached, AgentId and Id are set to the values
                // the client reads from "msg", and the original values are then put back.
                foreach (Actor a in PickTemplateList)
                {
                    Agent tmpAgent = a.ThisAgent;
                    a.ThisAgent = null;
                    a.AgentId = tmpAgent.Id;
                    int tmpId = a.Id;
                    a.Id = _actorTemplates.IndexOf(a);
                    a.ThisAgent = tmpAgent;
                    a.AgentId = -1;
                    a.Id = tmpId;
                }
            }


            else
            {
                // The first show message creates the list and hooks ActorSelectionFrame. Later
                // ones only append.
                if (show)
                {
                    if (PickTemplateList == null)
                    {
                        // setup
                        PickTemplateList = new List<Actor>();
                        BattleEvent.BattleFrameStarted(ActorSelectionFrame);
                    }
                    Actor actorRead = JsonConvert.DeserializeObject<Actor>(msg);
                    // The message's Id indexes the client's own template list, so both sides must
                    // have loaded the same templates in the same order. AgentId is resolved to the
                    // local agent.
                    Actor actor = _actorTemplates[actorRead.Id];
                    actor.ThisAgent = World.GetAgentById(actorRead.AgentId);
                    if (actor.ThisAgent != null)
                    {
                        // hack
                        actor.ThisAgent.GetPlayerData<PlayerData>().Name = "actor";
                    }
                    PickTemplateList.Add(actor);
                }
                else
                {
                    if (PickTemplateList == null)
                    {
                        // already hovered
                        return;
                    }

                    // remove 
                    foreach (Actor a in PickTemplateList)
                    {
                        a.Remove();
                    }

                    PickTemplateList = null;
                    BattleEvent.BattleFrameStarted(ActorSelectionFrame, false);
                }
            }
        }

        /// <summary>
        /// Clears any existing ring first, then returns on clients. PickTemplateList is non-null
        /// from here on, even when no templates exist.
        /// </summary>
        private void ShowSelectionActors(Transform cam, bool remote = false)
        {
            if (PickTemplateList != null)
            {
                HideSelectionProps();
            }
            if (Network.IsClient)
            {
                return;
            }
            Transform playerPos = new Transform(cam.Translation);
            PickTemplateList = new List<Actor>();
            
            if (_actorTemplates == null)
            {
                Gui.Message("no actors found", ColorRgba.Red);
                return;
            }
            foreach (Actor template in _actorTemplates)
            {
                int index = _actorTemplates.IndexOf(template);
                // Ring radius grows with the template count, and templates are spaced evenly by
                // angle. For example, 4 templates give radius 14 at 0°, 90°, 180° and 270°. Each
                // one faces the centre with movement physics off.
                float radius = 6+_actorTemplates.Count * 2;
                float circlePos = (float)index / _actorTemplates.Count * 360.0f;

                Transform newT = playerPos.Translate(
                    new Vector3(Vector2.FromPolar(Mathf.Radians(circlePos), radius), 0)
                );
                newT = newT.LookAt(playerPos.Translation);

                var display = template.Spawn(null, newT, false);
                display.MovementPhysics = false;
                PickTemplateList.Add(template);
            }

            // A remote ring gets no local frame handler, so only the requesting client handles the
            // pick.
            if (!remote)
            {
                BattleEvent.BattleFrameStarted(ActorSelectionFrame);
            }
        }

        /// <summary>
        /// Runs each frame while the ring is shown. Ring agents are scored by view angle, as in
        /// OccupyClosestActor. An invalid or duplicate agent aborts the frame before any key
        /// handling.
        /// </summary>
        private void ActorSelectionFrame(float time)
        {
            if (PickTemplateList == null)
            {
                return;
            }

            Agent currentSelection = null;
            Vector3 camDir = Camera.ViewerPosition.Forward;

            Dictionary<Agent, float> angles = new Dictionary<Agent, float>();
            foreach (Actor a in PickTemplateList)
            {
                if (!a.ThisAgent.Valid || angles.ContainsKey(a.ThisAgent))
                {
                    return;
                }


                float result = MathHelper.SafeAcos(camDir.Dot((Camera.ViewerPosition.Translation - a.ThisAgent.Position.Translation).Normalize()));

                angles.Add(a.ThisAgent, Math.Abs((float)Mathf.Degrees(result)-180));
            }


            if (angles.Count > 0)
            {
                currentSelection = angles.OrderBy(kvp => kvp.Value).First().Key;
                if (currentSelection.Valid)
                {

                    Transform stickyLoc = currentSelection.Position;
                    stickyLoc = stickyLoc.TranslateZ(10);
                    stickyLoc = stickyLoc.LookAt(currentSelection.Position.Translation);
                    stickyLoc = stickyLoc.Translate(currentSelection.Position.Forward * 3f);
                }
            }

            // remove selector box?
            if (InputHandler.KeyRaised(KeyCode.KEY_TAB))
            {
                HideSelectionProps();
            }
            else
            if (!Camera.AdvancedCameraControls && PickTemplateList != null && InputHandler.KeyClicked(KeyCode.MOUSE_BUTTON_LEFT))
            {
                // Left click keeps the template whose agent scores closest to the crosshair. The
                // period key uses it for the next new actor. The ring closes either way.
                Actor templateActor = _actorTemplates.Where(x => x.ThisAgent == currentSelection).FirstOrDefault();
                Gui.Message(templateActor);

                if (templateActor != null)
                {
                    _selectedActorTemplate = templateActor;
                    Gui.Message("selected actorTemplate " + _selectedActorTemplate.Skeleton);
                }
                HideSelectionProps();
            }            
        }

        /// <summary>
        /// Removes the ring's spawned agents, clears the list and unhooks the frame handler. It
        /// does nothing when no ring is shown.
        /// </summary>
        public void HideSelectionProps()
        {
            if (PickTemplateList == null)
            {
                return;
            }
            foreach (Actor a in PickTemplateList)
            {
                a.Remove();
            }
            PickTemplateList = null;
            BattleEvent.BattleFrameStarted(ActorSelectionFrame, false);
        }

        public void End()
        {

        }

        // game save methods!
        internal void SaveMovie(string newTake = null)
        {
            string playerName = Game.IsDedicatedServer ? "server" : Network.MyPlayer.Name;
            if (newTake != null)
            {
                Regex r = new Regex("^[a-zA-Z0-9_-]+$");
                if(!r.IsMatch(newTake))
                {
                    Gui.Message("ERROR: invalid chars in take name " + newTake, ColorRgba.Red);
                    return;
                }
                SetTake(newTake);
            }
            Gui.Message("Saving Movie, Take: " + Take);
            string takePath = ManualConfig.MyConfig.ParentPath + "/MovieMode/" + SuperKludge.MapName + "/" + playerName + "/take_" + ((Take != null) ? Take : Take) + "/";
            if (!Directory.Exists(takePath))
            {
                Directory.CreateDirectory(takePath);
            }
            // config for save
            ManualConfig.SaveConfig(takePath + "config.cfg");

            // Scans ids from 0 up to the highest id plus 1000 and deletes files for ids with no
            // actor, so an older, larger save of this take does not leave extra actors behind. For
            // example, ids 0..3 are scanned up to 1003.
            for (int cKey = 0; cKey <= (ActorList.Count > 0 ? ActorList.Max(x => x.Id) : 0) + 1000; cKey++)
            {
                Actor actor = ActorList.FirstOrDefault(x => x.Id == cKey);

                if (actor == null)
                {
                    if (File.Exists(takePath + "actor_data_" + cKey + ".txt"))
                    {
                        File.Delete(takePath + "actor_data_" + cKey + ".txt");
                    }
                    if (File.Exists(takePath + "actor_timetable_" + cKey + ".txt"))
                    {
                        File.Delete(takePath + "actor_timetable_" + cKey + ".txt");
                    }
                    continue;
                }



                // hide big object
                Agent tmpAgent = actor.ThisAgent;
                List<ActorData> timetable = actor.Timetable;

                // Agent and timetable are detached so the settings JSON leaves them out, and both
                // are restored after writing. AttachedTo is cleared and stays cleared.
                actor.ThisAgent = null;
                actor.Timetable = null;

                actor.AttachedTo = null;

                // Timestamps must ascend. A decrease is only reported, and the timetable is still
                // saved.
                float lastTimestamp = -1;
                foreach (ActorData act in timetable)
                {
                    if (act.Timestamp < lastTimestamp)
                    {
                        Gui.Message("ERROR: smaller than the previous entry!");
                    }
                    lastTimestamp = act.Timestamp;
                }

                File.WriteAllText(takePath + "actor_data_" + actor.Id + ".txt", JsonConvert.SerializeObject(actor, Formatting.Indented));
                File.WriteAllText(takePath + "actor_timetable_" + actor.Id + ".txt", JsonConvert.SerializeObject(timetable));

                

                actor.ThisAgent = tmpAgent;
                actor.Timetable = timetable;
            }
        }

        /// <summary>
        /// Loads a take. loadFromUser null means the local player's folder, "" means no user
        /// folder, and any other name must be one plain path segment. If the path under ParentPath
        /// is missing but a relative "MovieMode/..." one exists, that one is used. A non-merge load
        /// replaces the templates and canvas, while merge appends actors to the current ones.
        /// </summary>
        internal void LoadMovie(string newTake = null, string loadFromUser = null, bool merge = false)
        {
            string playerName = Game.IsDedicatedServer ? "server" : Network.MyPlayer.Name;
            if (newTake != null)
            {
                Regex r = new Regex("^[a-zA-Z0-9_-]+$");
                if (!r.IsMatch(newTake))
                {
                    Engine.Log(LogType.NORMAL, "ERROR: invalid chars in take name " + newTake, ColorRgba.Red);
                    return;
                }
                SetTake(newTake);
            }
            String user = "";
            if(loadFromUser == null)
            {
                user = "/"+playerName;
            }else if(loadFromUser != "")
            {
                if (!IsPathSegment(loadFromUser))
                {
                    Engine.Log(LogType.NORMAL, "ERROR: invalid chars in user name " + loadFromUser, ColorRgba.Red);
                    return;
                }
                user = "/"+loadFromUser;
            }
            string takePath = ManualConfig.MyConfig.ParentPath + "/MovieMode/" + SuperKludge.MapName + user + "/take_" + Take + "/";

            if (!Directory.Exists(takePath) && Directory.Exists("MovieMode/" + SuperKludge.MapName + user + "/take_" + Take + "/"))
            {
                takePath = "MovieMode/" + SuperKludge.MapName + user + "/take_" + Take + "/";
            }

            Engine.Log(LogType.NORMAL, "Loading Movie, Take: " + Take + ((loadFromUser != null) ? " from user " + loadFromUser : "") + ", path " + takePath);

            if (!merge)
            {
                // Templates come from the take's actors.txt, then from the shared
                // MovieMode/actors.txt, and are otherwise left null. Every SpawnItems entry is
                // checked against the known item parts.
                if (File.Exists(takePath + "actors.txt"))
                {
                    _actorTemplates = JsonConvert.DeserializeObject<List<Actor>>(File.ReadAllText(takePath + "actors.txt"));
                }
                else if (File.Exists(ManualConfig.MyConfig.ParentPath + "/MovieMode/actors.txt"))
                {
                    _actorTemplates = JsonConvert.DeserializeObject<List<Actor>>(File.ReadAllText(ManualConfig.MyConfig.ParentPath + "/MovieMode/actors.txt"));
                }
                else
                {
                    _actorTemplates = null;
                }
                // check items
                if (_actorTemplates != null)
                {
                    foreach (Actor act in _actorTemplates)
                    {
                        foreach (string str in act.SpawnItems)
                        {
                            if (!Items.ItemPartsByMachineName.ContainsKey(str))
                            {

                                Gui.Message("ERROR: item not found: " + str, ColorRgba.Red);
                            }
                        }
                    }
                }
            }

            if (!Directory.Exists(takePath))
            {
                Gui.Message("WARNING: path " + takePath + " does not exist", ColorRgba.Red);
                Gui.Message("Canvas is empty", ColorRgba.Red);
                return;
            }

            if (!merge)
            {
                ManualConfig.LoadConfig(takePath + "config.cfg", true);
                BelroTo.Game.SetAmbientValues(true);
                // ResetCanvas empties ActorList before the files are read. A client stops here and
                // receives actors from the server instead.
                ResetCanvas();

                if (Network.IsClient)
                {
                    return;
                }
            }

                    var actor_datas = Directory.GetFiles(takePath).Where(x => Regex.Match(x, "actor_data_").Success);
                    Profile.Message(actor_datas.Count() + " actor Data");

                    // The timeline is at least 90 + 10 seconds. A merge keeps a longer existing
                    // one.
                    float end = 90;
                    Profile.Message(takePath + " path");
                    if(merge && TimeLineEnd>end)
                    {
                        end = TimeLineEnd;
                    }

                    int maxId = 0;
                if (merge && ActorList.Count > 0)
                {
                    // Merged ids are shifted past the current ones. For example, an existing max
                    // of 7 gives an offset of 107, so file id 3 becomes 110.
                    maxId = ActorList.Max(x => x.Id)+100;
                }
                foreach (String file in actor_datas)
                    {
                        // Takes the last digit run in the path, for example 17 from
                        // ".../take_2/actor_data_17.txt".
                        int id = int.Parse(Regex.Match(file, "\\d+", RegexOptions.RightToLeft).Value);
                        Gui.Message(id);
                        Gui.Message(id);



                    if (!File.Exists(takePath + "actor_data_" + id + ".txt"))
                        {
                            throw new Exception("movie DATA file not found: " + id);
                        }
                    Actor actor = JsonConvert.DeserializeObject<Actor>(File.ReadAllText(takePath + "actor_data_" + id + ".txt"));



                    if (File.Exists(takePath + "actor_timetable_" + id + ".txt"))
                     {
                        actor.Timetable = JsonConvert.DeserializeObject<List<ActorData>>(File.ReadAllText(takePath + "actor_timetable_" + id + ".txt"));
                        if (actor.Timetable.Count > 0)
                        {
                            end = Math.Max(actor.Timetable.Max(x => x.Timestamp), end);
                        }

                    }
                        else
                        {
                        // An actor without a timetable file gets one sample at time 0 at its spawn
                        // position, so interpolation always has data.
                        actor.Timetable = new List<ActorData>();
                        actor.Timetable.Add(new ActorData(0, actor.SpawnPos.Translation, actor.SpawnPos.Forward, AgentControlFlags.None, CombatAction.Null, -1, null));
                        }


                    actor.Id = id + maxId;
                    actor.LastIndex = 0;
                    ActorList.Add(actor);


                    actor.Spawn(actor.Id.ToString(), null);
                }


                // For example, a last sample at 123.4 gives TimeLineEnd 133.
                end += 10;
                TimeLineEnd = (float)Math.Round(end);

                // The movie starts frozen. StartTime marks the load moment in world time for
                // Autoplay, and Autoplay is hooked to start playback.
                World.TimeScale = 0;
                StartTime = (float)World.Time;
                _stratframes = 0;
                SetPlay(false, false);
                ((Development)BelroTo.Game).ToggleShowHelp(false);
                BattleEvent.BattleFrameStarted(Autoplay);
                // set nice cam first
                if (SuperKludge.MapName == "ks")
                {
                    BelroTo.Game.LogicCamera.SetCameraPos(new Transform(new Vector3(713, 329, 31)), -30, 0);
                }
        }

        /// <summary>
        /// Ignores its first 99 calls, then starts play on a horizontal mouse move of more than 3
        /// while paused. From 10 s of world time after StartTime it sets the time scale each call,
        /// 8 on "ks_stronghold" after 30 s. It ends the game after 1000 s on "ks_stronghold" and
        /// after 100 s on "ks".
        /// </summary>
        private void Autoplay(float time)
        {
            _stratframes++;
            if (_stratframes < 100)
            {
                return;
            }
            if (!_play && Math.Abs(Input.MouseDelta.X) > 3)
            {
                SetPlay(true, false);                
            }

                ((Development)BelroTo.Game).ToggleShowHelp(false);
            // movieee
            if (World.Time - StartTime > 10)
            {
                // Set on every call. While _play is false, MovieInput's start pass puts it back to
                // 0.
                World.TimeScale = 1;
                if (SuperKludge.MapName == "ks_stronghold" && World.Time - StartTime > 30)
                {
                    World.TimeScale = 8;
                }
                else if(SuperKludge.MapName == "ks_stronghold" && World.Time - StartTime > 30)
                {
                    World.TimeScale = 4;
                }




                if (SuperKludge.MapName == "ks_stronghold" && World.Time - StartTime > 1000)
                {
                    BelroTo.End(false);
                }
                if (SuperKludge.MapName == "ks" && World.Time - StartTime > 100)
                {
                    BelroTo.End(false);
                }
            }

        }


        /// <summary>
        /// Rejects invalid file-name characters, both slash kinds, "." and "..". The user name
        /// therefore stays a single folder under the map directory. An empty string passes here,
        /// but LoadMovie handles "" before calling it.
        /// </summary>
        private static bool IsPathSegment(string name)
        {
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOf('/') < 0 && name.IndexOf('\\') < 0
                && name != "." && name != "..";
        }

        /// <summary>
        /// Only changes and announces the take when it differs from the current one.
        /// </summary>
        private void SetTake(string take)
        {
            if (take != Take)
            {
                Take = take;
                Gui.Message("setting take to: '" + take + "'", ColorRgba.Green);
            }
        }

        /// <summary>
        /// With a name, plays that action on channel 0 of the current actor's agent. Without one,
        /// it shows the action now running on channel 0. It does nothing without a current actor.
        /// </summary>
        internal void PlayAction(string p = null)
        {
            if (_currentActor  != null)
            {
                if(p!= null)
                {
                    SuperKludge.PlayAgentAction(_currentActor.ThisAgent, 0, p);
                }
                else
                Gui.Message(_currentActor.ThisAgent.GetAction(0));
            }
        }

        /// <summary>
        /// Clamps speed to 0..100 and slides the bar to y = speed - 100, so 25 gives -75 and 100
        /// gives 0. The label shows the speed times 10 truncated, so 2.57 shows "25".
        /// </summary>
        private void SetCameraSpeed(float speed)
        {
            float maxSpeed = 100;
            speed = Math.Max(0, speed);
            speed = Math.Min(maxSpeed, speed);
            Camera.AdvancedCameraSpeed = speed;
            _cameraSpeedGui.WidgetPosition = new Vector2(99, -100f + speed / 100f * 100f);
            _cameraSpeedGuiText.Content = ((int)(speed * 10)).ToString();
            _cameraSpeedGuiText.UpdateWidget();
            _cameraSpeedGui.UpdateWidget();
        }

        /// <summary>
        /// Respawns the HumanAgentData of the local player's agent, if the player has one.
        /// </summary>
        internal void SetAgentItem(string itemString)
        {
            if (Network.MyPlayer.Agent != null)
            {
                Network.MyPlayer.Agent.Get<HumanAgentData>().Spawn();
            }
        }

        /// <summary>
        /// Only updates StartTime, and only when setStart is true.
        /// </summary>
        internal void SetServerTime(float setTime, bool setStart = false)
        {
            if (setStart)
            {
                StartTime = setTime;
            }
        }
    }

   

}
