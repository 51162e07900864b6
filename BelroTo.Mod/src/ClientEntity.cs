/*
 * Holds a player's client-side GUI, key input, input mode and attack and block inversion flags;
 * the KeyInput receives this object when it is constructed.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class ClientEntity
    {
        public Gui Gui;
        public KeyInput KeyInput;

        public ClientEntity()
        {
            Gui = new Gui();
            KeyInput = new KeyInput(this);
        }

        public enum InputMode
        {
            Normal,
            Menu
        }

        public InputMode ClientInputMode = InputMode.Normal;

        public bool InvertAttackDirection;
        public bool InvertBlockDirection;
    }
}
