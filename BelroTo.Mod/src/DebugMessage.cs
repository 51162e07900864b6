/*
 * Routes debug text from any thread to one frame thread and owns an on-screen message panel. The
 * static Add and AddAsync overloads replace null and pick DefaultColor. AddAsync calls Add
 * directly on the thread recorded as main and otherwise queues the text. Update, registered per
 * battle frame by the constructor, drains that queue through Add and then expires old panel lines.
 * The constructor must run first: until then no thread counts as main, so every AddAsync call is
 * queued. AddMessage puts a line on the panel only when Enabled is set and the game is not a
 * dedicated server.
 */
namespace BelroTo.Mod
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using Battlegrounds.Logic;
    using Newtonsoft.Json;
    using Sdk.Internals;

    /// <summary>
    /// Used to show messages of abstract debug content.
    /// </summary>
    internal class DebugMessage
    {
        /// <summary>
        /// Null on a dedicated server, where no panel is created; every use checks
        /// Game.IsDedicatedServer first.
        /// </summary>
        private TemporaryMessagesPanel _messagesPanel;

        /// <summary>
        /// Checked only by AddMessage; the static Add paths, the queue and Error's logging run
        /// regardless.
        /// </summary>
        public static bool Enabled = false;

        /// <summary>
        /// Colour used by every overload that takes no colour; it is static, so changing it affects
        /// all later calls.
        /// </summary>
        public static GuiColor DefaultColor = GuiColor.Orange;

        /// <summary>
        /// Concurrent so that worker threads can enqueue while Update dequeues on the frame thread;
        /// order is first in, first out.
        /// </summary>
        private static readonly ConcurrentQueue<Tuple<string, GuiColor>> AsyncMessages = new ConcurrentQueue<Tuple<string, GuiColor>>();

        /// <summary>
        /// Add a message. If null, prints "<NULL>"
        /// </summary>
        /// <param name="message"></param>
        public static void Add(string message)
        {
            if (message == null)
                message = "<NULL>";

            Add(message, DefaultColor);
        }

        /// <summary>
        /// Add a message. If null, prints "<NULL>"
        /// </summary>
        /// <param name="message"></param>
        public static void Add(object message)
        {
            if (message == null)
                message = "<NULL>";

            Add(message.ToString(), DefaultColor);
        }

        public static void Add(string message, GuiColor color)
        {
        }

        /// <summary>
        /// A bit slower than add (enqueue)
        /// </summary>
        /// <param name="message"></param>
        public static void AddAsync(string message)
        {
            AddAsync(message, DefaultColor);
        }

        /// <summary>
        /// A bit slower than add (enqueue)
        /// </summary>
        /// <param name="message"></param>
        public static void AddAsync(object message)
        {
            // Unlike Add(object), null is passed on as null, not as "<NULL>", because neither
            // AddAsync(string, GuiColor) nor Add(string, GuiColor) replaces it.
            AddAsync(message != null ? message.ToString() : null, DefaultColor);
        }

        /// <summary>
        /// A bit slower than add (enqueue)
        /// </summary>
        /// <param name="message"></param>
        /// <param name="color"></param>
        public static void AddAsync(string message, GuiColor color)
        {
            // On the main thread the message is handled at once; on any other thread it waits in
            // AsyncMessages until the next Update.
            if (IsMainThread)
            {
                Add(message, color);
            }

            else
            {
                AsyncMessages.Enqueue(new Tuple<string, GuiColor>(message, color));
            }
        }

        public static bool IsMainThread
        {
            get
            {
                // Before any DebugMessage is constructed no thread is main, so this returns false.
                if (mainThreadId == null) return false;
                else return Thread.CurrentThread == mainThreadId;
            }
        }

        /// <summary>
        /// Holds a Thread, not an id; each constructor call overwrites it with the constructing
        /// thread.
        /// </summary>
        public static Thread mainThreadId = null;

        public DebugMessage(float positionX = 1f, float positionY = 1f, int maxMessages = 40, double maxDelay = 15,
            float textSize = 2.3f, float labelWidth = 90f, float labelHeight = 1.3f)
        {
            mainThreadId = Thread.CurrentThread;

            if (!Game.IsDedicatedServer)
            {
                _messagesPanel = new TemporaryMessagesPanel(new GuiPoint(positionX, positionY),
                    maxMessages, maxDelay, textSize, labelWidth, labelHeight);

                BelroTo.Game.GuiManager.AddControl("DebugMessages", _messagesPanel);
                BelroTo.Game.GuiManager.ShowControl("DebugMessages", false);
            }

            // Update is passed to BattleEvent.BattleFrameStarted, and nothing else here calls it,
            // so queued messages are drained only through this callback, on a dedicated server
            // too.
            BattleEvent.BattleFrameStarted(Update);
        }

        private void Update(float time)
        {
            // Loops until TryDequeue fails, so messages that other threads enqueue during the loop
            // are handled in the same pass.
            while (AsyncMessages.TryDequeue(out var message))
            {
                Add(message.Item1, message.Item2);
            }

            // After the queue is drained, the panel drops lines whose time has passed.
            if (!Game.IsDedicatedServer)
            {
                _messagesPanel.Update();
            }
        }

        public void AddMessage(string message, GuiColor color)
        {
            // Checked first because _messagesPanel was never created on a dedicated server.
            if (Game.IsDedicatedServer)
            {
                return;
            }

            if (!Enabled) return;

            var temporaryMessage = new TemporaryMessage
            {
                Color = color,
                Message = message
            };

            _messagesPanel.AddMessage(temporaryMessage);
        }

        public static void Object( object value )
        {            
            // Serializes the object as indented JSON and sends it through AddAsync, so it can be
            // called from any thread.
            AddAsync( JsonConvert.SerializeObject( value, Formatting.Indented ) );
        }

        public static void List( params object[] values )
        {
        }

        public static void Error( string s )
        {
            // Error text is both queued in red and written to the engine log as an error; the log
            // entry does not depend on Enabled.
            AddAsync( s, GuiColor.Red );
            Engine.Log( LogType.Error, s );
        }
    }
}
