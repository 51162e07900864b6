/*
 * Keeps a list of GuiObject entries and, once per battle frame through UpdateGui, lets each one
 * refresh itself. Entries whose UpdateDuration reports expiry are removed along with their
 * widgets. Static Message forwards text to Profile.Message unless the game is named "Development"
 * and has ShowHelp turned off.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    public class Gui {
        public readonly List<GuiObject> Objects = new List<GuiObject>();
        public Gui() {
            // UpdateGui is registered here as the battle-frame callback, so objects added later
            // are handled from the next frame on.
            BattleEvent.BattleFrameStarted(UpdateGui, true);
        }
        public GuiObject Add(Func<string> messageString) {
            var obj = new GuiObject(messageString);
            Objects.Add(obj);
            return obj;
        }
        public GuiObject Add(string content) {
            var obj = new GuiObject(content);
            Objects.Add(obj);
            return obj;
        }
        public void Remove(GuiObject obj) {
            obj.Remove();
            Objects.Remove(obj);
        }
        public void Destroy() {
            foreach (var guiObj in Objects) {
                guiObj.Remove();
            }
            Objects.Clear();
        }
        public void UpdateGui(float time) {
            // A copy is iterated because Remove deletes from Objects inside the loop, which would
            // break enumeration of the live list.
            foreach (var obj in new List<GuiObject>(Objects)) {
                if (!obj.UpdateDuration()) {
                    Remove(obj);
                }
            }
        }
        public static void Message(string text, uint color = 0xFFFFFFFF) {
            // A null game or any name other than "Development" always shows the message; only a
            // Development game consults ShowHelp, so the cast is reached only when the name
            // matches.
            if (BelroTo.Game == null || BelroTo.Game.Name != "Development" || ((Development)BelroTo.Game).ShowHelp) {
                Profile.Message(text, color);
            }
        }
        public static void Message(object o, uint color = 0xFFFFFFFF) {
            if (BelroTo.Game == null || BelroTo.Game.Name != "Development" || ((Development)BelroTo.Game).ShowHelp) {
                Profile.Message(o, color);
            }
        }
    }
}
