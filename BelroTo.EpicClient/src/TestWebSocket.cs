/*
 * Opens a WebSocket connection asynchronously when constructed. Once the connection opens, a timer
 * sends the text "Test" every two seconds and logs when each send finishes. Replies are logged by
 * byte length, closes by reason, and errors are logged and then raised as exceptions.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using Timer = System.Timers.Timer;
using WebSocketSharp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    public class TestWebSocket
    {
        private WebSocket _epicWebSocket;
        private Timer _pingTimer;

        public TestWebSocket()
        {
            _epicWebSocket = new WebSocket("ws://game-server.example:5002");

            DebugMessage.List("TestWebSocket", _epicWebSocket.WaitTime);
            _epicWebSocket.OnMessage += MessageReceived;
            _epicWebSocket.OnError += ErrorReceived;
            _epicWebSocket.OnClose += CloseReceived;
            _epicWebSocket.OnOpen += Open;
            // ConnectAsync returns before the connection is open, so the ping timer is started
            // only later in Open.
            _epicWebSocket.ConnectAsync();
        }

        private void Open(object sender, EventArgs e)
        {
            DebugMessage.List("TestWebSocket Opened");
            // A new timer is created on every open event.
            _pingTimer = new Timer();
            _pingTimer.Elapsed += SendTestSignal;
            _pingTimer.Interval = 2000;
            _pingTimer.Enabled = true;
        }

        private void SendTestSignal(object sender, System.Timers.ElapsedEventArgs e)
        {
            DebugMessage.List("SendTestSignal");
            Game.Message("SendTestSignal");
            // FinishSendTestSignal runs when the asynchronous send completes; its completed flag
            // is only logged.
            _epicWebSocket.SendAsync("Test", FinishSendTestSignal);
        }

        private void FinishSendTestSignal(bool completed)
        {
            DebugMessage.List("FinishSendTestSignal");
            Game.Message("FinishSendTestSignal");
        }

        private void CloseReceived(object sender, CloseEventArgs closeEventArgs)
        {
            DebugMessage.List("TEST WSEVENT: Close received" + closeEventArgs.Reason);
        }

        private void ErrorReceived(object sender, ErrorEventArgs errorEventArgs)
        {
            DebugMessage.List("TEST WSEVENT: ERR received" + errorEventArgs.Message);
            DebugMessage.AddAsync(errorEventArgs.Exception);
            // After logging, a new Exception is thrown that carries only the original exception's
            // message.
            throw new Exception(errorEventArgs.Exception.Message);
        }

        private void MessageReceived(object sender, MessageEventArgs arg)
        {
            // Only the reply's byte length is logged, not its content.
            DebugMessage.List("TEST received reply: ", arg.RawData.Length);
        }
    }
}
