/*
 * Drives a manual rating session for how well a defender's block stops an attack. Each pairing of
 * a defend angle and an attack angle is rated by key press. `_hitCheck` holds one `[defendAngle,
 * attackAngle, quality]` row per pairing. The rows form 8 blocks of 360, one per defend angle, and
 * each block is treated as a circle. `SetAiAction` makes both bots act out the row at
 * `_checkIndex`. `ContextualString` turns key presses into ratings through `HitCheckResult`. That
 * method fills gaps between equal neighbours and moves the cursor through `HitCheckNext`. Rounds
 * use finer strides, and the table is saved as CSV after each round.
 */
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelroTo.Mod
{
    class HitTest
    {
        /// <summary>
        /// Index into `_detailLevels`, which selects the stride of the current round.
        /// </summary>
        int _detailLevel;
        /// <summary>
        /// Row currently being acted out and rated. -1 is used only between rounds to mean "start
        /// from the top".
        /// </summary>
        int _checkIndex;
        int _ratings;
        int _ratingsLevel;
        /// <summary>
        /// Rows are `[defendAngle, attackAngle, quality]`, where quality -1 means unrated and 0, 1
        /// or 2 are the key ratings. Each block of 360 rows with the same defend angle must stay
        /// contiguous and aligned, because every wrap step adds or subtracts exactly 360.
        /// </summary>
        List<int[]> _hitCheck = new List<int[]>();
        /// <summary>
        /// Strides for each round. The first entry also limits how far `HitCheckResult` searches
        /// forward for a rated neighbour.
        /// </summary>
        int[] _detailLevels = new int[] { 36, 18, 9, 5, 3, 1 };
        /// <summary>
        /// Pre-filled with 360 nulls so the indexer works before `ShowVisualisation` creates each
        /// widget lazily.
        /// </summary>
        List<GuiObject> _visualisation = new List<GuiObject>(new GuiObject[360]);
        AgentAi _logicAgentAi;

        AgentAiFakePlayer _attackerBot;
        AgentAiFakePlayer _defenderBot;

        public HitTest(AgentAi logicAgentAi) {
            _logicAgentAi = logicAgentAi;
            // A non-zero `BotNumber` is what `ContextualString` checks to keep the session active.
            // It is set back to 0 when the last round ends.
            logicAgentAi.BotNumber = 2;
            
            // Requires at least two bot players: index 0 attacks and index 1 defends.
            this._attackerBot = logicAgentAi.BotPlayers[0];
            this._defenderBot = logicAgentAi.BotPlayers[1];

            HitCheckSetRound(0);
            ShowVisualisation(_hitCheck, _hitCheck[_checkIndex][0], _hitCheck[_checkIndex][1]);
        }

        /// <summary>
        /// Value 0 builds the table (8 × 360 = 2880 unrated rows) and starts at row 0. A value
        /// equal to the number of strides ends the session. Any other value saves progress and
        /// starts a new pass at that stride.
        /// </summary>
        private void HitCheckSetRound(int newDetailLevel) {
            if (newDetailLevel == 0) {
                _checkIndex = 0;
                _detailLevel = 0;
                foreach (int i in new int[] { 0, 45, 90, 135, 180, 225, 270, 315 }) {
                    for (int j = 0; j < 360; j++) {
                        _hitCheck.Add(new int[] { i, j, -1 });
                    }
                }
                return;
            }
            if (newDetailLevel == _detailLevels.Length) {
                _checkIndex = 0;
                _detailLevel = 0;
                HitCheckOutput();
                Gui.Message("finished!");
                _logicAgentAi.BotNumber = 0;
                return;
            }

            _ratingsLevel = 0;
            HitCheckOutput();
            // -1 tells `HitCheckNext` to begin the pass at row 0.
            _checkIndex = -1;
            _detailLevel = newDetailLevel;
            HitCheckNext();
        }

        /// <summary>
        /// Records one rating for the current row, expands it into neighbouring rows where it
        /// agrees with them, and then picks the next row.
        /// </summary>
        private void HitCheckResult(int blockQuality) {
            _ratings++;
            _ratingsLevel++;

            if (blockQuality == -1 && _detailLevel + 1 == _detailLevels.Length) {
                return;
            }

            // Neighbour searches stay inside this defend angle's block of 360 rows.
            int defVal = _hitCheck[_checkIndex][0];
            int nextIndex = _checkIndex, prevIndex = _checkIndex;

            // Looks ahead up to 36 rows for the nearest rated row. Stepping past the block or the
            // list wraps back 360 rows, for example from 359 to 0.
            for (int i = 1; i <= _detailLevels[0]; i++) {
                nextIndex = _checkIndex + i;

                if (nextIndex >= _hitCheck.Count || _hitCheck[nextIndex][0] != defVal) {
                    nextIndex -= 360;
                }

                if (_hitCheck[nextIndex][2] > -1) {
                    break;
                }
            }
            if (_hitCheck[nextIndex][2] == -1) {
                nextIndex = _checkIndex;
            }
            // Same search backwards over the whole circle. Stepping below the block wraps forward
            // 360 rows.
            for (int i = 1; i <= 360; i++) {
                prevIndex = _checkIndex - i;

                if (prevIndex < 0 || _hitCheck[prevIndex][0] != defVal) {
                    prevIndex += 360;
                }

                if (_hitCheck[prevIndex][2] > -1) {
                    break;
                }
            }
            if (_hitCheck[prevIndex][2] == -1) {
                prevIndex = _checkIndex;
            }

            // If both rated neighbours lie strictly on the same side of the new rating, the rating
            // is discarded and the current row stays selected.
            if (_hitCheck[prevIndex][2] > -1 && _hitCheck[nextIndex][2] > -1) {
                if (_hitCheck[prevIndex][2] > blockQuality && _hitCheck[nextIndex][2] > blockQuality) {
                    return;
                }
                if (_hitCheck[prevIndex][2] < blockQuality && _hitCheck[nextIndex][2] < blockQuality) {
                    return;
                }
            }
            // Equal neighbours mean every pairing in between is assumed to share the rating. For
            // example, rows 36 and 72 both rated 2 fill rows 36 to 72 with 2.
            if (_hitCheck[prevIndex][2] == blockQuality) {
                HitCheckFill(prevIndex, _checkIndex, blockQuality);
            }
            if (_hitCheck[nextIndex][2] == blockQuality) {
                HitCheckFill(_checkIndex, nextIndex, blockQuality);
            }

            _hitCheck[_checkIndex][2] = blockQuality;

            // Near the end of the list a plain stride would skip into the next round. Instead the
            // cursor jumps to the middle of the next unrated run in the same block.
            if (_checkIndex + _detailLevels[0] > _hitCheck.Count) {
                _checkIndex = nextIndex;
                prevIndex = nextIndex = -1;
                for (int i = 1; i <= 360; i++) {
                    int j = _checkIndex + i;
                    if (j >= _hitCheck.Count || _hitCheck[j][0] != defVal) {
                        j -= 360;
                    }
                    // The first unrated row found starts the run, the last unrated row before a
                    // rated one ends it, and the loop stops there.
                    if (_hitCheck[j][2] == -1 && nextIndex == -1) {
                        nextIndex = j;
                    }
                    if (_hitCheck[j][2] > -1 && prevIndex > -1) {
                        break;
                    }
                    if (_hitCheck[j][2] == -1 && nextIndex > -1) {
                        prevIndex = j;
                    }
                }

                int midIndex = (nextIndex + prevIndex) / 2;
                if (prevIndex < nextIndex) {
                    // The run wrapped past the end of the block. Adding 360 before halving keeps
                    // the midpoint inside the run. For example, a run from 2878 to 2522 gives
                    // (2878+2522+360)/2 = 2880, which wraps to 2520.
                    midIndex = (nextIndex + prevIndex + 360) / 2;
                    if (midIndex >= _hitCheck.Count || _hitCheck[midIndex][0] != defVal) {
                        midIndex -= 360;
                    }
                }
                HitCheckNext(midIndex);
                return;
            }
            HitCheckNext();
        }

        /// <summary>
        /// Sets every row from `startIndex` forward to `endIndex`, both included, wrapping within
        /// one defend block. Equal indexes change nothing.
        /// </summary>
        private void HitCheckFill(int startIndex, int endIndex, int value) {
            if (startIndex == endIndex) {
                return;
            }
            int defVal = _hitCheck[startIndex][0];
            if (defVal != _hitCheck[endIndex][0]) {
                Gui.Message("ERROR! this won't work, different defend values");
            }
            for (int i = 0; i < 360; i++) {
                int j = i + startIndex;
                if (j >= _hitCheck.Count || _hitCheck[j][0] != defVal) {
                    j -= 360;
                }
                _hitCheck[j][2] = value;
                if (j == endIndex) {
                    return;
                }
            }
        }

        /// <summary>
        /// With an index, jumps straight to it. Without one, advances by the current stride to the
        /// next unrated row and starts the next round when it runs past the end.
        /// </summary>
        private void HitCheckNext(int newIndex = -1) {
            if (newIndex > -1) {
                _checkIndex = newIndex;
                ShowVisualisation(_hitCheck, _hitCheck[_checkIndex][0], _hitCheck[_checkIndex][1]);
                return;
            }
            if (_checkIndex == -1) {
                _checkIndex = -_detailLevels[_detailLevel];
            }
            do {
                _checkIndex += _detailLevels[_detailLevel];
                if (_checkIndex >= _hitCheck.Count) {
                    // The nested call resets `_checkIndex`, so the display below shows the row
                    // chosen for the new round.
                    HitCheckSetRound(_detailLevel + 1);
                    break;
                }
            } while (_hitCheck[_checkIndex][2] != -1);
            ShowVisualisation(_hitCheck, _hitCheck[_checkIndex][0], _hitCheck[_checkIndex][1]);
        }

        /// <summary>
        /// Draws 360 dots, one per attack angle, for the given defend angle. The current attack is
        /// pink, unrated rows are black, ratings 0, 1 and 2 are red, yellow and green, and any
        /// other value is white. Each dot does a linear search of the whole table.
        /// </summary>
        private void ShowVisualisation(List<int[]> hitCheck, int defendValue, int attackValue = -1) {
            uint value;

            for (int pixelIndex = 0; pixelIndex < 360; pixelIndex++) {
                GuiObject guiObject = _visualisation[pixelIndex];
                value = 0xffffff;

                if (attackValue == pixelIndex) {
                    value = 0xff69b4;
                } else {
                    int blockQuality = hitCheck.Find(delegate (int[] v) {
                        return (v[0] == defendValue) && (v[1] == pixelIndex);
                    })[2];
                    if (blockQuality == -1) {
                        value = 0;
                    }
                    if (blockQuality == 0) {
                        value = 0xff0000;
                    }
                    if (blockQuality == 1) {
                        value = 0xffff00;
                    }
                    if (blockQuality == 2) {
                        value = 0x00ff00;
                    }
                }

                if (guiObject == null) {
                    guiObject = BelroTo.Game.ClientEntity.Gui.Add("");
                    _visualisation[pixelIndex] = guiObject;
                    guiObject.Duration = -1;
                    guiObject.WidgetSize = new Vector2(0.4f, 0.4f);
                    // Dots are placed by `Vector2.FromPolar` at the attack angle and offset by
                    // (50, 50).
                    guiObject.WidgetPosition = Vector2.FromPolar(Mathf.Radians(pixelIndex), new Vector2(30, 45)) + new Vector2(50, 50);
                }
                guiObject.BackgroundColor = value;
                guiObject.UpdateWidget();
            }
        }

        private void HitCheckOutput() {
            // Overwrites one file per player name in the parent directory. Each line holds two
            // zeros followed by defend angle, attack angle and quality.
            using(TextWriter tw = File.CreateText("../hitcheck_" + Network.MyPlayer.Name + ".csv")) {
                foreach(var line in _hitCheck) {
                    tw.WriteLine("0,0," + line[0] + "," + line[1] + "," + line[2]);
                }
            }
        }

        /// <summary>
        /// Called for each bot. Both bots walk toward each other until they are within 1.5 units.
        /// Each bot's health is restored to 100 and its weapon collision is turned off on every
        /// call.
        /// </summary>
        public void SetAiAction(Agent botAgent) {
            Agent enemy = _attackerBot.Agent;
            if (botAgent == _attackerBot.Agent) {
                enemy = _defenderBot.Agent;
            }
            Transform botTransform = botAgent.Position.LookAt(enemy.Position.Translation);


            var action = botAgent.GetAction(1);
            float actionProgress = botAgent.GetActionProgress(1);

            botAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
            if ((enemy.Position.Translation - botAgent.Position.Translation).Length() > 1.5f) {
                botAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.MoveForward;
                botAgent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.Walk;
            }
            botAgent.LookDir = botTransform.Forward;

            int[] hit = _hitCheck[_checkIndex];

            botAgent.Get<HumanAgentData>().Health = 100;
            botAgent.Get<HumanAgentData>().SetWeaponCollision(false);
            int attackAngle = hit[1];

            int defendAngle = hit[0];

            if (botAgent == _attackerBot.Agent) {
                HumanAgentData attackingAgentData = botAgent.Get<HumanAgentData>();
                // The attacker keeps requesting a ready attack at the row's attack angle until the
                // ready is complete, and then requests `Null`.
                if (attackingAgentData.Combat.Action == CombatAction.None || (attackingAgentData.Combat.Action == CombatAction.AttackReady && actionProgress < 1f)) {
                    botAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.AttackReady;
                    botAgent.Get<HumanAgentData>().Combat.IntendedAngle = attackAngle;
                } else {
                    botAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.Null;
                }

            } else if (botAgent == _defenderBot.Agent) {
                HumanAgentData attackingAgentData = _attackerBot.Agent.Get<HumanAgentData>();
                // The defender raises its guard at the row's defend angle only while the attacker
                // is readying or releasing.
                if (attackingAgentData.Combat.Action == CombatAction.AttackReady || attackingAgentData.Combat.Action == CombatAction.AttackRelease) {
                    botAgent.Get<HumanAgentData>().Combat.IntendedAction = CombatAction.DefendRaise;
                    botAgent.Get<HumanAgentData>().Combat.IntendedAngle = defendAngle;
                }
            }
        }

        /// <summary>
        /// Reads the rating keys (G = 2, B = 1, H = 0) and Shift+S to save, then returns the help
        /// text. The percentage shows rated rows out of all 2880.
        /// </summary>
        public string ContextualString() {
            if (_logicAgentAi.BotNumber > 0) {
                if (InputHandler.KeyClicked(KeyCode.G)) {
                    HitCheckResult(2);
                }
                if (InputHandler.KeyClicked(KeyCode.B)) {
                    HitCheckResult(1);
                }
                if (InputHandler.KeyClicked(KeyCode.H)) {
                    HitCheckResult(0);
                }
                if (InputHandler.KeyClicked(KeyCode.S) && InputHandler.KeyDown(KeyCode.LeftShift)) {
                    HitCheckOutput();
                }

                return "[G] this is a GOOD BLOCK" + "\n[B] this is a BAD BLOCKS" + "\n[H] " +
                "this attack should HIT\n[SHIFT] [-] Slowmo Toggle" + "\nRound: " + (_detailLevel + 1) + "/" + _detailLevels.Length  + "\nblockAngle: " + _hitCheck[_checkIndex][0] + "\nattackAngle: " + _hitCheck[_checkIndex][1] + "\npercentage: " + Math.Round((float)_hitCheck.FindAll(x => x[2] >= 0).Count / _hitCheck.Count * 100, 2) + "\n";
            }
            return "HitCheck Done, required " + _ratings + " ratings!";
        }

        public void End() {
            
        }
    }
}
