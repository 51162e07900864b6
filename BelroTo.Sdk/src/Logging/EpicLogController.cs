using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BelroTo.Sdk.Logging
{
    /// <summary>
    /// Writes log lines on a background task so callers never block on file input or output.
    /// </summary>
    public class EpicLogController
    {
        /// <summary>
        /// Reference to the last instance of a single EpicLogController.
        /// </summary>
        public static EpicLogController Self;

        /// <summary>
        /// The log file, named after the side (server or client) and the UTC time the controller was created.
        /// </summary>
        private FileStream _debugFileStream;

        /// <summary>
        /// The <see cref="StreamWriter"/> used to write lines to <see cref="_debugFileStream"/>
        /// </summary>
        private StreamWriter _writer;

        /// <summary>
        /// The active status of the system. Set to true when the controller is constructed and to false by <see cref="Destroy"/>.
        /// </summary>
        private bool active = false;

        /// <summary>
        /// Indicates that a message has been added.
        /// </summary>
        private AutoResetEvent _messagesEvent;

        /// <summary>
        /// Collection of messages to write to the log.
        /// </summary>
        private BlockingCollection<string> _messagesToLog;

        /// <summary>
        /// Construct the class and set the instance.
        /// </summary>
        public EpicLogController()
        {
            // Only the most recently constructed controller is kept in Self; earlier instances
            // keep running their own tasks.
            Self = this;
            // The name has minute precision with a 12-hour clock, so a second controller in the
            // same minute gets an indexed file from OpenLogFile.
            _debugFileStream = Logging.OpenLogFile("epic_" + (Network.IsServer ? "server_" : "client_") + DateTime.UtcNow.ToString("dd_MM_yyyy_hh_mm"));
            _writer = new StreamWriter(_debugFileStream);
            active = true;

            _messagesEvent = new AutoResetEvent(false);
            _messagesToLog = new BlockingCollection<string>();

            Task.Run(() =>
            {
                try
                {
                    // After Destroy, the loop exits only once the wait is released, so the file is
                    // closed only after a later message is added.
                    while (active)
                    {
                        _messagesEvent.WaitOne();

                        string message;
                        // Drains everything queued, because one Set may cover several Add calls.
                        while (_messagesToLog.TryTake(out message))
                        {
                            _writer.WriteLine(message);
                        }

                        _writer.Flush();
                    }

                    _writer.Close();
                    _debugFileStream.Close();
                }
                catch (Exception exception)
                {
                    // Shows the failure in game before rethrowing; the rethrow only faults the
                    // task, which nothing awaits.
                    Game.Message(exception.ToString(), uint.MaxValue);
                    throw;
                }
            });
        }

        public void Destroy()
        {
            active = false;
        }

        /// <summary>
        /// Add a message to the _messagesToLog collection to be logged in the <see cref="_debugFileStream"/>.
        /// </summary>
        /// <param name="message">The message to log</param>
        public void AddMessage(string message)
        {
            // Add the message and set the AutoResetEvent to tell the writer task that a message is waiting.
            _messagesToLog.Add(message);
            _messagesEvent.Set();
        }

        /// <summary>
        /// Add a message to the _messagesToLog collection to be logged in the <see cref="_debugFileStream"/>.
        /// </summary>
        /// <param name="message">The message to log</param>
        public void AddMessage(string message, object debugData)
        {
            // Add the message and set the AutoResetEvent to tell the writer task that a message is waiting.
            _messagesToLog.Add(message);
            // The JSON follows its message immediately but another thread's message may still
            // interleave between them.
            _messagesToLog.Add(JsonConvert.SerializeObject(debugData, Formatting.Indented));
            _messagesEvent.Set();
        }
    }
}
