/*
 * Holds one chat entry as plain mutable properties: a timestamp, a refresh value, a name, the
 * message text and a colour, with no behaviour of its own.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

using Label = BelroTo.Sdk.Gui.Label;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    internal class ChatMessage
    {
        public DateTime Timestamp { get; set; }
        public double LastRefresh { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public Color Color { get; set; }
    }
}
