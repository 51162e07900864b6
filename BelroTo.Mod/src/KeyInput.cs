/*
 * Polls keys once per battle frame. It first checks the KeyInput actions of every GuiObject in the
 * client's Gui, then its own trigger list; a trigger is dropped when its action returns false.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    public class KeyInput {
        public ClientEntity Client;
        List<KeyInputObject> keyTriggers = new List<KeyInputObject>();
        public KeyInput(ClientEntity client) {
            Client = client;
            BattleEvent.BattleFrameStarted(KeyPress, true);
        }
        public KeyInputObject Add(KeyCode key, Func<bool> action) {
            var obj = new KeyInputObject(key, action);
            keyTriggers.Add(obj);
            return obj;
        }
        public void Remove(KeyInputObject obj) {
            keyTriggers.Remove(obj);
        }
        public virtual void KeyPress(float time) {
            // Walks from the last object down, so objects added later have their key actions
            // checked first.
            for (var i = Client.Gui.Objects.Count - 1; i >= 0; i--) {
                foreach (var kv in Client.Gui.Objects[i].KeyInput) {
                    if (InputHandler.KeyClicked(kv.Key, false)) {
                        kv.Value();
                    }
                }
            }

            // A copy is iterated because triggers are removed from keyTriggers inside the loop.
            foreach (var obj in new List<KeyInputObject>(keyTriggers)) {
                // The && short-circuit runs an action only when its key was clicked, so an
                // unclicked trigger is always kept.
                if (InputHandler.KeyClicked(obj.Key, false) && !obj.Action()) {
                    keyTriggers.Remove(obj);
                }
            }
            InputHandler.KeyClicked(KeyCode.ALT, false);
        }
    }
    public class KeyInputObject {
        public KeyCode Key;
        public Func<bool> Action;
        public KeyInputObject(KeyCode key, Func<bool> action) {
            Key = key;
            Action = action;
        }
    }
}
