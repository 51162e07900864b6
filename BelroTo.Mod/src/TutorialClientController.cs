/*
 * Drives the client side of a tutorial. The constructor builds the selection menu, the dialogue
 * and objective popups, the XP panel and a hint label, and hooks per-frame handlers.
 * ResetTutorialState returns to the Menu state with the origin camera attached.
 * StartTutorialStream then creates one stream and calls its NextEvent, and the stream advances
 * through ShowDialogue and ShowObjective, which switch CurrentState and toggle player control,
 * camera lock, mouse and jumps. In PopupMessage a SPACE press advances the stream, and in
 * Objective IncrementHintCounter advances it once the counted actions reach the target.
 */
using System;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Gui;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class TutorialClientController
    {
        /// <summary>
        /// Kept in the same order as TutorialStreamType; the constructor labels menu buttons 0 to 2
        /// with these entries by index.
        /// </summary>
        public static string[] TutorialNames =
        {
            "Two Handed",
            "Ranged",
            "One Handed and Shield",
        };

        /// <summary>
        /// Null while in the menu; StartTutorialStream refuses to start another stream while it is
        /// set, and ResetTutorialState clears it.
        /// </summary>
        public TutorialStream CurrentStream;
        public TutorialClientState CurrentState = TutorialClientState.Menu;
        TutorialDialoguePopup _dialoguePopup;
        ObjectivePopup _objectivePopup;
        TutorialSelectionMenu _selectionMenu;
        /// <summary>
        /// Progress and target for the current objective, set by ShowObjective and advanced by
        /// IncrementHintCounter.
        /// </summary>
        int actionsCount;
        int actionsToCompleteCount;
        XpPanel _xpPanel;
        Label _showMenuLabel;

        public enum TutorialClientState
        {
            Menu, //player moves toward the look at target with a camera player. Player can choose another tutorial from this state
            PopupMessage, //player cannnot take control and just watches what happens after they accepted a tutorial
            Objective //current hint of the tutorial, waiting for some condition to trigger it's end
        }

        public enum TutorialStreamType
        {
            TwoHanded_Basic,
            Ranged_Basic,
            OneHandedShield_Basic
        }

        public TutorialClientController()
        {
            // Update and CheckInput are both registered for each battle frame, and Update also
            // calls CheckInput, so the time gap check in CheckInput is what keeps one SPACE click
            // from advancing twice.
            BattleEvent.BattleFrameStarted(Update);
            _objectivePopup = new ObjectivePopup();
            _objectivePopup.Hide();
            _dialoguePopup = new TutorialDialoguePopup { Anchor = AnchorStyle.Right, Visible = false };
            _selectionMenu = new TutorialSelectionMenu();
            // The loop bound of 3 matches the length of TutorialNames.
            for (int i = 0; i < 3; i++)
            {
                _selectionMenu.SetButton(i, TutorialNames[i]);
            }

            _xpPanel = new XpPanel(BelroTo.Game.NewGui);
            _showMenuLabel =  new Label { Size = new Size(250, 40), Text = "Press ESC to show menu", ForeColor = Color.White, BackColor = Color.Black.Alpha(0.5f), Anchor = AnchorStyle.Center|AnchorStyle.Bottom };

            BelroTo.Game.NewGui.Add(_dialoguePopup, _objectivePopup, _selectionMenu);
            BelroTo.Game.NewGui.Add(_showMenuLabel);

            BattleEvent.BattleFrameStarted(CheckInput);
        }


        /// <summary>
        /// Hands control back to the player: control, attacks and jumps on, camera unlocked, GUI
        /// mouse off, any look-at of the current stream cancelled and the origin camera detached.
        /// </summary>
        public void ClearTutorialMode()
        {
            PlayerControl.EnableControl = true;
            PlayerControl.EnableAttacks = true;
            Camera.LockCamera = false;
            My.Gamemode.NewGui.MouseEnabled = false;
            // This is the same false-flag call on EnableJumps that EnableJumps makes on itself,
            // followed by enabling jumps directly.
            BattleEvent.TimedEvent(EnableJumps, 0f, false);
            PlayerControl.EnableJumps = true;
            if (CurrentStream != null)
                CurrentStream.CancelLookAt();
            Camera.CustomCamera -= ProcessOriginCamera;
        }

        public void PushToXpPanel(Tuple<int, XpRewards> reward)
        {
            _xpPanel.OnXpReceived(this, reward);
        }

        public void ResetTutorialState()
        {
            CurrentStream = null;
            // Removing before adding keeps a single ProcessOriginCamera handler even when it is
            // already attached.
            Camera.CustomCamera -= ProcessOriginCamera;
            Camera.CustomCamera += ProcessOriginCamera;
            CurrentState = TutorialClientState.Menu;
            BelroTo.Tutorial.SetBotMortal();
            // Besides resetting bot health to the SetBotMortal default, the server is asked to
            // kill the player's own agent by its id.
            TutorialStreamNetworkMessages.KillAgent.SendToServer(Network.MyPlayer.Agent.Id);
            _dialoguePopup.Visible = false;
            _objectivePopup.Hide();
            _selectionMenu.Visible = true;
            BelroTo.Game.CorpsesManager.RemoveAllCorpses();
        }

        /// <summary>
        /// Passes only frameTime on and ignores the incoming camera; the nullable transform comes
        /// from LogicCamera.SetCameraToOrigin.
        /// </summary>
        Transform? ProcessOriginCamera(Transform originalCamera, float frameTime)
        {
            return BelroTo.Game.LogicCamera.SetCameraToOrigin(frameTime);
        }

        /// <summary>
        /// Only the Menu state is enforced here each frame; the other states get their control
        /// settings once, from ShowDialogue or ShowObjective.
        /// </summary>
        void Update(float time)
        {
            //it's less invasive to switch mouse state on every frame instead of doing it every time it's changed
            //thanks to gui system design
            if (CurrentState == TutorialClientState.Menu)
            {
                if (!My.Gamemode.NewGui.MouseEnabled)
                {
                    My.Gamemode.NewGui.MouseEnabled = true;
                }
                PlayerControl.EnableControl = false;
                PlayerControl.EnableAttacks = false;
                Camera.LockCamera = true;
            }
            CheckInput(time);
        }

        /// <summary>
        /// Example: Ranged_Basic with no current stream detaches the origin camera, removes
        /// invisible objects, creates BasicTutorialStream_Ranged and calls NextEvent to start its
        /// first event. A value outside the enum returns with CurrentStream still null.
        /// </summary>
        public void StartTutorialStream(TutorialStreamType type)
        {
            if(CurrentStream != null)
                return;
            Camera.CustomCamera -= ProcessOriginCamera;
            BelroTo.Tutorial.RemoveInvisibleObjects();
            switch (type)
            {
                case TutorialStreamType.TwoHanded_Basic:
                    CurrentStream = new BasicTutorialStream_TwoHanded();
                    CurrentStream.NextEvent();
                    break;
                case TutorialStreamType.Ranged_Basic:
                    CurrentStream = new BasicTutorialStream_Ranged();
                    CurrentStream.NextEvent();
                    break;
                case TutorialStreamType.OneHandedShield_Basic:
                    CurrentStream = new BasicTutorialStream_OneHandedShield();
                    CurrentStream.NextEvent();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Switches to the Objective state and gives the player full control. Example:
        /// actions_to_complete 3 and actions 0 show the counter 0/3, while actions_to_complete 0
        /// shows an empty counter.
        /// </summary>
        public void ShowObjective(string header, string description, string objective, int actions_to_complete = 0, int actions = 0)
        {
            _dialoguePopup.Visible = false;
            _selectionMenu.Visible = false;
            _objectivePopup.SetHeader(header);
            _objectivePopup.SetContent(description);
            _objectivePopup.SetObjectives(objective);
            actionsCount = actions;
            actionsToCompleteCount = actions_to_complete;
            if (actions_to_complete == 0)
                _objectivePopup.SetCounter("");
            else
                _objectivePopup.SetCounter($"{actionsCount}/{actionsToCompleteCount}");
            _objectivePopup.Show();
            CurrentState = TutorialClientState.Objective;
            PlayerControl.EnableControl = true;
            PlayerControl.EnableAttacks = true;
            Camera.LockCamera = false;
            My.Gamemode.NewGui.MouseEnabled = false;
            // Jumps stay off from ShowDialogue and come back through EnableJumps after 0.5
            // seconds.
            BattleEvent.TimedEvent(EnableJumps, 0.5f);
        }

        /// <summary>
        /// Timed handler that makes the false-flag TimedEvent call on itself before turning jumps
        /// on.
        /// </summary>
        public void EnableJumps(float time)
        {
            BattleEvent.TimedEvent(EnableJumps, 0f, false);
            PlayerControl.EnableJumps = true;
        }

    

        /// <summary>
        /// Puts the tutorial in PopupMessage, where SPACE advances the stream; movement and attacks
        /// stay on, but jumps are off until ShowObjective or ClearTutorialMode enables them.
        /// </summary>
        public void ShowDialogue(string header, string dialogue, float time)
        {
            _objectivePopup.Hide();
            _selectionMenu.Visible = false;
            _dialoguePopup.SetHeader(header);
            _dialoguePopup.SetContent(dialogue);
            CurrentState = TutorialClientState.PopupMessage;
            _dialoguePopup.Visible = true;
            My.Gamemode.NewGui.MouseEnabled = false;
            PlayerControl.EnableControl = true;
            PlayerControl.EnableAttacks = true;
            BattleEvent.TimedEvent(EnableJumps, 0, false);
            PlayerControl.EnableJumps = false;
            Camera.LockCamera = false;
        }

        public void HideAllUI()
        {
            _dialoguePopup.Visible = false;
            _objectivePopup.Hide();
        }

        /// <summary>
        /// Advances CurrentStream by one event after the same false-flag self call as the other
        /// timed handlers. It assumes CurrentStream is set, which CheckInput checks before calling.
        /// </summary>
        public void NextEventAfterTime(float step_duration)
        {
            BattleEvent.TimedEvent(NextEventAfterTime, 0f, false);
            CurrentStream.NextEvent();
        }

        /// <summary>
        /// Example: with target 3 and count 1, an increment of 1 gives 2 and shows 2/3. The next
        /// increment reaches 3, which meets the target, so NextEvent(true) runs and the counter is
        /// left as it was. With a target of 0, any non-negative increment advances at once.
        /// </summary>
        public void IncrementHintCounter(int increment)
        {
            actionsCount += increment;
            if (actionsCount >= actionsToCompleteCount)
            {
                CurrentStream.NextEvent(true);
            }
            else
                _objectivePopup.SetCounter($"{actionsCount}/{actionsToCompleteCount}");
        }

        /// <summary>
        /// World.Time of the last SPACE skip, compared in CheckInput.
        /// </summary>
        double last_skip;
        void CheckInput(float time)
        {
            // Needs more than 0.25 seconds since the last skip; a second call in the same frame
            // sees a zero difference and does nothing.
            if (CurrentState == TutorialClientState.PopupMessage && InputHandler.KeyClicked(KeyCode.SPACE) && CurrentStream != null && World.Time - last_skip > 0.25f)
            {
                last_skip = World.Time;
                NextEventAfterTime(0f);
            }
        }
    }
}
