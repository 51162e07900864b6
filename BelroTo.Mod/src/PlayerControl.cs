/*
 * Turns the local player's keyboard and mouse input into agent control flags once per game frame.
 * Update1 rebuilds InputFlags from zero each frame, applies the walk, auto-run and sprint toggles,
 * lets weapon-specific combat change the flags, then writes them to the network player and to the
 * agent's HumanAgentData. Mouse movement for each frame is kept in a bounded history that
 * GetAngleForLastFrames weights to measure how strong a swing is. Most of the state is static, so
 * the fields are shared with other code, such as the ladder restriction that sets LookAt.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using static BelroTo.Sdk.Internals.Network.Network;
namespace BelroTo.Mod {
    public class PlayerControl {
        /// <summary>
        /// The length of the PrevAngles history, read once from the config.
        /// </summary>
        public static readonly int AngleFramesToRemember = ManualConfig.MyConfig.AngleDetectionFrames;

        public static bool StanceLocked = false;
        public static bool AutoRunning = false;
        public static bool AutoSprinting = false;
        public static bool Walking = false;
        public static float MouseSensitivityX = 1;
        public static float MouseSensitivityY = 1;
        public static bool InvertMouseX = false;
        public static bool InvertMouseY = false;

        public static bool EnableControl = true;
        public static bool SupressCharacterInputs = false;
        public static bool EnableAttacks = true;
        public static bool EnableJumps = true;

        public static Agent SingleplayerAgent;

        public PlayerControl () {
            Walking = false;
            AutoRunning = false;
            AutoSprinting = false;

            // Update1 is only hooked up on a client that has a real local player. Otherwise the
            // flags are never updated.
            if(!Game.IsDedicatedServer && !BelroTo.FakePlayer) {
                BattleEvent.GameFrameStarted ( new FrameEventHandler( Update1 ), true );
            }
        }

        /// <summary>
        /// In singleplayer this returns the agent assigned to SingleplayerAgent. Otherwise it
        /// returns the network player's agent.
        /// </summary>
        public static Agent MyAgent {
            get {
                if(NetworkHelper.IsSingleplayer ()) {
                    return SingleplayerAgent;
                }

                return MyPlayer.Agent;
            }
        }

        public static void ResetMovement()
        {
            Walking = false;
            AutoRunning = false;
        }

        /// <summary>
        /// For example, 180 becomes π.
        /// </summary>
        public static float ConvertToRadians(float angle) {
            return (float)(Math.PI / 180) * angle;
        }

        /// <summary>
        /// A value below min returns min and a value above max returns max. Any other value is
        /// returned as it is.
        /// </summary>
        public static T Clamp<T> ( T val, T min, T max) where T : IComparable<T> {
            if((val.CompareTo ( min ) < 0 )) return min;
            else if((val.CompareTo ( max ) > 0 )) return max;
            else return val;
        }

        /// <summary>
        /// Maps a value linearly from one range to another. For example, Rescale(5, 0, 10, 0, 100)
        /// gives 50.
        /// </summary>
        public static float Rescale(float value, float minBefore, float maxBefore, float minAfter, float maxAfter) {
            return (value - minBefore) * (maxAfter - minAfter) / (maxBefore - minBefore) + minAfter;
        }

        void Update1 ( float frameTime ) {
            Sdk.Internals.Network.Player myPlayer = MyPlayer;
            Agent myAgent = MyAgent;
            // The flags start from None on every frame, so nothing carries over unless the toggle
            // state adds it again.
            InputFlags = AgentControlFlags.None;
            if(myAgent == null || !myAgent.IsAlive) {
                return;
            }
            // While control is disabled, only the walk or auto-run state is replayed as forward
            // movement. Attacks and mouse input are skipped.
            if(!EnableControl || SupressCharacterInputs) {
                if(Walking) {
                    InputFlags |= AgentControlFlags.Walk;
                    InputFlags |= AgentControlFlags.MoveForward;
                }
                else if(AutoRunning) {
                    if(AutoSprinting) {
                        InputFlags |= AgentControlFlags.Sprint;
                        InputFlags |= AgentControlFlags.MoveForward;
                    }
                    else {
                        InputFlags |= AgentControlFlags.MoveForward;
                    }
                }
                if(myPlayer != null) {
                    myPlayer.ControlFlags = (ulong)InputFlags;
                }
                myAgent.Get<HumanAgentData> ().ControlFlags = InputFlags;
                return;
            }

            // When both opposite keys are held, they cancel out and neither flag is set.
            if( MappedInputHandler.KeyDown( MappedInputKey.Move_Forward ) && ! MappedInputHandler.KeyDown( MappedInputKey.Move_Back ) ) {
                InputFlags |= AgentControlFlags.MoveForward;
            }
            if( MappedInputHandler.KeyDown( MappedInputKey.Move_Back ) && ! MappedInputHandler.KeyDown( MappedInputKey.Move_Forward ) ) {
                InputFlags |= AgentControlFlags.MoveBackward;
            }
            if( MappedInputHandler.KeyDown( MappedInputKey.Move_Left ) && ! MappedInputHandler.KeyDown( MappedInputKey.Move_Right ) ) {
                InputFlags |= AgentControlFlags.MoveLeft;
            }
            if( MappedInputHandler.KeyDown( MappedInputKey.Move_Right ) && ! MappedInputHandler.KeyDown( MappedInputKey.Move_Left ) ) {
                InputFlags |= AgentControlFlags.MoveRight;
            }

            if( MappedInputHandler.KeyDown( MappedInputKey.Jump ) && EnableJumps ) {
                InputFlags |= AgentControlFlags.Jump;
            }

            // Walking turns off when any action key or the walk key is clicked. Starting to walk
            // turns auto-run off.
            if(Walking) {
                if(MappedInputHandler.AnyActionKeyClicked ()
                    || MappedInputHandler.KeyClicked ( MappedInputKey.Walk )) {
                    Walking = false;
                }
            }
            else if( MappedInputHandler.KeyClicked( MappedInputKey.Walk ) ) {
                Walking = !Walking;

                if(Walking) {
                    AutoRunning = false;
                }
            }

            // Auto-run adds MoveForward until an action key or the auto-run key is clicked.
            // Starting auto-run turns walking off.
            if(AutoRunning) {
                if(MappedInputHandler.AnyActionKeyClicked ()
                || MappedInputHandler.KeyClicked ( MappedInputKey.Auto_Run ) ) {
                    AutoRunning = false;
                }
                else {
                    InputFlags |= AgentControlFlags.MoveForward;
                }
            }
            else if( MappedInputHandler.KeyClicked( MappedInputKey.Auto_Run ) ) {
                AutoRunning = true;
                Walking = false;
            }

            if(Walking) {
                InputFlags |= AgentControlFlags.Walk;
            }
            else if( ManualConfig.MyConfig.SprintToggle ) {
                if(AutoSprinting) {
                    if((!MappedInputHandler.KeyDown ( MappedInputKey.Move_Forward ) && !AutoRunning)
                        || MappedInputHandler.KeyClicked ( MappedInputKey.Sprint )) {
                        AutoSprinting = false;
                    }
                    else {
                        InputFlags |= AgentControlFlags.Sprint;
                    }
                }
                else if( MappedInputHandler.KeyClicked( MappedInputKey.Sprint ) ) {
                    AutoSprinting = true;
                }
            }
            else if( MappedInputHandler.KeyDown( MappedInputKey.Sprint ) ) {
                InputFlags |= AgentControlFlags.Sprint;
            }

            if(!EnableAttacks) {
                if(myPlayer != null) {
                    myPlayer.ControlFlags = (ulong)InputFlags;
                }
                myAgent.Get<HumanAgentData> ().ControlFlags = InputFlags;
                return;
            }
            // Weapon-specific combat can rewrite the flags before they are sent.
            if(myAgent.Get<HumanAgentData> ().Combat.SpecificCombat != null)
            {
                InputFlags = myAgent.Get<HumanAgentData>().Combat.SpecificCombat.UpdateWeaponSpecificInput(InputFlags);
            }

            // Dodge reads the raw Space key rather than a mapped key.
            UpdateInput ( MappedInputHandler.KeyDown ( MappedInputKey.Primary_Action ), MappedInputHandler.KeyDown ( MappedInputKey.Secondary_Action ), InputHandler.KeyDown(KeyCode.Space));
            Kick = MappedInputHandler.KeyDown ( MappedInputKey.Kick );
            Bash = MappedInputHandler.KeyDown ( MappedInputKey.Bash );
            if(myPlayer != null) {
                myPlayer.ControlFlags = (ulong)InputFlags;
            }
            myAgent.Get<HumanAgentData> ().ControlFlags = InputFlags;
            // Only the newest AngleFramesToRemember mouse deltas are kept. The oldest entry is
            // dropped before a new one is added.
            if( PrevAngles.Count == AngleFramesToRemember ) {
                PrevAngles.RemoveAt ( 0 );
            }
            PrevAngles.Add ( GameMouseMovement );
            // Combat input runs last, so it sees this frame's flags, buttons and mouse history.
            myAgent.Get<HumanAgentData> ().Combat.ClientInput ( frameTime );
        }

        void UpdateInput ( bool attack, bool defend, bool dodge ) {
            GameMouseMovement = GetMouseMovement ();
            Angle = MathHelper.GetAngle(GameMouseMovement);
            Attack = attack;
            Defend = defend;
            Dodge = dodge;
        }

        Vector2 GetMouseMovement () {
            // Horizontal mouse delta becomes the vector's X and vertical delta becomes its Y, each
            // scaled by its own sensitivity.
            float y = InputHandler.MouseDelta.X * MouseSensitivityX;
            float x = InputHandler.MouseDelta.Y * MouseSensitivityY;

            return new Vector2( y, x );
            }

        /// <summary>
        /// Sums up to the given number of latest deltas, newest first. Each delta adds its length
        /// divided by the square of its age. For example, lengths 4 and 2 give a strength of 4/1 +
        /// 2/4 = 4.5. If the history holds fewer entries, only those are used.
        /// </summary>
        public static Vector2 GetAngleForLastFrames ( int frames, out float strength ) {
            strength = 0;
            Vector2 results = Vector2.Zero;
            for( int i = 0, j = PrevAngles.Count - 1; j >= 0 && i < frames; j-- ) {
                i++;
                results += PrevAngles[j];
                strength += PrevAngles[j].Length () / ( i * i );
            }

            return results;
            }

        public static bool Attack;
        public static bool Defend;
        public static float Angle;
        public static bool Dodge;
        public static bool Kick;
        public static bool Bash;

        public static Vector2 GameMouseMovement;
        /// <summary>
        /// Ordered oldest to newest, filled by Update1.
        /// </summary>
        static List<Vector2> PrevAngles = new List<Vector2> ();
        public static Vector3 LookAt;
        public static AgentControlFlags InputFlags;
    }
}
