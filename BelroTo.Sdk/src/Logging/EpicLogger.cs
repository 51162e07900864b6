using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Sdk.Logging
{
    /// <summary>
    /// A named logger: each line carries the UTC time, the level and the name of the type that
    /// owns the logger. Lines go to the engine log and, once an <see cref="EpicLogController"/>
    /// exists, to its log file as well.
    /// </summary>
    public class EpicLogger
    {
        private readonly string _name;

        public EpicLogger(Type type)
        {
            _name = type.Name;
        }

        public void Debug(string message)
        {
            Write(LogType.Dev, "DEBUG", message, null);
        }

        public void Debug(string message, Exception exception)
        {
            Write(LogType.Dev, "DEBUG", message, exception);
        }

        public void Info(string message)
        {
            Write(LogType.Info, "INFO", message, null);
        }

        public void Info(string message, Exception exception)
        {
            Write(LogType.Info, "INFO", message, exception);
        }

        public void Warning(string message)
        {
            Write(LogType.Warning, "WARNING", message, null);
        }

        public void Warning(string message, Exception exception)
        {
            Write(LogType.Warning, "WARNING", message, exception);
        }

        public void Error(string message)
        {
            Write(LogType.Error, "ERROR", message, null);
        }

        public void Error(string message, Exception exception)
        {
            Write(LogType.Error, "ERROR", message, exception);
        }

        private void Write(LogType type, string level, string message, Exception exception)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.UtcNow, level, _name, message);
            if (exception != null)
                line += Environment.NewLine + exception;

            // The message is passed as an argument, so braces in it are not read as format items.
            Engine.Log(type, "{0}", line);
            EpicLogController.Self?.AddMessage(line);
        }
    }
}
